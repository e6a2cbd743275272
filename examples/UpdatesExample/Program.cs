// Does the host program's part for FENRATRA.Updates: checks the update server for a product,
// downloads what is newer than the revision with the progress dialog, and applies it, which
// starts updater.exe from the install folder and ends this program.
// Usage: UpdatesExample.exe ROOTURL PRODUCT REVISION INSTALLFOLDER DATAFOLDER
using System;
using System.IO;
using FENRATRA.Updates;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        Updater.RootURI = new Uri(args[0]);
        Updater.SourceDirectory = new DirectoryInfo(args[3]);
        Updater.BackupDirectory = new DirectoryInfo(args[4]);
        Updater updater = new Updater(args[1], int.Parse(args[2]));

        UpdateCollection updates = updater.CheckUpdates();
        Console.WriteLine(updates.Count + " update(s) newer than revision " + args[2]);
        if (updates.Count == 0)
            return;
        updater.UpdatesDownloaded += (u, a) => Console.WriteLine("Downloaded " + u.ChangeCount + " change(s)");
        if (updater.DownloadUpdates(updates, null))
        {
            Console.WriteLine("Applying: starting updater.exe");
            updater.ApplyUpdates(updates, null);
        }
    }
}
