/*
 * Tests the updater against a served update list and temporary folders. Prepare creates fresh
 * install and backup folders and sets them as Updater's static source and backup folders.
 * CheckUpdates reads product.xml from RootURI, and DownloadUpdates saves each added or updated
 * file as <name>.upg in the backup folder and writes updates.manifest there. ApplyUpdates starts
 * updater.exe with the backup and install folders. UpdateRunner.Run applies a manifest to the
 * install folder, reports the result in a dialog answered by Helpers.OnDialog, and rolls back when
 * a change fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FENRATRA.Updates;
using FENRATRA.Utils;
using Microsoft.Win32;
using Xunit;

namespace FENRATRA.Tests
{
    /// <summary>
    /// Its tests share the static install and backup fields and Updater's static folders, and they
    /// depend on xunit running the tests of one class one after another.
    /// </summary>
    public class UpdatesTests
    {
        /// <summary>
        /// Registry changes in the list update and delete values under this key, and the tests read
        /// it back.
        /// </summary>
        const string Key = @"HKEY_CURRENT_USER\Software\FenratraTests";

        /// <summary>The update server's list: revision 5 adds a.txt and updates b.txt, revision 3 is old and empty.</summary>
        const string Xml = @"<updates>
  <update major='1' minor='0' build='0' revision='5' date='1700000000'><type>Normal</type><description>new</description>
    <changes>
      <file action='Add' gac='false' regasm='false' regsvr='false' base='Current'>a.txt</file>
      <file action='Update' gac='false' regasm='false' regsvr='false' base='Current'>b.txt</file>
      <file action='Delete' gac='false' regasm='false' regsvr='false' base='Current'>old.txt</file>
      <register action='Update' key='" + Key + @"' name='Version'>5</register>
      <exec arguments='-c &quot;echo ran &gt; exec.txt&quot;'>/bin/sh</exec>
    </changes>
  </update>
  <update major='1' minor='0' build='0' revision='3' date='1600000000'><type>Bug</type><description>old</description><changes/></update>
</updates>";

        /// <summary>
        /// Set by Prepare; ReadXml and the assertions build paths from them.
        /// </summary>
        static string install, backup;

        /// <summary>
        /// Every test calls this first. The name "product" matches product.xml and the product/
        /// folder on the server, and at revision 4 only revision 5 of the list is newer.
        /// </summary>
        static Updater Prepare()
        {
            install = Helpers.TempDir();
            backup = Helpers.TempDir();
            Updater.SourceDirectory = new DirectoryInfo(install);
            Updater.BackupDirectory = new DirectoryInfo(backup);
            return new Updater("product", 4);
        }

        /// <summary>
        /// old.txt is not served, since the list only deletes it.
        /// </summary>
        static Dictionary<string, byte[]> Server()
        {
            return new Dictionary<string, byte[]>
            {
                { "product.xml", Encoding.UTF8.GetBytes(Xml) },
                { "product/a.txt", Encoding.UTF8.GetBytes("new a") },
                { "product/b.txt", Encoding.UTF8.GetBytes("new b") },
            };
        }

        [Fact]
        public void ChecksForUpdatesNewerThanTheRevision()
        {
            string root;
            using (Helpers.Serve(Server(), out root))
            {
                Updater updater = Prepare();
                Updater.RootURI = new Uri(root);
                UpdateCollection updates = updater.CheckUpdates(false);
                Assert.Single(updates);
                // Revision 3 is older than the updater's revision 4 and is left out.
                Assert.Equal(5, updates[0].Version.Revision);
                // Three file changes, the registry change and the exec, in list order, so the exec
                // is at index 4.
                Assert.Equal(5, updates[0].Changes.Count);
                // The XML entities in the attribute come back decoded: &quot; becomes a double
                // quote and &gt; becomes >.
                Assert.Equal("-c \"echo ran > exec.txt\"", ((ExecChange)updates[0].Changes[4]).Arguments);
            }
        }

        [Fact]
        public void ListenerReportsAvailableUpdatesUntilStopped()
        {
            string root;
            // The list is not on the server yet: the first checks fail, later ones find it.
            var files = new System.Collections.Concurrent.ConcurrentDictionary<string, byte[]>(Server());
            byte[] list;
            files.TryRemove("product.xml", out list);
            using (Helpers.Serve(files, out root))
            {
                Updater updater = Prepare();
                Updater.RootURI = new Uri(root);
                var seen = new System.Threading.ManualResetEvent(false);
                UpdateCollection available = null;
                updater.UpdatesAvailable += u => { available = u; seen.Set(); };
                // Checks every 100 ms; the first checks find no list, and the event fires only
                // after the list is put back.
                updater.StartListener(100);
                System.Threading.Thread.Sleep(500);
                files["product.xml"] = list;
                Assert.True(seen.WaitOne(5000));
                updater.StopListener();
                Assert.False(updater.Listening);
                Assert.Equal(5, available[0].Version.Revision);

                // Started again with the default hour between checks: it reports, and stops at once.
                seen.Reset();
                // 3600000 ms is an hour, so the event coming within 5 seconds shows the first
                // check does not wait for a full interval.
                updater.Frequency = 3600000;
                updater.StartListener();
                Assert.True(seen.WaitOne(5000));
                var stopping = System.Diagnostics.Stopwatch.StartNew();
                updater.StopListener();
                // Stopping does not wait out the hour-long interval.
                Assert.InRange(stopping.ElapsedMilliseconds, 0, 5000);
            }
        }

        [Fact]
        public void DownloadsAddedAndUpdatedFilesWritesTheManifestAndRaisesTheEvent()
        {
            string root;
            using (Helpers.Serve(Server(), out root))
            {
                Updater updater = Prepare();
                Updater.RootURI = new Uri(root);
                UpdateCollection updates = updater.CheckUpdates(false);
                UpdateCollection downloaded = null;
                updater.UpdatesDownloaded += (u, a) => downloaded = u;
                // The event hands back the same collection that was passed in, and the served
                // files land in the backup folder with a .upg suffix.
                Assert.True(updater.DownloadUpdates(updates, null, false));
                Assert.Same(updates, downloaded);
                Assert.Equal("new a", File.ReadAllText(Path.Combine(backup, "a.txt.upg")));
                Assert.Equal("new b", File.ReadAllText(Path.Combine(backup, "b.txt.upg")));
                // The manifest read back holds all five changes of revision 5.
                Assert.Equal(5, Updater.ReadManifest().Updates[0].Changes.Count);
            }
        }

        [Fact]
        public void ApplyWritesTheManifestAndStartsTheUpdater()
        {
            Updater updater = Prepare();
            string started = Path.Combine(install, "started.txt");
            File.WriteAllText(Path.Combine(install, "updater.exe"), "#!/bin/sh\necho \"$@\" > '" + started + "'\n");
            Mono.Unix.Native.Syscall.chmod(Path.Combine(install, "updater.exe"), Mono.Unix.Native.FilePermissions.ACCESSPERMS);
            updater.ParentWindow = (IntPtr)1;
            updater.ApplyUpdates(ReadXml(), null);
            // The updater is started with the backup folder first, then the install folder.
            Assert.Equal(backup + " " + install, Helpers.WaitForText(started));
            Assert.True(updater.ManifestExists);
        }

        [Fact]
        public void ApplyStartsANewUpdaterFromTheBackupFolder()
        {
            Updater updater = Prepare();
            // The real updater needs these libraries beside it in the install folder.
            foreach (string dll in new[] { "FENRATRA.Framework.dll", "FENRATRA.Updates.dll", "System.Windows.API.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dll), Path.Combine(install, dll));
            // A new updater.exe waits in the backup folder as a .upg, and the test name says
            // ApplyUpdates starts that one.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.exe"), Path.Combine(backup, "updater.exe.upg"));
            File.WriteAllText(Path.Combine(backup, "a.txt.upg"), "new a");
            var update = new Update(new Version(1, 0, 0, 5), new ChangeCollection(), DateTime.Now, UpdateType.Normal, "new updater");
            update.Changes.Add(new FileChange("a.txt", FileChangeAction.Add, false, false, false));
            updater.ParentWindow = (IntPtr)1;
            updater.ApplyUpdates(new UpdateCollection { update }, null);
            try
            {
                // a.txt appears in the install folder only once the started updater has applied
                // the manifest.
                Assert.Equal("new a", Helpers.WaitForText(Path.Combine(install, "a.txt")));
            }
            finally
            {
                // The started updater waits on its report; it is the one whose arguments name the backup folder.
                foreach (string proc in Directory.GetDirectories("/proc"))
                    try
                    {
                        // Scans each /proc/<pid>/cmdline for the backup path; entries such as
                        // "self" fail int.Parse, and processes that vanish fail to read, so errors
                        // are ignored.
                        if (File.ReadAllText(Path.Combine(proc, "cmdline")).Contains(backup))
                            System.Diagnostics.Process.GetProcessById(int.Parse(Path.GetFileName(proc))).Kill();
                    }
                    catch (Exception) { }
            }
        }

        [Fact]
        public void ManifestRoundTripKeepsChangesAdaptersAndCompactsThem()
        {
            Prepare();
            UpdateCollection updates = ReadXml();
            // The file name carries ? and &, and the connection string must still come back
            // unchanged from the manifest.
            var db = new Stubs.Data.SqliteAdapter(Path.Combine(backup, "x.db?a&b"));
            updates[0].Changes.Add(new SQLChange("UPDATE t SET v = 1", "main"));
            Updater.WriteManifest(updates, new AdapterCollection("main", db));
            UpdaterManifest manifest = Updater.ReadManifest();
            // The five changes from the list plus the added SQL change.
            Assert.Equal(6, manifest.Updates[0].Changes.Count);
            Assert.Equal(db.ConnectionString, manifest.Adapters["main"].ConnectionString);

            // An add followed by a delete of the same file cancels out.
            var later = new Update(new Version(1, 0, 0, 6), new ChangeCollection(), DateTime.Now, UpdateType.Normal, "later");
            later.Changes.Add(new FileChange("a.txt", FileChangeAction.Delete, false, false, false));
            // Inserted at the front, since the list holds the newest update first, as the server
            // list does.
            manifest.Updates.Insert(0, later);
            Dictionary<string, Change> changes = Updater.CompactChanges(manifest.Updates);
            Assert.False(changes.ContainsKey("a.txt"));
            // Of the six changes, only the add of a.txt cancels against the later delete, leaving
            // five.
            Assert.Equal(5, changes.Count);
        }

        /// <summary>
        /// Writes the server list into the backup folder and reads it as a manifest; Prepare must
        /// have run first.
        /// </summary>
        static UpdateCollection ReadXml()
        {
            File.WriteAllText(Path.Combine(backup, "server.manifest"), Xml);
            return Updater.ReadManifest(new FileInfo(Path.Combine(backup, "server.manifest"))).Updates;
        }

        [Fact]
        public void UpdaterAppliesEveryKindOfChange()
        {
            Prepare();
            File.WriteAllText(Path.Combine(backup, "a.txt.upg"), "new a");
            File.WriteAllText(Path.Combine(backup, "b.txt.upg"), "new b");
            File.WriteAllText(Path.Combine(install, "b.txt"), "old b");
            File.WriteAllText(Path.Combine(install, "old.txt"), "gone");
            string dbFile = Path.Combine(backup, "host.db");
            using (var db = new Stubs.Data.SqliteAdapter(dbFile))
            {
                db.Open();
                db.Execute("CREATE TABLE t (v INTEGER)");
                db.Execute("INSERT INTO t (v) VALUES (0)");
            }
            UpdateCollection updates = ReadXml();
            updates[0].Changes.Add(new SQLChange("UPDATE t SET v = 7", "main"));
            // A value to delete that is already gone.
            Registry.SetValue(Key, "Version", "4");
            updates[0].Changes.Add(new RegistryChange(string.Empty, Key, "Gone", RegistryAction.Delete));
            // The SQL change names the adapter "main", which maps to the SQLite file made above.
            Updater.WriteManifest(updates, new AdapterCollection("main", new Stubs.Data.SqliteAdapter(dbFile)));

            string said = null;
            Helpers.OnDialog("OK", f => { said = Helpers.Text(f); Helpers.Click(f, "OK"); });
            string cwd = Environment.CurrentDirectory;
            // The exec writes exec.txt in the current folder, so this points it at the install
            // folder; the old folder is restored in finally.
            Environment.CurrentDirectory = install;
            try
            {
                new UpdateRunner().Run(new FileInfo(Path.Combine(backup, "updates.manifest")));
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }

            Assert.Contains("Updates installed successfully.", said);
            Assert.Equal("new a", File.ReadAllText(Path.Combine(install, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(install, "b.txt")));
            Assert.False(File.Exists(Path.Combine(install, "old.txt")));
            Assert.Equal("5", Registry.GetValue(Key, "Version", null));
            Assert.Equal("ran", File.ReadAllText(Path.Combine(install, "exec.txt")).Trim());
            using (var db = new Stubs.Data.SqliteAdapter(dbFile))
            {
                db.Open();
                Assert.Equal(7L, db.ExecuteScalar("SELECT v FROM t"));
            }
            // After a successful run the manifest is removed.
            Assert.False(File.Exists(Path.Combine(backup, "updates.manifest")));
        }

        [Fact]
        public void UpdaterRollsBackWhenAChangeFails()
        {
            // a.txt is added, then b.txt's update fails (its .upg is missing): b.txt is restored.
            Prepare();
            File.WriteAllText(Path.Combine(backup, "a.txt.upg"), "new a");
            File.WriteAllText(Path.Combine(install, "b.txt"), "old b");
            var update = new Update(new Version(1, 0, 0, 5), new ChangeCollection(), DateTime.Now, UpdateType.Normal, "broken");
            update.Changes.Add(new FileChange("a.txt", FileChangeAction.Add, false, false, false));
            update.Changes.Add(new FileChange("b.txt", FileChangeAction.Update, false, false, false));
            // The cast picks the overload that takes an AdapterCollection.
            Updater.WriteManifest(new UpdateCollection { update }, (AdapterCollection)null);

            string said = null;
            Helpers.OnDialog("OK", f => { said = Helpers.Text(f); Helpers.Click(f, "OK"); });
            new UpdateRunner().Run(new FileInfo(Path.Combine(backup, "updates.manifest")));

            Assert.Contains("Errors occured", said);
            Assert.Contains("rolled back", said);
            // The add of a.txt succeeded first, yet b.txt still holds its old contents after the
            // rollback.
            Assert.Equal("old b", File.ReadAllText(Path.Combine(install, "b.txt")));

            // A file for the global assembly cache fails, and says why.
            File.WriteAllText(Path.Combine(backup, "c.dll.upg"), "new c");
            var gac = new FileChange("c.dll", FileChangeAction.Add, false, false, true);
            // Execute is given no adapter; it returns false and keeps the exception in
            // ExecuteException.
            Assert.False(gac.Execute(null));
            Assert.IsType<NotSupportedException>(gac.ExecuteException);
            // So does a file in a folder that the updater may not change.
            FileBackup.SourceDirectory = new DirectoryInfo("/proc");
            var denied = new FileChange("version", FileChangeAction.Delete, false, false, false);
            Assert.False(denied.Execute(null));
            Assert.IsType<UnauthorizedAccessException>(denied.ExecuteException);

            // An SQL change on a database that has no file backup cannot be undone; one that failed left nothing to undo.
            using (var db = new Stubs.Data.SqliteAdapter(Path.Combine(backup, "host.db")))
            {
                db.Open();
                db.Execute("CREATE TABLE t (v INTEGER)");
                var sql = new SQLChange("UPDATE t SET v = 7", "main");
                // The SQL runs, but with no file backup of the database Rollback returns false and
                // records why.
                Assert.True(sql.Execute(db));
                Assert.False(sql.Rollback());
                Assert.NotNull(sql.RollbackException);
                var failed = new SQLChange("UPDATE missing SET v = 7", "main");
                Assert.False(failed.Execute(db));
                // A change whose Execute failed changed nothing, so its Rollback returns true.
                Assert.True(failed.Rollback());
            }
        }

        [Fact]
        public void UpdaterFinishesAnUpdateWithoutChanges()
        {
            Prepare();
            // A manifest with one update and no changes.
            Updater.WriteManifest(new UpdateCollection { new Update(new Version(1, 0, 0, 5), new ChangeCollection(), DateTime.Now, UpdateType.Normal, "empty") }, (AdapterCollection)null);
            string said = null;
            Helpers.OnDialog("OK", f => { said = Helpers.Text(f); Helpers.Click(f, "OK"); });
            new UpdateRunner().Run(new FileInfo(Path.Combine(backup, "updates.manifest")));
            // The runner still reports success.
            Assert.Contains("Updates installed successfully.", said);
        }
    }
}
