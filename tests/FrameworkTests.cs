/*
 * xUnit tests for the FENRATRA framework, each building its own fixtures: a database from a schema
 * script through Helpers.Database, temporary folders through Helpers.TempDir and a local file
 * server through Helpers.Serve. Tests that show a dialog register a handler with Helpers.OnDialog
 * before the call that shows it. The handler does the ticking and clicking, and the test reads the
 * returned result once that call has come back. Several tests reuse one object across steps (a
 * downloader, a progress dialog, an item set) to check that it still works after a first run, a
 * cancel or a failing step.
 */
using System;
using System.Windows.Forms;
using FENRATRA.Utils;
using FENRATRA.UX;
using Xunit;

namespace FENRATRA.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void InsertsNewNamesUpdatesExistingOnesAndReadsThemBack()
        {
            using (var db = Helpers.Database("settings.sql"))
            {
                // The settings object comes from VB6Helper and is written through its indexer; the
                // second Settings over the same database then proves the values reached the table
                // rather than staying in memory.
                Settings settings = new VB6Helper().GetSettings(db);
                settings["optionsUser"] = "alice";
                settings["optionsPassword"] = "first";
                // Writing a name that already exists must update its row instead of adding one,
                // which the count of 2 below checks (alice's row plus one password row).
                settings["optionsPassword"] = "second";

                Settings fresh = new Settings(db);
                Assert.Equal("alice", fresh["optionsUser"]);
                Assert.Equal("second", fresh["optionsPassword"]);
                Assert.Equal(2L, db.ExecuteScalar("SELECT COUNT(*) FROM settings"));
                // A name with no row reads as DBNull.Value, not null.
                Assert.Equal(DBNull.Value, fresh["missing"]);
            }
        }
    }

    public class DataTests
    {
        [Fact]
        public void ADisposedTransactionIsRolledBack()
        {
            using (var db = Helpers.Database("settings.sql"))
            {
                // The transaction is disposed without a commit, so the insert made in it has to be
                // undone and the table stays empty.
                using (var trans = db.GetTransaction())
                    db.Execute("INSERT INTO settings (settingName) VALUES ('x')", trans);
                Assert.Equal(0L, db.ExecuteScalar("SELECT COUNT(*) FROM settings"));
            }
        }

        [Fact]
        public void AccessTakesTheLimitAsTopOfTheOuterSelect()
        {
            // OleDb does not run here, so the adapter is made without its connection.
            var access = (FENRATRA.Data.Adapters.AccessAdapter)System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FENRATRA.Data.Adapters.AccessAdapter));
            // The lower-case select becomes SELECT TOP 5 and the LIMIT clause is cut, leaving the
            // space before it; the SELECT inside the subquery gets no TOP.
            Assert.Equal("SELECT TOP 5 * FROM t WHERE id IN (SELECT id FROM u) ", access.TranslateCommand("select * FROM t WHERE id IN (SELECT id FROM u) limit 5"));
            // A union is limited as a whole.
            Assert.Equal("SELECT TOP 5 * FROM (SELECT a FROM t UNION SELECT a FROM u )", access.TranslateCommand("SELECT a FROM t UNION SELECT a FROM u LIMIT 5"));
        }
    }

    public class PromptTests
    {
        [Fact]
        public void ReturnsTheCustomButtonClickedAndTheCheckbox()
        {
            // The checkbox starts unchecked and the handler ticks it, so the result has to report
            // the box as it was when the dialog closed, not as it was set up.
            Prompt prompt = new Prompt("Files needed", "Some files still need to be installed") { ShowCancel = true, ShowCheckbox = true, CheckboxText = "Do this for all", CheckboxChecked = false };
            prompt.ExpandoMode = PromptExpandoMode.Clickable;
            prompt.ExpandedContent = "a.dll, b.dll";
            // A PromptButton takes a name, the text shown and an optional note; the handler clicks
            // by text ("Copy from CD"), while the result reports the name ("fromcd").
            prompt.Buttons.Add(new PromptButton("internet", "Download", "The recommended method"));
            prompt.Buttons.Add(new PromptButton("fromcd", "Copy from CD"));
            Helpers.OnDialog(f =>
            {
                // A predicate that is always true takes the first CheckBox found in the dialog,
                // which here is the only one this prompt asks for.
                Helpers.Find<CheckBox>(f, c => true).Checked = true;
                Helpers.Click(f, "Copy from CD");
            });
            PromptResult result = prompt.Show();
            Assert.Equal("fromcd", result.CustomButtonClicked);
            Assert.True(result.CheckboxChecked);
        }

        [Fact]
        public void ReturnsTheStandardButtonClicked()
        {
            Helpers.OnDialog(f => Helpers.Click(f, "Retry"));
            // The static Show takes the standard buttons as flags; clicking Retry must come back
            // as StandardButton.Retry, with no custom button name.
            PromptResult result = Prompt.Show("Login failed.", "Login", PromptStandardButtons.Cancel | PromptStandardButtons.Retry, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.Default, "Check the password.");
            Assert.Equal(PromptStandardButton.Retry, result.StandardButton);
            Assert.Null(result.CustomButtonClicked);
        }
    }

    public class ProgressDialogTests
    {
        [Fact]
        public void TicksToCompletionAndClosesByItself()
        {
            ProgressDialog progress = new ProgressDialog("Working", "Counting") { Bytes = false };
            uint done = 0;
            // Each tick asks for a bar with a known end, sets its total to 5 and advances Done by
            // one. After the fifth tick Done equals Total and the dialog is expected to close by
            // itself. done ending at exactly 5 shows that no tick ran after that.
            progress.Tick += (s, e) => { e.Marquee = false; e.Total = 5; e.Done = ++done; };
            PromptResult result = progress.Show();
            Assert.True(progress.AutoClosed);
            Assert.Equal(5u, done);

            // Shown again, it closes by itself again (else the guard closes it after five seconds).
            done = 0;
            bool guarded = false;
            // A Windows Forms timer runs on this thread during the dialog's message loop; if it
            // fires after five seconds, it closes the last open form, taken to be the progress
            // dialog, so the test cannot hang.
            var guard = new Timer { Interval = 5000 };
            guard.Tick += (s, e) => { guard.Stop(); guarded = true; Application.OpenForms[Application.OpenForms.Count - 1].Close(); };
            guard.Start();
            progress.Show();
            // Stopped at once so that it cannot fire during later steps or tests.
            guard.Stop();
            Assert.False(guarded);

            // Content and Instruction are set in the initializer, before the form is shown;
            // DoEvents lets the form process its pending messages before Helpers.Text reads its
            // text.
            using (var form = new frmProgressDialog { Content = "Copying files", Instruction = "Please wait" })
            {
                form.Show();
                Application.DoEvents();
                Assert.Contains("Copying files", Helpers.Text(form));
                Assert.Contains("Please wait", Helpers.Text(form));
            }
        }
    }
}

