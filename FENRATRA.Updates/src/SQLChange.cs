/*
 * Runs one SQL text against a database adapter passed to Execute as extra, first copying the
 * database file when the adapter is file based and the disk has room. Rollback restores that copy;
 * when no copy exists for a query that ran without error it records an InvalidOperationException
 * and returns false.
 */
using System;
using System.Xml.XPath;
using FENRATRA.Data;
using System.Runtime.InteropServices;
using System.Management;

namespace FENRATRA.Updates
{
    [Serializable]
    [ClassInterface(ClassInterfaceType.None), Guid("65FF1FBE-CBB2-40ef-8253-7874F282AFBD"), ComDefaultInterface(typeof(IAction))]
    public class SQLChange : Change, IAction
    {
        FENRATRA.Utils.FileBackup fbackup;
        bool executed;

        string database = string.Empty;

        public SQLChange(string query, string databaseName) : base(query)
        {
            database = databaseName;
        }

        internal SQLChange(XPathNavigator nav) : base(nav)
        {
            database = nav.GetAttribute("database", string.Empty);
        }

        public string Database {
            get { return database; }
        }

        public Exception ExecuteException { get; private set; }
        public Exception RollbackException { get; private set; }

        public bool Execute(object extra)
        {
            IDBAdapter ada = extra as IDBAdapter;
            // Without an IDBAdapter the change fails without setting ExecuteException.
            if (ada == null)
                return false;
#pragma warning disable CSE0002
            if (ada.FileBased)
            {
                ulong size = 0;
                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher("SELECT FreeSpace FROM Win32_LogicalDisk WHERE (name='" + Environment.CurrentDirectory[0] + ":')");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    size = (ulong)queryObj["FreeSpace"];
                }
                try
                {
                    fbackup = new FENRATRA.Utils.FileBackup(ada.Host);
                }
                catch (ArgumentException ex)
                {
                    ExecuteException = ex;
                    return false;
                }
                fbackup.Delete();
                // The copy is made only when free space exceeds 2.1 times the file size, e.g. a
                // 100 MB database needs more than 210 MB free; otherwise the query runs with no
                // backup.
                if (fbackup.SourceFile.Length * 2.1 < size)
                    fbackup.Backup(false, true);
            }
            try
            {
                // The adapter is opened only if its state lacks the Open flag.
                if ((ada.State & DbState.Open) != DbState.Open)
                {
                    ada.Open();
                }

                ada.Execute(this.Content);
            }
            catch (System.Data.Common.DbException ex)
            {
                ExecuteException = ex;
                return false;
            }
            finally
            {
                // executed is set even when the query threw; Rollback combines it with
                // ExecuteException to tell a query that ran from one that failed.
                executed = true;
            }
#pragma warning restore CSE0002
            return true;
        }

        public bool Rollback()
        {
#pragma warning disable CSE0002
            if (fbackup != null && fbackup.BackedUp)
                fbackup.Restore(true, true);
            else if (executed && ExecuteException == null)
            {
                // The query ran and no copy of the database was made, so nothing undoes it.
                RollbackException = new InvalidOperationException("The change to database '" + database + "' can not be undone: no backup of it was made.");
                return false;
            }
#pragma warning restore CSE0002
            return true;
        }
    }
}
