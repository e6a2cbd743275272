using System;
using System.IO;
using FENRATRA.Utils;

namespace FENRATRA.Utils
{
    /// <summary>
    /// FileBackup manages file backups.
    /// </summary>
    public class FileBackup
    {
        /// <summary>
        /// Source and backup directories are static and shared by every instance. Set them before
        /// using relative names or BackupFile.
        /// </summary>
        private FileInfo file;
        private FileInfo backup;
        private DirectoryInfo sourcedir;
        private Exception lastError;
        private static string extension = ".bak";
        private static DirectoryInfo sourced, backupd;

        /// <summary>
        /// Create a new file backup manager.
        /// </summary>
        /// <param name="filename">The name of the file to backup</param>
        public FileBackup(string filename)
        {
            if (filename == null)
                throw new ArgumentNullException("filename");

            // Rooted paths are used as given. Relative names are resolved against SourceDirectory,
            // which throws if it is unset and creates the directory if it is missing.
            if(Path.IsPathRooted(filename))
            {
                try
                {
                    sourcedir = new DirectoryInfo(Path.GetDirectoryName(filename));
                    file = new FileInfo(filename);
                }
                catch (ArgumentException e)
                {
                    throw new ArgumentException("The path is not a valid path", "filename", e);
                }
            }
            else
            {
                try
                {
                    file = new FileInfo(Path.Combine(SourceDirectory.FullName, filename));
                }
                catch (ArgumentException e)
                {
                    throw new ArgumentException("The path is not a valid path", "path", e);
                }
            }
        }

        /// <summary>
        /// Returns the last error encountered.
        /// </summary>
        public Exception LastError
        {
            get { return lastError; }
        }

        /// <summary>
        /// Get's the source file info.
        /// </summary>
        public FileInfo SourceFile
        {
            get { return file; }
        }

        /// <summary>
        /// Get's the backup file info.
        /// </summary>
        public FileInfo BackupFile
        {
            get
            {
                // The backup is the source name plus the extension, inside BackupDirectory:
                // "data.xml" becomes "data.xml.bak". The result is cached on first use, so later
                // changes to the directory or extension do not affect this instance.
                if (backup == null)
                    backup = new FileInfo(Path.Combine(BackupDirectory.FullName, file.Name + BackupExtension));
                return backup;
            }
        }

        /// <summary>
        /// Indicates if the file has been backed up.
        /// </summary>
        public bool BackedUp
        {
            get { return BackupFile.Exists; }
        }

        /// <summary>
        /// Refreshes the source file and backup file in case it has been modified.
        /// </summary>
        public void Refresh()
        {
            if (file != null) file.Refresh();
            if (backup != null) backup.Refresh();
        }

        /// <summary>
        /// Backup the file.
        /// </summary>
        /// <param name="move">Move the file instead of copy.</param>
        /// <param name="overwrite">Overwrite files that are already backed up.</param>
        /// <returns>True if file successfully backed up.</returns>
        public bool Backup(bool move, bool overwrite)
        {
            // Refreshes first so that Exists and Length are not stale cached values.
            Refresh();
            if (!file.Exists)
            {
                lastError = new FileNotFoundException("The original file must exist before it can be backed up.", file.FullName);
                return false;
            }

            // The length is read before copying or moving, to allow the empty-source check
            // afterwards.
            long sourceLen = file.Length;
            try
            {
                if (!move)
                    file.CopyTo(BackupFile.FullName, overwrite);
                else
                {
                    // File.Move fails if the target exists. Without overwrite, an existing backup
                    // causes an IOException and the method returns false.
                    if (overwrite && BackupFile.Exists) BackupFile.Delete();
                    File.Move(file.FullName, BackupFile.FullName);
                }
            }
            catch (IOException e)
            {
                // Only IOException is recorded here. Other exceptions, such as
                // UnauthorizedAccessException, reach the caller.
                lastError = e;
                return false;
            }

            Refresh();

            // A successful backup must exist and be non-empty, unless the source itself was empty.
            if (BackupFile.Exists)
                return BackupFile.Length > 0L || sourceLen == 0L;
            return false;
        }

        /// <summary>
        /// Restore the file.
        /// </summary>
        /// <param name="move">Move the file instead of copy.</param>
        /// <param name="overwrite">Overwrite files that already exist.</param>
        public void Restore(bool move, bool overwrite)
        {
            Refresh();
            // Unlike Backup, failures here throw instead of returning false. This check also sets
            // the backup field used below.
            if (!BackedUp) throw new FileNotFoundException("The file must be backed up before it can be stored.", BackupFile.FullName);

            if (!move)
                backup.CopyTo(file.FullName, overwrite);
            else
            {
                if (overwrite && file.Exists) file.Delete();
                File.Move(BackupFile.FullName, file.FullName);
            }
        }

        /// <summary>
        /// Delete the backup file.
        /// </summary>
        public void Delete()
        {
            if (BackedUp) BackupFile.Delete();
        }

        /// <summary>
        /// Return the source directory.
        /// </summary>
        public static DirectoryInfo SourceDirectory
        {
            get
            {
                // The getter creates the directory if it does not exist.
                if (sourced == null)
                    throw new InvalidOperationException("FileBackup.SourceDirectory has not yet been set.");
                if (!sourced.Exists)
                    sourced.Create();
                return sourced;
            }
            set
            {
                sourced = value;
            }
        }

        /// <summary>
        /// Return the backup directory.
        /// </summary>
        public static DirectoryInfo BackupDirectory
        {
            get
            {
                if (backupd == null)
                    throw new InvalidOperationException("FileBackup.BackupDirectory has not yet been set.");
                if (!backupd.Exists)
                    backupd.Create();
                return backupd;
            }
            set
            {
                backupd = value;
            }
        }

        /// <summary>
        /// Return the backup extention being used.
        /// </summary>
        public static string BackupExtension
        {
            get { return extension; }
            set { extension = value; }
        }

        /// <summary>
        /// Backs up the file using pregenerated FileBackup instance.
        /// </summary>
        /// <param name="filename">File name to backup.</param>
        /// <param name="move">Move the file instead of copy.</param>
        /// <param name="overwrite">Overwrite preexisting backup file.</param>
        public static void Backup(string filename, bool move, bool overwrite)
        {
            // The success flag and LastError of the temporary instance are not returned to the
            // caller.
            new FileBackup(filename).Backup(move, overwrite);
        }

        /// <summary>
        /// Restore the file using pregenerated FileBackup instance.
        /// </summary>
        /// <param name="filename">File name to restore.</param>
        /// <param name="move">Move the file instead of copy.</param>
        /// <param name="overwrite">Overwrite preexisting file name.</param>
        public static void Restore(string filename, bool move, bool overwrite)
        {
            new FileBackup(filename).Restore(move, overwrite);
        }

        /// <summary>
        /// Clears a backup directory of all backup files.
        /// </summary>
        /// <returns>Number of files removed.</returns>
        public static int Clear()
        {
            // count starts at -1 because of the pre-increment, so it ends equal to files.Length. A
            // failed Delete throws and leaves the remaining files in place.
            int count = -1;
            // The pattern is "*" plus the extension, for example "*.bak".
            FileInfo[] files = BackupDirectory.GetFiles("*" + BackupExtension);
            while(++count < files.Length)
            {
                files[count].Delete();
            }
            return count;
        }
    }
}