namespace FENRATRA.Tests
{
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using FENRATRA.Collections;
    using FENRATRA.Items;
    using FENRATRA.Net;
    using FENRATRA.UX.Controls;

    public class ItemSetTests
    {
        /// <summary>
        /// The rows go in as b, a, c, so an unsorted load returns them in that order, which the
        /// name checks below rely on; the caller disposes the database.
        /// </summary>
        static Stubs.Data.SqliteAdapter Filled()
        {
            var db = Helpers.Database("settings.sql");
            db.Execute("INSERT INTO settings (settingName, settingValue) VALUES ('b', '2')");
            db.Execute("INSERT INTO settings (settingName, settingValue) VALUES ('a', '1')");
            db.Execute("INSERT INTO settings (settingName, settingValue) VALUES ('c', '3')");
            return db;
        }

        [Fact]
        public void LoadsTypedItemsMatchingTheCriteria()
        {
            using (var db = Filled())
            {
                var set = new ItemSet(db, "settings");
                // NotEqual keeps every row except c, leaving b and a.
                set.Criteria.Add("settingName", "c", ItemCriterionMethod.NotEqual);
                set.Load();
                Assert.Equal(2, set.Values.Count);
                Assert.All(set.Values, i => Assert.IsType<Setting>(i));
                Assert.Equal(new[] { "b", "a" }, set.Values.Select(i => i.Name));
                Assert.Equal(2u, set.Count);
                db.Execute("INSERT INTO settings (settingName, settingValue) VALUES ('d', '4')");
                // Reload runs the query again with the same criteria; the new row d passes
                // NotEqual c, so Count goes from 2 to 3.
                set.Reload();
                Assert.Equal(3u, set.Count);
            }
        }

