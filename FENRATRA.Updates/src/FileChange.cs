/*
 * Installs, replaces or deletes one file as an update step, with optional COM registration through
 * regsvr32 or regasm. Execute resolves the target path, unregisters and backs up an existing
 * target through FileBackup, then either moves a staged copy out of the backup directory onto the
 * target or, for Delete, leaves the file in the backup. Rollback unregisters, restores the backup
 * and registers again. The registration helpers share the backup object, from which they take the
 * target path, and the inRollback flag, which picks the exception property a failure is stored in.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security.Principal;
using System.IO;
using System.Security.Cryptography;
using System.Xml.XPath;
using FENRATRA.Utils;
using FENRATRA.UX;

namespace FENRATRA.Updates
{
    [ClassInterface(ClassInterfaceType.None), Guid("27E7FE1D-6B7E-497f-936D-0ED2CF5D7701"), ComDefaultInterface(typeof(IAction))]
    public class FileChange : Change, IAction
    {
        FileBackup backup;
        readonly FileChangeAction action;
        /// <summary>
        /// Set while Rollback runs so that registration failures are recorded in RollbackException
        /// instead of ExecuteException.
        /// </summary>
        bool inRollback;

        Version minos = new Version(0, 0, 0, 0);

        public FileChange(string fileName, FileChangeAction action,
            bool regasm, bool regsvr, bool gac) : base(fileName)
        {
            // A file can be registered by at most one of the two tools; asking for both fails at
            // construction.
            if (regsvr)
                if (regasm) throw new InvalidOperationException("You can not run both regasm and regsvr on the same file.");
            this.action = action;
            this.regasm = regasm;
            this.regsvr = regsvr;
            this.gac = gac;
        }

        public FileChange(string fileName, FileChangeAction action,
            bool regasm, bool regsvr, bool gac, FileSourceBase sourceBase,
            string source, Version minOSVersion) : this(fileName, action, regasm, regsvr, gac)
        {
            this.sourceBase = sourceBase;
            this.source = source;
            this.minos = minOSVersion;
        }

        internal FileChange(XPathNavigator nav) : base(nav)
        {
            // Enum.Parse throws if the action attribute is missing or names no FileChangeAction
            // member.
            action = (FileChangeAction)Enum.Parse(typeof(FileChangeAction), nav.GetAttribute("action", string.Empty));
            // The regasm, regsvr and gac attributes must hold a value Convert.ToBoolean accepts,
            // such as True or False; a missing attribute reads as an empty string, which it
            // rejects with a FormatException.
            regasm = Convert.ToBoolean(nav.GetAttribute("regasm", string.Empty));
            regsvr = Convert.ToBoolean(nav.GetAttribute("regsvr", string.Empty));
            this.gac = Convert.ToBoolean(nav.GetAttribute("gac", string.Empty));
            string os = nav.GetAttribute("minos", string.Empty);
            if (os.Length > 0)
                this.minos = new Version(os);
            string b = nav.GetAttribute("base", string.Empty);
            // Without a base attribute sourceBase keeps the enum's default value; the source
            // folder is read only when the base is something other than Current.
            if (!string.IsNullOrEmpty(b))
            {
                sourceBase = (FileSourceBase)Enum.Parse(typeof(FileSourceBase), b);
                if (sourceBase != FileSourceBase.Current)
                    source = nav.GetAttribute("source", string.Empty);
            }
        }

        bool execRegsvr, execRegasm, execGac;
        bool moved;

        FileSourceBase sourceBase;
        string source;

        public Exception ExecuteException { get; private set; }
        public Exception RollbackException { get; private set; }
        public FileSourceBase Base { get { return sourceBase; } }
        public string Source { get { return source; } }
        public FileChangeAction Action { get { return action; } }
        readonly bool regasm;
        public bool RegAsm { get { return regasm; } }
        readonly bool regsvr;
        public bool RegSvr { get { return regsvr; } }
        readonly bool gac;
        public bool GAC { get { return gac; } }

        public Version MinimumOSVersion { get { return minos; } }

        public bool Execute(object extra)
        {
            moved = false;
            // When the running OS is older than the required minimum the change is skipped and
            // reported as successful, e.g. a minimum of 10.0 on a 6.1 system returns true without
            // touching anything.
            if (minos > Environment.OSVersion.Version) return true;
            try
            {
                switch (sourceBase)
                {
                    case FileSourceBase.Current:
                        backup = new FileBackup(Content);
                        break;
                    default:
                        // The FileSourceBase value is cast straight to Environment.SpecialFolder,
                        // so its numeric value picks the folder; the path becomes that folder,
                        // then source, then Content.
                        backup = new FileBackup(
                            Path.Combine(Path.Combine(Environment.GetFolderPath((Environment.SpecialFolder)sourceBase), source),
                            Content));
                        break;
                }
                if (backup.SourceFile.Exists)
                {
                    // An existing target is unregistered before it is backed up, while it is still
                    // at its original path, since the helpers take that path from the backup's
                    // SourceFile.
                    if (RegAsm) RunRegAsm(true);
                    if (RegSvr) RunRegSvr(true);

                    if (!backup.Backup(true, true))
                    {
                        // A failed backup stops the change before any file is moved, with the
                        // backup's own error as the reason.
                        ExecuteException = backup.LastError;
                        return false;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                ExecuteException = ex;
                return false;
            }
            switch (action)
            {
                case FileChangeAction.Update:
                case FileChangeAction.Add:
                    try
                    {
                        // The new file is expected in the backup directory under Content plus
                        // ".upg"; File.Move throws an IOException when it is absent or the target
                        // cannot be written.
                        File.Move(Path.Combine(FileBackup.BackupDirectory.FullName, Content) + ".upg",
                            backup.SourceFile.FullName);
                        moved = true;
                        if (RegAsm)
                        {
                            // A failed registration returns false at once with the new file
                            // already in place; putting the old file back is left to Rollback.
                            if (RunRegAsm())
                                execRegasm = true;
                            else
                                return false;
                        }
                        if (RegSvr)
                        {
                            if (RunRegSvr())
                                execRegsvr = true;
                            else
                                return false;
                        }
                        if (GAC)
                        {
                            // Asking for the global assembly cache always ends in this exception,
                            // which the catch below turns into a false result after the file has
                            // been moved.
                            throw new NotSupportedException("Installing into the global assembly cache is not supported.");
                        }
                    }
                    catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is NotSupportedException)
                    {
                        ExecuteException = ex;
                        moved = false;
                    }
                    break;
                case FileChangeAction.Delete:
                    // The file was moved into the backup above; rolling back restores it.
                    moved = backup.BackedUp;
                    return true;
            }
            // For Add and Update the result is true only if the move succeeded and every requested
            // registration passed; an action outside the three cases returns false.
            return moved;
        }

        public bool Rollback()
        {
            inRollback = true;
            // The order is: unregister the new file, restore the backed-up original, then register
            // the restored file again.
            if (RegSvr) RunRegSvr(true);
            if (RegAsm) RunRegAsm(true);
            // When Execute skipped the change for the OS version or failed before creating a
            // backup, backup is null and only the registration steps run.
            if (backup != null && backup.BackedUp)
                backup.Restore(true, true);

            if (RegSvr)
                if (!RunRegSvr()) return false;
            if (RegAsm)
                if (!RunRegAsm()) return false;

            inRollback = false;
            return true;
        }

        bool RunRegSvr()
        {
            return RunRegSvr(false);
        }

        bool RunRegSvr(bool unregister)
        {
            do
            {
                try
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.UseShellExecute = true;
                        p.StartInfo.FileName = "regsvr32.exe";
                        // Runs silently against the quoted full target path; unregistering
                        // prefixes /u, giving /u /s followed by the quoted path.
                        p.StartInfo.Arguments = "/s \"" + backup.SourceFile.FullName + "\"";
                        if (unregister)
                            p.StartInfo.Arguments = "/u " + p.StartInfo.Arguments;
                        p.Start();
                        p.WaitForExit();
                        return p.ExitCode == 0;
                    }
                }
                catch (Win32Exception ex)
                {
                    // Process.Start throws Win32Exception when the program cannot be started, for
                    // example when elevation is refused; the error is kept and the user is asked
                    // whether to retry.
                    if (inRollback)
                        RollbackException = ex;
                    else
                        ExecuteException = ex;
                    var result = FENRATRA.UX.Prompt.Show("You must allow the updater permissions to update your program.", "Allow permissions",
                        PromptStandardButtons.OK | PromptStandardButtons.Cancel, PromptStandardIcon.Shield, IntPtr.Zero, 0, ex.Message);
                    // Only Cancel ends the loop with false; OK or any other result starts the
                    // process again.
                    switch (result.StandardButton)
                    {
                        case PromptStandardButton.Cancel:
                            return false;
                    }
                }
            } while (true);
        }

        bool RunRegAsm()
        {
            return RunRegAsm(false);
        }

        bool RunRegAsm(bool unregister)
        {
            do
            {
                try
                {
                    using (Process p = new Process())
                    {
                        p.StartInfo.UseShellExecute = true;
                    // regasm.exe is taken from the directory of the running .NET runtime.
                    p.StartInfo.FileName = Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), "regasm.exe");
                    if (unregister) p.StartInfo.Arguments += " /unregister ";
                    // The type library is named after the file with ".dll" replaced by ".tlb",
                    // e.g. Foo.dll gives /tlb:Foo.tlb followed by the quoted full path, preceded
                    // by /unregister when unregistering.
                    p.StartInfo.Arguments += "/tlb:" + backup.SourceFile.Name.Replace(".dll", ".tlb") + " \"" + backup.SourceFile.FullName + "\"";
                    p.Start();
                        p.WaitForExit();
                        return p.ExitCode == 0;
                    }
                }
                catch (Win32Exception ex)
                {
                    // Same retry handling as RunRegSvr: the error goes to the property for the
                    // current phase, and only Cancel stops retrying.
                    if (inRollback)
                        RollbackException = ex;
                    else
                        ExecuteException = ex;
                    var result = FENRATRA.UX.Prompt.Show("You must allow the updater permissions to update your program.", "Allow permissions",
                        PromptStandardButtons.OK | PromptStandardButtons.Cancel, PromptStandardIcon.Shield, IntPtr.Zero, 0, ex.Message);
                    switch (result.StandardButton)
                    {
                        case PromptStandardButton.Cancel:
                            return false;
                    }
                }
            } while (true);
        }
    }
}
