/*
 * Each test works on its own temporary copy of data/tone.wma, so writes never touch the fixture or
 * another test's file. Changes are checked by opening the copy again after the first WMFInteractor
 * is disposed.
 */
using System;
using System.IO;
using WMFSDKWrapper;
using Xunit;

public class WMFInteractorTests
{
    // tone.wma holds two attributes: Title "Test Tone" and Author "SyvoTia".
    static string CopyOfTone()
    {
        // A GUID file name keeps copies made by parallel tests from colliding.
        string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wma");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "tone.wma"), copy);
        return copy;
    }

    [Fact]
    public void ConstructorRejectsAnEmptyNameAndAMissingFile()
    {
        // An empty name gives ArgumentNullException before any file lookup; a name with no file
        // behind it gives FileNotFoundException.
        Assert.Throws<ArgumentNullException>(() => new WMFInteractor(""));
        Assert.Throws<FileNotFoundException>(() => new WMFInteractor("no-such-file.wma"));
    }

    [Fact]
    public void ListsTheAttributesByIndex()
    {
        using (WMFInteractor media = new WMFInteractor(CopyOfTone()))
        {
            string name;
            Assert.Equal(2, media.GetAttributeCount());
            // Values read by index come back wrapped in quotes, unlike those read by name.
            Assert.Equal("\"Test Tone\"", media.GetFieldByIndex(0, out name));
            Assert.Equal("Title", name);
            Assert.Equal("\"SyvoTia\"", media.GetFieldByIndex(1, out name));
            Assert.Equal("Author", name);
        }
    }

    [Fact]
    public void ReadsAnAttributeByNameAndNullWhenAbsent()
    {
        using (WMFInteractor media = new WMFInteractor(CopyOfTone()))
        {
            Assert.Equal("SyvoTia", media.GetAttributeValueByName("Author"));
            // An absent attribute gives null rather than an exception.
            Assert.Null(media.GetAttributeValueByName("WM/AlbumTitle"));
        }
    }

    [Fact]
    public void SetValuesAreInTheFileWhenItIsOpenedAgain()
    {
        string file = CopyOfTone();
        DateTime released = new DateTime(2009, 5, 1, 12, 0, 0, DateTimeKind.Utc);
        using (WMFInteractor media = new WMFInteractor(file))
        {
            media.SetAttributeByName("Title", "New Title");
            // Values of type int, bool and DateTime are also accepted. They read back as "7",
            // "True" and the DateTime's file time as a decimal number.
            media.SetAttributeByName("WM/TrackNumber", 7);
            media.SetAttributeByName("IsVBR", true);
            media.SetAttributeByName("WM/EncodingTime", released);
            // Found by index whatever its case, but "title" can't be read by name.
            media.SetAttributeByName("title", "lower case");
        }
        using (WMFInteractor media = new WMFInteractor(file))
        {
            // Six attributes: the original Title and Author (Title replaced in place), plus
            // WM/TrackNumber, IsVBR, WM/EncodingTime and "title".
            Assert.Equal(6, media.GetAttributeCount());
            Assert.Equal("New Title", media.GetAttributeValueByName("Title"));
            Assert.Equal("lower case", media.GetAttributeValueByName("title"));
            Assert.Equal("7", media.GetAttributeValueByName("WM/TrackNumber"));
            Assert.Equal("True", media.GetAttributeValueByName("IsVBR"));
            Assert.Equal(released.ToFileTime().ToString(), media.GetAttributeValueByName("WM/EncodingTime"));
        }
    }

    [Fact]
    public void AnUnsupportedTypeIsAnArgumentException()
    {
        using (WMFInteractor media = new WMFInteractor(CopyOfTone()))
            Assert.Throws<ArgumentException>(() => media.SetAttributeByName("WM/Rating", 1.5));
    }

    [Fact]
    public void ADeleteIsStillGoneWhenTheFileIsOpenedAgain()
    {
        string file = CopyOfTone();
        using (WMFInteractor media = new WMFInteractor(file))
            media.DeleteAttributeByName("Author");
        using (WMFInteractor media = new WMFInteractor(file))
        {
            // Two attributes less the deleted Author leaves one.
            Assert.Equal(1, media.GetAttributeCount());
            Assert.Null(media.GetAttributeValueByName("Author"));
        }
    }
}