        [Fact]
        public void CriterionKeysEndingInSeparatorsJoinWithThePreviousTerm()
        {
            using (var db = Helpers.Database())
            {
                var crit = new ItemCriteria(db);
                crit.Add("a", "x");
                // A separator at the end of a key sets the operator that joins its term to the one
                // before: "b|" puts OR before b and "c&" puts AND before c. The first term needs
                // none. The result has no inner brackets, so SQL reads it as a OR (b AND c).
                crit.Add("b|", "y");
                crit.Add("c&", "z");
                Assert.Equal("(a='x' OR b='y' AND c='z')", crit.Where);

                // A change handler sees the criteria as they are after a removal.
                var seen = new List<string>();
                // The handler reads Where when the event fires, so it records the criteria as they
                // stand after each removal, one entry per removal.
                crit.ItemCriteriaChanged += (s, e) => seen.Add(crit.Where);
                // Index 2 is the c term, leaving "(a='x' OR b='y')"; removing crit[1] then drops b
                // and leaves "(a='x')".
                crit.RemoveAt(2);
                crit.Remove(crit[1]);
                Assert.Equal(new[] { "(a='x' OR b='y')", "(a='x')" }, seen);
            }
        }

        [Fact]
        public void TypesSortsAndFieldsFollowTheirNames()
        {
            // A separate ItemSort with the same field and direction is found in the set, so two
            // sorts that match must compare and hash as equal.
            Assert.Contains(new ItemSort("settingName", ItemSortDirection.ASC), new HashSet<ItemSort> { new ItemSort("settingName", ItemSortDirection.ASC) });
            // The plural table name leads to the Setting item type, and a field name leads back to
            // its table.
            Assert.Equal(typeof(Setting), ItemType.GetIType("Settings").RefType);
            Assert.Equal("Settings", ItemType.GetTableFromFieldname("SettingName"));
            ItemType none = null;
            // Compares with == while a null ItemType is on the left; the result must be true, with
            // no exception.
            Assert.True(none == null);
            // The lower-case table name also resolves.
            Assert.True(ItemType.GetIType("settings") != null);

            using (var db = Filled())
            {
                var discovered = new List<string>();
                ItemType.GetIType("settings").ItemFieldDiscovered += (s, e) => discovered.Add(e.Field.Name);
                var reader = db.Query("SELECT settingName FROM settings");
                // Read moves the reader onto the first row before ItemInfo reads fields from it;
                // the query selects one column, so exactly one field is reported.
                reader.Read();
                new ItemInfo(reader, ItemType.GetIType("settings"), true);
                db.Free(reader);
                Assert.Equal(new[] { "settingName" }, discovered);
            }
        }

        [Fact]
        public void SortingOrGroupingAddedAfterTheFirstBuildChangesTheQuery()
        {
            using (var db = Filled())
            {
                var set = new ItemSet(db, "settings");
                set.Load();
                set.Sorting.Add("settingName", ItemSortDirection.ASC);
                // The set was built and loaded once unsorted; the sort added afterwards must still
                // reach the query on the next Load, giving a, b, c.
                set.Load();
                Assert.Equal(new[] { "a", "b", "c" }, set.Values.Select(i => i.Name));
                db.Execute("INSERT INTO settings (settingName, settingValue) VALUES ('a', '4')");
                // A second row named a now exists; grouping by settingName merges the two a rows,
                // so the names stay a, b, c.
                set.Grouping.Add("settingName");
                set.Load();
                Assert.Equal(new[] { "a", "b", "c" }, set.Values.Select(i => i.Name));
            }
        }

