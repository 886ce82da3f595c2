using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SyvoTia;
using Xunit;

// Runs BrilaTra and the proxy against the SyvoTiaAppServices stand-in, which Apps.xml tells to
// answer DJExtractor 2.5, a beta.
public class UpgradeCheckTests
{
    static UpgradeCheckTests()
    {
        int port = WebHelperTests.FreePort();
        SyvoTiaAppServicesStandIn.Program.Start(port);
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
    }

    static Form[] OpenForms(string typeName)
    {
        // The matches are copied into an array, so callers can use them without enumerating the
        // live collection.
        lock (Application.OpenForms)
            return Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == typeName).ToArray();
    }

    /// <summary>
    /// Waits for the message box with this caption, answers it and returns its text.
    /// </summary>
    static string Answer(string caption, DialogResult answer)
    {
        // The Sleep sits in the increment clause, so it runs only after a miss: 300 tries of 100
        // ms give about 30 seconds before TimeoutException.
        for (int tries = 0; tries < 300; tries++, Thread.Sleep(100))
        {
            // The box is found by its type name, and its text by the private field msgbox_text, so
            // this depends on the internals of the MessageBox implementation in use.
            Form box = OpenForms("MessageBoxForm").FirstOrDefault(f => f.Text == caption && f.Visible);
            if (box != null)
            {
                // Setting DialogResult on the box's own UI thread closes the modal box with that
                // answer.
                box.Invoke(new MethodInvoker(() => box.DialogResult = answer));
                return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            }
        }
        throw new TimeoutException("No message box '" + caption + "'");
    }

    /// <summary>
    /// Waits for the check to end, then sees that neither the wait dialog nor a message box is left.
    /// </summary>
    static void Finished(BrilaTra checker)
    {
        Thread check = (Thread)typeof(BrilaTra).GetField("thread_CheckUpgrade", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(checker);
        Assert.True(check.Join(30000));
        // The pause gives forms that were closed on the UI thread time to leave
        // Application.OpenForms.
        Thread.Sleep(500);
        Assert.Empty(OpenForms("ThreadWait"));
        Assert.Empty(OpenForms("MessageBoxForm").Where(f => f.Visible));
    }

    [Fact]
    public void AnOlderVersionIsOfferedTheUpgrade()
    {
        // Version 2.0 is older than the 2.5 in Apps.xml, so the upgrade is offered; answering No
        // declines it.
        BrilaTra checker = new BrilaTra(new Form(), 2.0, "DJExtractor");
        checker.check_Upgrade(true);
        string text = Answer("SyvoTia App Upgrade Available", DialogResult.No);
        Finished(checker);
        // The double 2.0 prints as "v2", not "v2.0".
        Assert.Contains("Current Version: v2\n  Latest Version: v2.5\n", text);
        Assert.Contains("NOTE: This upgrade is to a Beta Version!", text);
        Assert.Contains("Installation Path : stubs/SyvoTiaAppServices/setup.sh", text);
        Assert.Contains("v2.5: faster track extraction", text);
    }

    [Fact]
    public void TheCurrentVersionHasNoUpgrade()
    {
        BrilaTra checker = new BrilaTra(new Form(), 2.5, "DJExtractor");
        checker.check_Upgrade(true);
        Assert.Contains("Current Version: v2.5\nLatest Version: v2.5", Answer("No Upgrades Available at this time!", DialogResult.OK));
        Finished(checker);
    }

    [Fact]
    public void TheSilentCheckOfTheCurrentVersionShowsNothing()
    {
        BrilaTra checker = new BrilaTra(new Form(), 2.5, "DJExtractor");
        checker.check_Upgrade(false);
        Finished(checker);
    }

    [Fact]
    public void AnUnknownApplicationShowsTheServicesFault()
    {
        BrilaTra checker = new BrilaTra(new Form(), 1.0, "NoSuchApp");
        checker.check_Upgrade(true);
        Assert.Contains("Unknown application: NoSuchApp", Answer("SyvoTia App Upgrade Check Error!", DialogResult.OK));
        Finished(checker);
    }

    [Fact]
    public void ASecondCheckWhileOneRunsIsWarnedOf()
    {
        BrilaTra checker = new BrilaTra(new Form(), 2.5, "DJExtractor");
        // The silent check keeps running while the second one starts. The second runs in a task
        // because its warning box is modal and would block the test thread before Answer could
        // reach it.
        checker.check_Upgrade(false);
        Task second = Task.Run(() => checker.check_Upgrade(true));
        Assert.StartsWith("Upgrade Check is currently running", Answer("SyvoTia Upgrade Checker", DialogResult.OK));
        second.Wait();
        Finished(checker);
    }

    [Fact]
    public void AbortEndsARunningCheckWithNoMessage()
    {
        BrilaTra checker = new BrilaTra(new Form(), 2.0, "DJExtractor");
        checker.check_Upgrade(true);
        // The pause lets the check get under way before Abort is called.
        Thread.Sleep(300);
        checker.Abort();
        Finished(checker);
    }

    [Fact]
    public void GetLastKnownVersionAsyncRaisesItsCompletedEvent()
    {
        SyvoTiaAppServices service = new SyvoTiaAppServices();
        GetLastKnownVersionCompletedEventArgs completed = null;
        ManualResetEvent done = new ManualResetEvent(false);
        service.GetLastKnownVersionCompleted += (sender, e) => { completed = e; done.Set(); };
        service.GetLastKnownVersionAsync("DJExtractor");
        Assert.True(done.WaitOne(10000));
        Assert.Equal(2.5, completed.Result.Version);
        Assert.True(completed.Result.IsBeta);
    }
}
