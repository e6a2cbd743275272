using System;
using System.Data.Common;
using System.Runtime.InteropServices;

namespace FENRATRA.Data
{
    /// <summary>
    /// COM-visible database adapter contract. It extends IDisposable, so whoever creates an adapter
    /// must dispose it. Port is a uint, so a negative port cannot be assigned. FromConnectionString
    /// throws on an invalid string rather than returning a status. Query and Execute each come in a
    /// plain form and a form that takes a DbTransaction.
    /// </summary>
    [Guid("E2ADEFAC-F092-454f-8DB8-60353DB945BC")]
    [ComVisible(true)]
    public interface IDBAdapter : IDisposable
    {
        /// <summary>
        /// The IP/hostname for the database server
        /// </summary>
        string Host { get; set; }
        /// <summary>
        /// The user to access the database with
        /// </summary>
        string User { get; set; }
        /// <summary>
        /// The database to use on the server
        /// </summary>
        string Database { get; set; }
        /// <summary>
        /// The password for the user
        /// </summary>
        string Pass { get; set; }
        /// <summary>
        /// The port to use on the host
        /// </summary>
        uint Port { get; set; }
        /// <summary>
        /// Real raw connection to the internal SQL instance.
        /// </summary>
        DbConnection Connection { get; }
        /// <summary>
        /// The state of the current connection
        /// </summary>
        DbState State { get; }
        /// <summary>
        /// Attempts to convert a connection string into its discrete data members,
        /// Options like User, Host, Database, Pass, Port are parsed from the string
        /// If the connection string is invalid, an exception is thrown.
        /// </summary>
        /// <param name="connectionString">Connection string to parse and set properties with</param>
        void FromConnectionString(string connectionString);

        /// <summary>
        /// Open the connection
        /// </summary>
        void Open();

        void Reconnect();

        /// <summary>
        /// Close the connection
        /// </summary>
        void Close();

        /// <summary>
        /// Execute the query and return the result in a data reader
        /// </summary>
        /// <param name="sql">The query to execute, Only SELECT, LIST, and other columnar queries are allowed</param>
        /// <returns>A pointer to the resulting data</returns>
        DbDataReader Query(string sql);

        /// <summary>
        /// Execute a query in a transaction
        /// Same as Query(string sql)
        /// </summary>
        /// <param name="sql">The query to execute</param>
        /// <param name="trans">The transaction to execute it with</param>
        /// <returns>A pointer to the resulting data</returns>
        DbDataReader Query(string sql, DbTransaction trans);

        /// <summary>
        /// Execute a non returning insert/update/create query 
        /// </summary>
        /// <param name="sql">The query to execute (probably an update/insert/create)</param>
        /// <returns>Returns the ID of a new record, rows affected by the query, or -1 on error</returns>
        DBResult Execute(string sql);

        /// <summary>
        /// Execute a non returning insert/update/create query in a transaction
        /// </summary>
        /// <param name="sql">The query to execute (probably an update/insert/create)</param>
        /// <param name="trans">Transaction in which to execute</param>
        /// <returns>Returns the ID of a new record, rows affected by the query, or -1 on error</returns>
        DBResult Execute(string sql, DbTransaction trans);

        /// <summary>
        /// Single-value counterpart of Query. The result is typed object, so each caller converts
        /// it itself.
        /// </summary>
        object ExecuteScalar(string sql);

        /// <summary>
        /// Allocate a new command and associate it with the internal connection object
        /// </summary>
        /// <returns>New DbCommand object</returns>
        DbCommand GetCommand();

        /// <summary>
        /// Allocate a new command and optionally include the database name in it
        /// </summary>
        /// <param name="includedb">true to include database name in queries</param>
        /// <returns>New DbCommand object</returns>
        DbCommand GetCommand(bool includedb);

        /// <summary>
        /// Allocate a new command and include the database name in it
        /// </summary>
        /// <param name="db">Database where the command will access</param>
        /// <returns>New DbCommand object</returns>
        DbCommand GetCommand(IDBAdapter db);

        /// <summary>
        /// Allocate a new command and initialize it with the specified sql
        /// </summary>
        /// <param name="sql">The sql query that the command will contain</param>
        /// <returns>New DbCommand object</returns>
        DbCommand GetCommand(string sql);

        /// <summary>
        /// Allocate a new command and initialize it with the specified sql
        /// </summary>
        /// <param name="sql">The sql query that the command will contain</param>
        /// <param name="db">Database where the command will access</param>
        /// <returns>New DbCommand object</returns>
        DbCommand GetCommand(string sql, IDBAdapter db);

        /// <summary>
        /// Allocate a new transaction and associate it with the internal connection object
        /// </summary>
        DbTransaction GetTransaction();

        /// <summary>
        /// Free a resulting data reader
        /// </summary>
        void Free(DbDataReader reader);

        /// <summary>
        /// Counterpart of Free(DbDataReader) for transactions obtained from GetTransaction.
        /// </summary>
        void Free(DbTransaction trans);

        /// <summary>
        /// Translates database independant ? wildcards into named paramters used by the driver
        /// </summary>
        string TranslateCommand(string sql);

        /// <summary>
        /// Translates database independant ? wildcards into named paramters used by the driver
        /// </summary>
        DbCommand TranslateCommand(DbCommand cmd);

        string Escape(object data);

        /// <summary>
        /// Return the specific command builder for this database.
        /// Different builders will expose different features for the db context.
        /// </summary>
        Type BuilderType { get; }

        /// <summary>
        /// Separator between AND queries
        /// </summary>
        string AndSeperator { get; }

        /// <summary>
        /// Seperator betwee OR queries
        /// </summary>
        string OrSeperator { get; }

        /// <summary>
        /// Weather or not integers are quotes in qureies, sqlite3 requires ""
        /// </summary>
        bool QuoteInteger { get; }

        bool NamedParameters { get; }

        /// <summary>
        /// Is this database statically linked as a local file.
        /// </summary>
        bool FileBased { get; }

        /// <summary>
        /// Return the connection string being used.
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Declared directly rather than through ICloneable&lt;T&gt;. The copy is itself an
        /// IDBAdapter and therefore IDisposable.
        /// </summary>
        IDBAdapter Clone();
    }

    /// <summary>
    /// Pending is 0, so a default TransactionState reads as Pending.
    /// </summary>
    public enum TransactionState
    {
        /// <summary>
        /// Transaction is in progress.
        /// </summary>
        Pending,
        /// <summary>
        /// Transaction has been commited to the database.
        /// </summary>
        Commited,
        /// <summary>
        /// Transaction was cancelled and will no longer commit.
        /// </summary>
        RolledBack
    }
}