        [Fact]
        public void AutoReloadReloadsWhenSwitchedOn()
        {
            using (var db = Filled())
            {
                var set = new ItemSet(db, "settings");
                set.Criteria.Add("settingName", "a");
                // Switching AutoReload to SyncReload loads at once, with no Load call, and the
                // criterion leaves only the row named a.
                set.AutoReload = ItemSetReloadMethod.SyncReload;
                Assert.True(set.Loaded);
                Assert.Single(set.Values);
            }
        }

        [Fact]
        public void LoadsAgainAfterACancel()
        {
            using (var db = Filled())
            {
                // Enough rows that the cancel lands while the set is still loading.
                db.Execute("INSERT INTO settings (settingName) WITH RECURSIVE n(x) AS (SELECT 1 UNION ALL SELECT x + 1 FROM n WHERE x < 5000) SELECT 'n' || x FROM n");
                var set = new ItemSet(db, "settings");
                set.BeginLoad();
                Assert.True(set.Loading);
                set.Cancel();
                // EndLoad runs on a background thread with a five-second join, so if the cancelled
                // load never ends the test fails instead of hanging.
                var end = new System.Threading.Thread(set.EndLoad) { IsBackground = true };
                end.Start();
                Assert.True(end.Join(5000));
                System.Threading.Thread.Sleep(300);
                // A full Load after the cancel, again under a time limit, must return every row,
                // so the cancelled load leaves nothing that stops the next one.
                var load = new System.Threading.Thread(set.Load);
                load.Start();
                Assert.True(load.Join(20000));
                Assert.Equal(5003, set.Values.Count);
            }
        }
    }

    public class DownloaderTests
    {
        /// <summary>
        /// Served by Helpers.Serve under the root URL it returns; each test compares the written
        /// files with these bytes.
        /// </summary>
        static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>
        {
            { "a.bin", Encoding.ASCII.GetBytes("first file") },
            { "b.bin", Encoding.ASCII.GetBytes("second file, a little longer") },
            { "c.bin", Encoding.ASCII.GetBytes("third") },
        };

        [Fact]
        public void DownloadsEveryFileAndRaisesFilesDownloadedWithTheTag()
        {
            string root, dir = Helpers.TempDir();
            using (var server = Helpers.Serve(files, out root))
            {
                var dl = new Downloader { ShowProgress = false };
                dl.Downloads.Add(root + "a.bin", Path.Combine(dir, "a.bin"));
                dl.Downloads.Add(root + "b.bin", Path.Combine(dir, "b.bin"));
                object tag = null;
                // The handler receives the downloader and reads its Tag, which must be the object
                // passed to Download.
                dl.FilesDownloaded += d => tag = d.Tag;
                Assert.True(dl.Download("the tag"));
                Assert.Equal("the tag", tag);
                Assert.Equal(files["a.bin"], File.ReadAllBytes(Path.Combine(dir, "a.bin")));
                Assert.Equal(files["b.bin"], File.ReadAllBytes(Path.Combine(dir, "b.bin")));

                // The same downloader downloads again.
                dl.Downloads = new DownloadCollection();
                dl.Downloads.Add(root + "c.bin", Path.Combine(dir, "c.bin"));
                // The second download runs on its own thread with a ten-second join, so if reusing
                // the downloader blocks, the test fails instead of hanging.
                var again = new System.Threading.Thread(() => dl.Download()) { IsBackground = true };
                again.Start();
                Assert.True(again.Join(10000));
                Assert.Equal(files["c.bin"], File.ReadAllBytes(Path.Combine(dir, "c.bin")));

                // A destination that can not be replaced fails the download, after another file was written.
                dl.Downloads = new DownloadCollection();
                dl.Downloads.Add(root + "a.bin", Path.Combine(dir, "a2.bin"));
                // /proc/version is a file that cannot be rewritten, so with Overwrite on,
                // replacing it fails and Download returns false; a2.bin comes first and stays
                // written.
                dl.Downloads.Add(root + "b.bin", "/proc/version");
                dl.Overwrite = true;
                Assert.False(dl.Download());
                Assert.Equal(files["a.bin"], File.ReadAllBytes(Path.Combine(dir, "a2.bin")));
            }
        }

