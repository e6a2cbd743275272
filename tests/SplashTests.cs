/*
 * Runs the steps of the Splash launcher's Program through reflection. Set writes its static
 * fields, Call invokes its static methods, and InProcess resets the paths, install location and
 * licensedRequirements list that in-process tests share. Launch actions that end the process start
 * the built launcher under mono as a child, and Start gives that child the program folder through
 * a registry folder of its own. Program folders hold shell scripts that log their arguments, so a
 * test sees what the launcher started by waiting on that log. Dialogs are answered through
 * Helpers.OnDialog by button text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace FENRATRA.Tests
{
    /// <summary>
    /// The launcher's steps, called on its own Program as Main calls them; the launch actions that
    /// end the process (-ct, -mv, -il, a pending manifest) run it as a child process.
    /// </summary>
    public class SplashTests
    {
        /// <summary>
        /// Looked up by name in the assembly that holds Splash.License, so its non-public static
        /// members can be reached with reflection.
        /// </summary>
        static readonly Type program = typeof(Splash.License).Assembly.GetType("Splash.Program");
        /// <summary>
        /// The built launcher next to the tests; Start runs it under mono.
        /// </summary>
        static readonly string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DalraRio.exe");
        /// <summary>
        /// The data folder a child launcher works in, shared by every child-process test, so those
        /// tests delete what they leave here.
        /// </summary>
        const string DataPath = "/usr/share/QualaLin Software/QualaLin 4";

        /// <summary>
        /// Runs once, so tests that write into DataPath before starting the launcher find the
        /// folder already there.
        /// </summary>
        static SplashTests()
        {
            Directory.CreateDirectory(DataPath);
        }

        /// <summary>
        /// Finds the static method by name, public or not, and returns its boxed result (null for a
        /// void method); an unknown name makes GetMethod return null and Invoke fails with
        /// NullReferenceException.
        /// </summary>
        static object Call(string name, params object[] args)
        {
            return program.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);
        }

        /// <summary>
        /// The value must be assignable to the field's exact type, which is why counters are set
        /// with 0UL rather than 0.
        /// </summary>
        static void Set(string name, object value)
        {
            program.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }

        /// <summary>
        /// DeflaterOutputStream writes the zlib format; IsStreamOwner is false so disposing it
        /// flushes the final block and trailer without closing ms, and ToArray is read only after
        /// that so the bytes are complete.
        /// </summary>
        static byte[] Zlib(string text)
        {
            var ms = new MemoryStream();
            using (var d = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(ms) { IsStreamOwner = false })
            {
                byte[] b = Encoding.ASCII.GetBytes(text);
                d.Write(b, 0, b.Length);
            }
            return ms.ToArray();
        }

        /// <summary>A program folder whose named programs only note how they were started.</summary>
        static string ProgramFolder(params string[] programs)
        {
            string dir = Helpers.TempDir();
            foreach (string p in programs)
            {
                // Each program is a shell script that appends its arguments in brackets to
                // <name>.log, so a start with -il logs "[-il]" and a start with none logs "[]".
                File.WriteAllText(Path.Combine(dir, p), "#!/bin/sh\necho \"[$@]\" >> '" + Path.Combine(dir, p + ".log") + "'\n");
                // ACCESSPERMS gives read, write and execute to everyone, so the script can be
                // started directly.
                Mono.Unix.Native.Syscall.chmod(Path.Combine(dir, p), Mono.Unix.Native.FilePermissions.ACCESSPERMS);
            }
            return dir;
        }

        /// <summary>
        /// Points the launcher's static paths at the test folders and empties licensedRequirements,
        /// so nothing from an earlier test in this process carries over.
        /// </summary>
        static void InProcess(string prog, string data)
        {
            Set("ProgramPath", prog);
            Set("DataPath", data);
            Set("TempPath", Path.Combine(data, "temp"));
            // InstallLocation is not referenced at compile time, so its value 0 is built with
            // Enum.ToObject.
            Set("location", Enum.ToObject(program.Assembly.GetType("Splash.InstallLocation"), 0));
            ((IList)program.GetField("licensedRequirements", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        }

        /// <summary>
        /// With no licence the check leaves the launcher in demo mode, and only the three demo
        /// databases are served, compressed.
        /// </summary>
        [Fact]
        public void StartsInDemoDownloadsAndExtractsTheDatabasesThenLaunchesTheProgram()
        {
            var files = new Dictionary<string, byte[]>();
            foreach (string db in new[] { "maindemo", "stidemo", "stiudemo" })
                files.Add(db + ".zlib", Zlib(db + " rows"));
            string root, prog = ProgramFolder("bcprog4.exe"), data = Helpers.TempDir();
            using (Helpers.Serve(files, out root))
            {
                InProcess(prog, data);
                Set("DownloadDir", root);
                var lic = new Splash.License();
                lic.Check();
                Assert.True(lic.Demo);
                Set("Lic", lic);
                Call("InitLicensedRequirements");
                Helpers.OnDialog("Download", f => Helpers.Click(f, "Download"));
                // The result of CheckLicensedRequirements goes straight into
                // DownloadLicensedRequirements, which returns true once the Download prompt is
                // accepted.
                Assert.True((bool)Call("DownloadLicensedRequirements", Call("CheckLicensedRequirements")));
                // Each downloaded .zlib is inflated into a .mdb of the same base name in the data
                // folder, and the .zlib is removed.
                Call("ExtractDatabases");
                Assert.Equal("stidemo rows", File.ReadAllText(Path.Combine(data, "stidemo.mdb")));
                Assert.Empty(Directory.GetFiles(data, "*.zlib"));

                // Offered again while its .mdb is there: the replace prompt.
                File.WriteAllBytes(Path.Combine(data, "maindemo.zlib"), Zlib("new main rows"));
                string asked = null;
                // Keeps the prompt's text before choosing Yes, so the assertion can check which
                // file it asked about.
                Helpers.OnDialog("Yes", f => { asked = Helpers.Text(f); Helpers.Click(f, "Yes"); });
                Call("ExtractDatabases");
                Assert.Contains("Replace 'maindemo.mdb'?", asked);
                Assert.Equal("new main rows", File.ReadAllText(Path.Combine(data, "maindemo.mdb")));

                // With ShowSplash off, LaunchSplash is expected to start bcprog4.exe with no
                // arguments, which its script logs as "[]".
                Set("ShowSplash", false);
                Call("LaunchSplash");
                Assert.Equal("[]", Helpers.WaitForText(Path.Combine(prog, "bcprog4.exe.log")));
            }
        }

        [Fact]
        public void AMissingRequirementIsDownloadedThenInstalledByTheElevatedLauncher()
        {
            // Only eraser.ico is served, so it is the one missing requirement this test downloads.
            string root, prog = ProgramFolder("dalrario.exe"), data = Helpers.TempDir();
            using (Helpers.Serve(new Dictionary<string, byte[]> { { "eraser.ico", Encoding.ASCII.GetBytes("icon") } }, out root))
            {
                InProcess(prog, data);
                Set("DownloadDir", root);
                Call("InitRequirements");
                // Requirements are matched by their ToString, which here is the file name.
                var missing = ((IEnumerable)Call("CheckRequirements")).Cast<object>().Where(r => r.ToString() == "eraser.ico").ToList();
                // The requirement type is not referenced here, so a List of its runtime type is
                // built to match InstallRequirements' parameter through Invoke.
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(missing[0].GetType()));
                list.Add(missing[0]);
                string asked = null;
                Helpers.OnDialog("Download", f => { asked = Helpers.Text(f); Helpers.Click(f, "Download"); });
                Call("InstallRequirements", list);
                Assert.Contains("Some files still need to be installed", asked);
                Assert.Equal("icon", File.ReadAllText(Path.Combine(data, "eraser.ico")));
                // After the download into the data folder, installing is left to dalrario.exe
                // started with -il.
                Assert.Equal("[-il]", Helpers.WaitForText(Path.Combine(prog, "dalrario.exe.log")));
            }
        }

        [Fact]
        public void ACopyFromTheCDIsByteEqualAndCountsEachByteOnce()
        {
            string cd = Helpers.TempDir(), data = Helpers.TempDir();
            InProcess(ProgramFolder(), data);
            Directory.CreateDirectory(Path.Combine(cd, "Data"));
            var toCopy = new List<FENRATRA.Net.Download>();
            // A fixed seed keeps the CD file contents the same on every run.
            var random = new Random(7);
            foreach (var file in new[] { Tuple.Create("maindb.zlib", 70000), Tuple.Create("stidb.zlib", 50000), Tuple.Create("stiudb.zlib", 3000) })
            {
                byte[] bytes = new byte[file.Item2];
                random.NextBytes(bytes);
                File.WriteAllBytes(Path.Combine(cd, "Data", file.Item1), bytes);
                // Each database is copied from <cd>/Data/<name>, and the assertions compare it
                // byte for byte with its destination.
                toCopy.Add(new Splash.Database(file.Item1, file.Item1));
            }
            // Both counters are static and may hold values from an earlier copy, so they are reset
            // first.
            Set("copyTotal", 0UL);
            Set("copyDone", 0UL);
            // CopierInfo is a nested generic; it is closed over Download and built with the list
            // to copy and the CD root.
            Type copierInfo = program.GetNestedType("CopierInfo`1", BindingFlags.NonPublic).MakeGenericType(typeof(FENRATRA.Net.Download));
            Call("CopyLicensedRequirements", Activator.CreateInstance(copierInfo, toCopy, cd));
            foreach (var download in toCopy)
                Assert.Equal(File.ReadAllBytes(Path.Combine(cd, "Data", download.Destination.Name)), File.ReadAllBytes(download.Destination.FullName));
            Func<string, object> field = name => program.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // 70000 + 50000 + 3000 bytes gives 123000, and copyDone equal to copyTotal means no
            // byte was counted twice.
            Assert.Equal(123000UL, field("copyTotal"));
            Assert.Equal(field("copyTotal"), field("copyDone"));
        }

        /// <summary>
        /// Waits at most 30 seconds and fails the test if the launcher has not exited by then.
        /// </summary>
        static int Run(string prog, params string[] args)
        {
            using (Process p = Start(prog, args))
            {
                Assert.True(p.WaitForExit(30000));
                return p.ExitCode;
            }
        }

        /// <summary>Starts the launcher with its program folder set in a registry of its own.</summary>
        static Process Start(string prog, params string[] args)
        {
            // Mono's registry emulation reads keys from folders under MONO_REGISTRY_PATH, so
            // values.xml here sets the Path value to the program folder.
            string reg = Helpers.TempDir();
            Directory.CreateDirectory(Path.Combine(reg, "LocalMachine", "software", "qualalin 4"));
            File.WriteAllText(Path.Combine(reg, "LocalMachine", "software", "qualalin 4", "values.xml"),
                "<values><value name=\"Path\" type=\"string\">" + prog + "</value></values>");
            // Arguments are joined with spaces and not quoted, so none may contain a space; the
            // working folder is the program folder.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args)) { UseShellExecute = false, WorkingDirectory = prog };
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = reg;
            // MONO_IOMAP=all makes Mono's file calls ignore case and treat backslashes as
            // separators in the child.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        [Fact]
        public void CleanTempDeletesTheTemporaryDatabasesAndMoveTakesThemOutOfTheProgramFolder()
        {
            // The temp folder inside the shared DataPath is where -ct deletes from and where -mv
            // moves to.
            string prog = ProgramFolder(), temp = Path.Combine(DataPath, "temp");
            Directory.CreateDirectory(temp);
            File.WriteAllText(Path.Combine(temp, "left.mdb"), "left");
            Assert.Equal(0, Run(prog, "-ct"));
            Assert.False(File.Exists(Path.Combine(temp, "left.mdb")));

            // A database left in the program folder is expected to move to DataPath/temp with -mv,
            // keeping its contents.
            File.WriteAllText(Path.Combine(prog, "userdb.mdb"), "user");
            Assert.Equal(0, Run(prog, "-mv"));
            Assert.False(File.Exists(Path.Combine(prog, "userdb.mdb")));
            Assert.Equal("user", File.ReadAllText(Path.Combine(temp, "userdb.mdb")));
            // Removed so later child runs that share DataPath do not find it.
            File.Delete(Path.Combine(temp, "userdb.mdb"));
        }

        /// <summary>Every requirement in place (the system ones and DAO are relative here).</summary>
        static string FullProgramFolder()
        {
            // updater.exe and bcprog4.exe are logging scripts, so a test can see which one the
            // launcher started.
            string prog = ProgramFolder("updater.exe", "bcprog4.exe");
            // Named with its backslash, so not through System.IO, which MONO_IOMAP rewrites.
            Mono.Unix.Native.Syscall.mkdir(Path.Combine(prog, "Microsoft Shared\\DAO"), Mono.Unix.Native.FilePermissions.ACCESSPERMS);
            // UnixFileInfo creates the file inside the folder whose name has a backslash,
            // bypassing the IOMAP rewriting as mkdir does.
            new Mono.Unix.UnixFileInfo(Path.Combine(prog, "Microsoft Shared\\DAO/dao350.dll")).Create().Close();
            // The contents do not matter; each file is only there so the requirement check finds
            // it in place.
            foreach (string f in new[] { "eraser.ico", "handmove.cur", "handpoint.cur", "dalrario.ico", "ManagedZLib.dll", "msvcr71.dll", "keylib32.dll", "machnm32.sys",
                "machnm64.sys", "FENRATRA.Framework.dll", "FENRATRA.Updates.dll", "FENRATRA.Options.dll", "msinet.ocx", "mscomctl.ocx", "comdlg32.ocx", "mswinsck.ocx",
                "msflxgrd.ocx", "tabctl32.ocx", "mscomct2.ocx", "zlibocx2.dll", "msvbvm60.dll" })
                File.WriteAllText(Path.Combine(prog, f), "in place");
            return prog;
        }

        [Fact]
        public void APendingManifestStartsTheUpdaterAndEnds()
        {
            string prog = FullProgramFolder(), manifest = Path.Combine(DataPath, "updates.manifest");
            // The launcher is run with no arguments and finds this manifest in its data folder.
            File.WriteAllText(manifest, "<updates><update major='1' minor='0' build='0' revision='9' date='1700000000'><type>Normal</type><description>d</description><changes/></update></updates>");
            Assert.Equal(0, Run(prog));
            // The updater's script logs the data folder, then the program folder.
            Assert.Equal("[" + DataPath + " " + prog + "]", Helpers.WaitForText(Path.Combine(prog, "updater.exe.log")));
            // Removed so later child launches in the shared DataPath do not find an update
            // pending.
            File.Delete(manifest);
        }

        [Fact]
        public void ACorruptDatabaseIsDiscardedAndReported()
        {
            string prog = FullProgramFolder(), zlib = Path.Combine(DataPath, "maindemo.zlib");
            // A download cut off part-way.
            byte[] whole = Zlib(string.Join(" ", Enumerable.Range(0, 20000).Select(i => i * 7919 % 10007)));
            // Keeps the first 60% of the stream, for example 600 of 1000 bytes, so inflating it
            // stops before the end.
            File.WriteAllBytes(zlib, whole.Take(whole.Length * 6 / 10).ToArray());
            // Any maindemo.mdb from an earlier run is removed, so its absence afterward shows
            // nothing was extracted.
            File.Delete(Path.Combine(DataPath, "maindemo.mdb"));
            using (Process p = Start(prog))
            {
                // Polls up to 100 times at 100 ms, about ten seconds, for the launcher to discard
                // the .zlib, then allows another half second.
                for (int i = 0; i < 100 && File.Exists(zlib); i++) System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(500);
                // A launcher still running is waiting on a prompt; it is killed before the
                // assertions so the test cannot hang.
                bool waiting = !p.HasExited;
                if (waiting) p.Kill();
                Assert.False(File.Exists(zlib));
                Assert.False(File.Exists(Path.Combine(DataPath, "maindemo.mdb")));
                Assert.True(waiting, "the launcher waits on the corrupt database prompt");
            }
        }

        [Fact]
        public void InstallMovesDownloadedRequirementsIntoTheProgramFolder()
        {
            string prog = ProgramFolder();
            // A downloaded requirement sits in the data folder until -il puts it in the program
            // folder.
            File.WriteAllText(Path.Combine(DataPath, "handmove.cur"), "cursor");
            Assert.Equal(0, Run(prog, "-il"));
            Assert.Equal("cursor", File.ReadAllText(Path.Combine(prog, "handmove.cur")));
        }
    }
}
