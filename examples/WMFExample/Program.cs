// Lists, reads, sets or deletes the attributes of a Windows Media file through WMFInteractor.
// Usage: WMFExample.exe FILE                  lists every attribute (index, name, value)
//        WMFExample.exe FILE NAME             prints one attribute
//        WMFExample.exe FILE NAME VALUE       sets an attribute to a string value
//        WMFExample.exe FILE NAME --delete    deletes an attribute
using System;
using WMFSDKWrapper;

static class Program
{
    static void Main(string[] args)
    {
        using (WMFInteractor media = new WMFInteractor(args[0]))
        {
            if (args.Length == 1)
            {
                for (int i = 0; i < media.GetAttributeCount(); i++)
                {
                    string name;
                    string value = media.GetFieldByIndex(i, out name);
                    Console.WriteLine(i + "\t" + name + "\t" + value);
                }
            }
            else if (args.Length == 2)
                Console.WriteLine(media.GetAttributeValueByName(args[1]) ?? "(no such attribute)");
            else if (args[2] == "--delete")
                media.DeleteAttributeByName(args[1]);
            else
                media.SetAttributeByName(args[1], args[2]);
        }
    }
}