        [Fact]
        public void NoToAllKeepsExistingFilesAndStillDownloadsNewOnes()
        {
            string root, dir = Helpers.TempDir(), asked = null;
            File.WriteAllText(Path.Combine(dir, "b.bin"), "old b");
            File.WriteAllText(Path.Combine(dir, "c.bin"), "old c");
            using (var server = Helpers.Serve(files, out root))
            {
                var dl = new Downloader { ShowProgress = false };
                foreach (string name in new[] { "a.bin", "b.bin", "c.bin" })
                    dl.Downloads.Add(root + name, Path.Combine(dir, name));
                // Only b.bin and c.bin already exist, so the overwrite question counts 2 items.
                // With the "for all" box ticked, the single No covers both, and a.bin, which does
                // not exist yet, is still downloaded.
                Helpers.OnDialog(f =>
                {
                    asked = Helpers.Find<CheckBox>(f, c => true).Text;
                    Helpers.Find<CheckBox>(f, c => true).Checked = true;
                    Helpers.Click(f, "No");
                });
                // Skipping files the user chose to keep still counts as a successful download.
                Assert.True(dl.Download());
                Assert.Equal("Do this for all current items (2 found)", asked);
                Assert.Equal("old b", File.ReadAllText(Path.Combine(dir, "b.bin")));
                Assert.Equal("old c", File.ReadAllText(Path.Combine(dir, "c.bin")));
                Assert.Equal(files["a.bin"], File.ReadAllBytes(Path.Combine(dir, "a.bin")));
            }
        }
    }

    public class UtilsTests
    {
        [Fact]
        public void FileBackupCopiesAndRestores()
        {
            string src = Helpers.TempDir(), bak = Helpers.TempDir();
            // The folders are static, so each test that uses FileBackup sets them first.
            FileBackup.SourceDirectory = new DirectoryInfo(src);
            FileBackup.BackupDirectory = new DirectoryInfo(bak);
            File.WriteAllText(Path.Combine(src, "data.mdb"), "original");
            var backup = new FileBackup("data.mdb");
            Assert.True(backup.Backup(false, true));
            File.WriteAllText(Path.Combine(src, "data.mdb"), "changed");
            // After the restore, the source file has its first text back and the backup folder no
            // longer holds data.mdb.bak; Delete afterwards leaves the source file in place.
            backup.Restore(true, true);
            Assert.Equal("original", File.ReadAllText(Path.Combine(src, "data.mdb")));
            Assert.False(File.Exists(Path.Combine(bak, "data.mdb.bak")));
            backup.Delete();
            Assert.True(File.Exists(Path.Combine(src, "data.mdb")));
        }

        [Fact]
        public void ArgumentsTakeValuesDefaultsAndShortClusters()
        {
            var args = new Arguments();
            args.Args.Add(new ArgumentOption("v", "verbose", "talk", "yes"));
            args.Args.Add(new ArgumentOption("o", "output"));
            args.Args.Add(new ArgumentOption("q", "quiet", "hush", "1"));
            // --verbose has no value and takes its default "yes"; --output collects both words
            // that follow it; the cluster -qo gives q its default "1" and hands c.txt to o. Values
            // are kept under the name as written on the command line, so args["o"] holds only
            // c.txt while args["output"] holds a.txt and b.txt.
            args.Load(new[] { "--verbose", "--output", "a.txt", "b.txt", "-qo", "c.txt" });
            Assert.Equal(new[] { "yes" }, args["verbose"]);
            Assert.Equal(new[] { "a.txt", "b.txt" }, args["output"]);
            Assert.Equal(new[] { "1" }, args["q"]);
            Assert.Equal(new[] { "c.txt" }, args["o"]);
        }

