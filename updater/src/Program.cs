/*
 * Applies a batch of updates described by an XML manifest. Main takes a backup directory (which
 * holds updates.manifest) and a source directory from the arguments, stores both on FileBackup,
 * optionally waits for a named process to exit, and passes the manifest to UpdateRunner.Run. Run
 * parses the manifest, creates the database adapters, checks that each file-change target can be
 * opened for writing, and then starts a worker thread that executes the compacted changes while a
 * progress dialog polls the shared done and max counters. If a change fails, the worker rolls back
 * every change attempted so far, and the manifest is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.IO;
using FENRATRA.Data;
using System.Threading;
using FENRATRA.Utils;
using FENRATRA.UX;

namespace FENRATRA.Updates
{
    public class Program
    {
        private static void Main(string[] args)
        {
            AppDomain.CurrentDomain.SetupInformation.ShadowCopyFiles = "true";

            // At least two arguments are required: args[0] is the backup directory and args[1] is
            // the source directory. An optional args[2] names a process to wait for.
            if (args.Length < 2) return;

            // With "-d" as the first argument, the file named by args[1] is deleted if it exists,
            // and any IOException from the delete is ignored.
            if (args[0] == "-d")
            {
                try
                {
                    if (File.Exists(args[1]))
                        File.Delete(args[1]);
                }
                catch (IOException ex)
                {

                }
            }

            FileInfo manifest = new FileInfo(Path.Combine(args[0], "updates.manifest"));

            // Without a manifest there is nothing to apply, so the program exits quietly.
            if (!manifest.Exists) return;

            // These static directories are shared state: Run resolves FileChange paths with a
            // Current base against SourceDirectory.
            FileBackup.BackupDirectory = new DirectoryInfo(args[0]);

            FileBackup.SourceDirectory = new DirectoryInfo(args[1]);

            if (args.Length == 3)
            {
                // Polls every 100 ms until no process with this name is running, so files held by
                // that process are released before changes are applied.
                while (System.Diagnostics.Process.GetProcessesByName(args[2]).Length > 0)
                {
                    Thread.Sleep(100);
                }
            }

            UpdateRunner ur = new UpdateRunner();

            ur.Run(manifest);
        }
    }

    public class UpdateRunner
    {
        /// <summary>
        /// The dialog is created in Run and is also written from the worker thread when rollback
        /// begins.
        /// </summary>
        private ProgressDialog progress;

        /// <summary>
        /// The progress counters are written by the worker thread and read by the dialog's Tick
        /// handler. During rollback they are reset to count rolled-back actions instead.
        /// </summary>
        private uint done;

        private uint max;

        private AdapterCollection adapters;

        private UpdateCollection updates;

        private FileInfo manifest;

        /// <summary>
        /// These four parser objects are built by init and passed to XmlReader.Create in Run.
        /// </summary>
        internal XmlReaderSettings settings;

        internal XmlParserContext context;

        internal NameTable nt;

        internal XmlNamespaceManager nsm;

        internal bool initialized = false;

        /// <summary>
        /// Set by the worker when a change fails. Run reads it afterwards to choose between the
        /// success prompt and the rolled-back prompt, which shows exc.
        /// </summary>
        private bool rolled = false;

        private Exception exc;

        public void Run(FileInfo manifest)
        {
            this.manifest = manifest;

            string contents = File.ReadAllText(manifest.FullName);
            XmlReader reader = XmlReader.Create(new StringReader(contents), settings, context);

            XPathNavigator nav = new XPathDocument(reader).CreateNavigator();

            LoadAdapters(nav);

            updates = new UpdateCollection();

            // Each update element becomes an Update. Only its FileChange entries are checked here,
            // and other change kinds are skipped.
            XPathNodeIterator it = nav.Select("//updates/update");
            
            Update update;
            while (it.MoveNext())
            {
                update = new Update(it.Current);

                string source;

                for (int i = 0; i < update.Changes.Count; i++)
                {
                    FileChange fc = update.Changes[i] as FileChange;

                    if (fc == null) continue;

                    // A Current base resolves against the source directory. Any other
                    // FileSourceBase value is cast straight to Environment.SpecialFolder, so those
                    // enum values must match special-folder values.
                    if (fc.Base == FileSourceBase.Current)
                        source = Path.Combine(FileBackup.SourceDirectory.FullName, fc.Content);
                    else
                        source = Path.Combine(Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)fc.Base), fc.Source), fc.Content);

                    Exception exc = null;

                    try
                    {
                        // Opening for write and closing at once is a writability probe.
                        // File.OpenWrite creates the file if it is absent, so the probe can leave
                        // an empty file behind.
                        File.OpenWrite(source).Close();
                    }
                    catch (IOException ex)
                    {
                        exc = ex;
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        exc = ex;
                    }

                    if (exc != null)
                    {
                        string message = "Ensure that you selected an administrator account and entered the correct password.";

                        // The extra hint about restricted access is added only when the OS major
                        // version is 5 or lower.
                        if (Environment.OSVersion.Version.Major <= 5)
                            message += " You must uncheck 'Run this program with restricted access' for Corvid Register to be able to update properly.";

                        // GetCommandLineArgs includes the executable path at index 0, so args[1]
                        // and args[2] are the program's own first two arguments. When the array
                        // has length 4, the third argument is passed on as well.
                        string[] args = Environment.GetCommandLineArgs();

                        PromptResult pr = Prompt.Show("Updating error occured", "Updates", PromptStandardButtons.Retry | PromptStandardButtons.Cancel, PromptStandardIcon.Warning, IntPtr.Zero, PromptDefaultStandardButton.None, message, PromptStandardIcon.Information, exc.ToCompleteString());

                        if (pr.StandardButton == PromptStandardButton.Retry)
                        {
                            try
                            {
                                string updater = System.IO.Path.Combine(System.Environment.CurrentDirectory, "updater.exe");

                                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(updater, "\"" + args[1] + "\" \"" + args[2] + "\"" + (args.Length == 4 ? " \"" + args[3] + "\"" : string.Empty));

                                // An empty verb starts normally when the user is already an
                                // administrator. Otherwise "runas" requests elevation for the
                                // relaunched updater.
                                psi.Verb = new System.Security.Principal.WindowsPrincipal(System.Security.Principal.WindowsIdentity.GetCurrent()).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator) ? string.Empty : "runas";

                                System.Diagnostics.Process.Start(psi);
                            }
                            catch (System.ComponentModel.Win32Exception cwe)
                            {

                            }
                        }

                        // The process exits whether or not a relaunch was started, and no updates
                        // are applied in this run.
                        Environment.Exit(0);
                    }
                }

                updates.Add(update);
            }
            
            progress = new ProgressDialog("Please wait..", "Please wait while updates are installed..");

            // The worker thread starts before the dialog is configured and shown. It applies the
            // changes and updates done, max, rolled and exc.
            Thread thread = new Thread(new ThreadStart(updater));
            thread.Start();

            progress.Bytes = false;

            progress.Rate = "Changes";

            progress.Tick += delegate(object sender, ProgressDialog.TickEventArgs e)
            {
                // The marquee is turned off once a total is known or the worker has finished. Done
                // and Total are then copied from the shared counters on each tick.
                if ((this.max > 0 || !thread.IsAlive) && e.Marquee)
                    e.Marquee = false;
                e.Done = this.done;
                e.Total = max;

                if (this.max > 0 && e.Marquee)
                    e.Marquee = false;
            };

            progress.Show();

            if (!rolled)
                Prompt.Show("Updates installed successfully.", "Updates installed", PromptStandardButtons.OK, PromptStandardIcon.Information);
            else
            {
                Prompt.Show("Errors occured", "Errors occured", PromptStandardButtons.OK, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.None, "Updating your installation failed, the selected updates have been rolled back.", PromptStandardIcon.Information, exc.ToCompleteString());
            }

            // Refresh is required because FileInfo caches Exists. The worker may already have
            // deleted the manifest during rollback.
            manifest.Refresh();

            if (manifest.Exists)
                manifest.Delete();
        }

        internal void init()
        {
            // The initialized flag makes repeated calls do nothing, so the parser objects are
            // built only once.
            if (initialized) return;

            nt = new NameTable();
            nsm = new XmlNamespaceManager(nt);
            nsm.AddNamespace("fenratra", "http://www.corvidlabs.example");

            context = new XmlParserContext(null, nsm, null, XmlSpace.None);

            settings = new XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.CloseInput = true;
            // With schema validation and the schema added below, a manifest that does not match
            // the schema fails while it is being read.
            settings.ValidationType = ValidationType.Schema;

            settings.Schemas.Add(string.Empty, "http://www.corvidlabs.example/updates/Updates.xsd");

            initialized = true;
        }

        internal void LoadAdapters(XPathNavigator nav)
        {
            if (this.adapters == null)
                this.adapters = new AdapterCollection();

            XPathNodeIterator it = nav.Select("//updates/adapters/adapter");
            while (it.MoveNext())
            {
                // The btype attribute names a type constructed from the element's text. That
                // object is passed to the constructor of the type named by the type attribute,
                // which must implement IDBAdapter. The result is stored under the name attribute.
                Type bt = Type.GetType(it.Current.GetAttribute("btype", string.Empty));
                Type t = Type.GetType(it.Current.GetAttribute("type", string.Empty));
                object b = Activator.CreateInstance(bt, it.Current.Value);
                IDBAdapter a = (IDBAdapter)Activator.CreateInstance(t, b);

                this.adapters.Add(it.Current.GetAttribute("name", string.Empty), a);
            }
        }

        private void updater()
        {
            // CompactChanges merges the changes of all updates into one dictionary, and max is set
            // from its count.
            Dictionary<string, Change> changes = Updater.CompactChanges(this.updates);

            this.max = (uint)changes.Count;

            List<IAction> done = new List<IAction>();

            foreach (Change c in changes.Values)
            {
                IAction action = (IAction)c;
                // The action is recorded before it executes, so a failing action is also included
                // in the rollback.
                done.Add(action);

                object adapter = null;

                // Only SQLChange receives an adapter, looked up by its Database name. Every other
                // change executes with null.
                if (c is SQLChange)
                    adapter = this.adapters[((SQLChange)c).Database];

                bool result;

                try
                {
                    result = action.Execute(adapter);
                }
                catch (Exception ex)
                {
                    exc = ex;

                    result = false;
                }

                if (!result)
                {
                    // ExecuteException, when set, takes precedence over any exception caught from
                    // Execute.
                    if (action.ExecuteException != null)
                        this.exc = action.ExecuteException;

                    rolled = true;

                    this.done = 0;
                    // The counters switch to tracking the rollback. For example, if the third of
                    // five changes fails, the list holds three actions, so max becomes 3 and done
                    // counts from 0 to 2.
                    this.max = (uint)done.Count;

                    progress.Instruction = "Rolling back updates..";

                    bool success = true;

                    // Rollback runs over the attempted actions in the order they were executed. A
                    // rollback that throws or returns false is reported, and the loop continues
                    // with the next action.
                    for (this.done = 0; this.done < done.Count; this.done++)
                    {
                        try
                        {
                            success = done[(int)this.done].Rollback();
                        }
                        catch (Exception ex)
                        {
                            Prompt.Show("Fatal errors occured", "Rollback", PromptStandardButtons.Close, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.None, "Errors occured during an update rollback attempt. If Corvid Register will no longer start, contact support at (555) 010-0199 or support@corvidlabs.example with the error below.", PromptStandardIcon.Information, done[(int)this.done].GetType().Name + ": " + done[(int)this.done].Content + Environment.NewLine + ex.ToCompleteString());
                        }

                        if (!success)
                            Prompt.Show("Fatal errors occured", "Rollback", PromptStandardButtons.Close, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.None, "Errors occured during an update rollback attempt. If Corvid Register will no longer start, contact support at (555) 010-0199 or support@corvidlabs.example with the error below.", PromptStandardIcon.Information, done[(int)this.done].GetType().Name + ": " + done[(int)this.done].Content + Environment.NewLine + done[(int)this.done].RollbackException.ToCompleteString());
                    }

                    try
                    {
                        manifest.Refresh();

                        if (manifest.Exists)
                            manifest.Delete();
                    }
                    catch (IOException ex)
                    {
                        Prompt.Show("Fatal errors occured", "Deleting Manifest", PromptStandardButtons.Close, PromptStandardIcon.Error, IntPtr.Zero, PromptDefaultStandardButton.None, "Deleting the update manifest failed, please delete " + Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Corvid Labs\Corvid Register 4\updates.manifest") + " or contact support at (555) 010-0199 or support@corvidlabs.example.", PromptStandardIcon.Information, ex.ToCompleteString());
                    }

                    // After rollback no further changes are executed.
                    break;
                }

                // The counter advances only after a change succeeds, and the Tick handler shows it
                // as progress.
                this.done++;
            }
        }
    }
}