        [Fact]
        public void StatisticsGiveTheMeanAndTheSampleDeviation()
        {
            double mean, deviation, correlation;
            // For 4, 1, 3, 2 the mean is 2.5 and the squared deviations add up to 2.25 + 2.25 +
            // 0.25 + 0.25 = 5. Dividing by n - 1 = 3 gives sqrt(5/3) ≈ 1.291, where dividing by n
            // would give about 1.118. The correlation is not checked.
            Statistics.CalculateDeviationAndCorrelation(out mean, out deviation, out correlation, new List<double> { 4, 1, 3, 2 });
            Assert.Equal(2.5, mean, 6);
            Assert.Equal(Math.Sqrt(5 / 3.0), deviation, 6);
        }

        [Fact]
        public void MD5GivesTheLowerCaseHexDigest()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FENRATRA.Utils.MD5.Encrypt("abc"));
            var digests = new System.Collections.Concurrent.ConcurrentBag<string>();
            // Four parallel workers hash the same 20000 zero bytes 800 times in all; a single
            // distinct digest shows that calls running at once do not disturb each other's
            // results.
            System.Threading.Tasks.Parallel.For(0, 4, i => { for (int j = 0; j < 200; j++) digests.Add(FENRATRA.Utils.MD5.Encrypt(new byte[20000])); });
            Assert.Single(digests.Distinct());
        }

        [Fact]
        public void LanguageFormatsWordsSizesAndTimes()
        {
            Assert.Equal("cities", Language.Plural("city"));
            Assert.Equal("keys", Language.Plural("key"));
            Assert.Equal("setting", Language.Singular("settings"));
            Assert.Equal("Hello Big World", Language.ProperCasing("hello big world"));
            // 1536 bytes is 1536 / 1024 = 1.5 KB, written with two decimals.
            Assert.Equal("1.50KB", Language.GetFilesize(1536));
            Assert.Equal("one two" + Environment.NewLine + "three", Language.WordWrap("one two three", 5));
            Assert.Equal("00:01:30", Language.GetTime(90, Language.TimeFormat.ShortTime));
            // 3725 seconds is 3600 + 120 + 5; the unit words stay plural even for a count of 1.
            Assert.Equal("1 hours, 2 minutes, and 5 seconds", Language.GetTime(3725, Language.TimeFormat.LongTime));
        }

        [Fact]
        public void UnixTimeCountsFromUtcOutsideUtc()
        {
            // A zone of its own needs a domain of its own: the zone is read once per domain.
            Environment.SetEnvironmentVariable("TZ", "Europe/Amsterdam");
            AppDomain domain = AppDomain.CreateDomain("zone", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The difference from the UTC seconds must be within one second, so Unix.Now
                // counts from UTC even though the domain's zone is Amsterdam.
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("off", Unix.Now - DateTimeOffset.UtcNow.ToUnixTimeSeconds()));
                Assert.InRange((long)domain.GetData("off"), -1, 1);
                // Winter and summer each take their own offset, whatever the season now.
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("seasons", new[] { new DateTime(2020, 1, 1, 12, 0, 0).GetTimeT(), new DateTime(2020, 7, 1, 12, 0, 0).GetTimeT() }));
                // Noon in Amsterdam is 11:00 UTC in January (UTC+1), giving 1577836800 + 39600 =
                // 1577876400. In July (UTC+2) it is 10:00 UTC, giving 1593561600 + 36000 =
                // 1593597600. So GetTimeT reads a DateTime as local time.
                Assert.Equal(new[] { 1577876400L, 1593597600L }, (long[])domain.GetData("seasons"));
                domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("back", 1593597600L.GetDateTime()));
                // Converting back yields the local noon again, not the UTC time.
                Assert.Equal(new DateTime(2020, 7, 1, 12, 0, 0), (DateTime)domain.GetData("back"));
            }
            finally
            {
                // Unloads the domain and clears TZ so that domains created later get the default
                // zone.
                AppDomain.Unload(domain);
                Environment.SetEnvironmentVariable("TZ", null);
            }
        }

        [Fact]
        public void InvertKeepsColoursVisible()
        {
            foreach (Color c in new[] { Color.Red, Color.Blue, Color.FromArgb(40, 80, 120) })
            {
                Color inv = c.Invert();
                // Each inverse must differ from black and from the colour it came from.
                Assert.NotEqual(Color.Black.ToArgb(), inv.ToArgb());
                Assert.NotEqual(c.ToArgb(), inv.ToArgb());
            }
        }

        [Fact]
        public void CollectionsAndConversions()
        {
            var od = new OrderedDictionary<string, int>();
            od.Add("b", 1);
            // Setting a key that is not there adds it at the end, so "a" sits at position 1;
            // GetKey and the int indexer both go by position.
            od["a"] = 2;
            Assert.Equal("a", od.GetKey(1));
            Assert.Equal(2, od[1]);
            Assert.Equal("x, y", new List<string> { "x", "y" }.Implode(", "));
            // 4 is at index 2 in 1, 3, 4, 5; one item on each side gives 3, 4, 5. A value that is
            // not in the list gives an empty list.
            Assert.Equal(new[] { 3, 4, 5 }, new List<int> { 1, 3, 4, 5 }.Surrounding(4, 1));
            Assert.Empty(new List<int> { 1, 2 }.Surrounding(5, 1));
            var when = new DateTime(2020, 5, 17, 10, 0, 0);
            Assert.Equal(when, when.GetTimeT().GetDateTime());
            Assert.True(Information.IsNumeric(12));
            Assert.False(Information.IsNumeric("twelve"));
        }
    }

    public class ControlTests
    {
        [Fact]
        public void ExListViewSortsByAColumnBothWays()
        {
            using (var form = new Form())
            {
                var list = new ExListView { View = View.Details };
                form.Controls.Add(list);
                list.Columns.Add("name", "Name");
                list.Columns.Add("size", "Size");
                foreach (string s in new[] { "pear", "apple", "fig" })
                    list.Items.Add(new ListViewItem(s));
                list.Items[0].SubItems.Add("2");
                list.Items[2].SubItems.Add("1");
                form.Show();
                // No column is sorted until SortBy is first called.
                Assert.Null(list.SortedBy);
                list.SortBy("name");
                Assert.Equal(new[] { "apple", "fig", "pear" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // Sorting by the same column again reverses the direction.
                list.SortBy("name");
                Assert.Equal(new[] { "pear", "fig", "apple" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                // A row without the column's subitem sorts as empty, after the others.
                list.SortBy("size");
                // Only fig ("1") and pear ("2") have a size; switching to a new column starts
                // ascending again instead of keeping the name column's descending order.
                Assert.Equal(new[] { "fig", "pear", "apple" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
                Assert.Equal("size", list.SortedBy);

                var combo = new ExComboBox();
                form.Controls.Add(combo);
                // EnumHelper fills the combo from the enum, one item per value it lists (nine
                // here). SelectedValue then goes by enum value, while the text shows the member
                // name split into words.
                new EnumHelper(typeof(PromptStandardIcon), combo);
                Assert.Equal(9, combo.Items.Count);
                combo.SelectedValue = PromptStandardIcon.BlueShield;
                Assert.Equal(PromptStandardIcon.BlueShield, combo.SelectedValue);
                Assert.Equal("Blue Shield", combo.Text);

                var bar = new ExProgressBar { AutoHide = true };
                form.Controls.Add(bar);
                bar.Value = 100;
                // With AutoHide on, a bar that reaches 100 hides itself.
                Assert.False(bar.Visible);
                bool shown = false;
                var balloon = new Balloon { Icon = SystemIcons.Information, Text = "Updates", Visible = true };
                balloon.BalloonTipShown += b => shown = true;
                balloon.Show(500, "Updates", "Two updates are ready", BalloonIcon.Info);
                // Waits up to 20 × 50 ms = 1 s, handling pending messages each time so that the
                // balloon's shown event can be raised on this thread.
                for (int i = 0; i < 20 && !shown; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(50); }
                balloon.Dispose();
                Assert.True(shown);
            }
        }
    }
}
