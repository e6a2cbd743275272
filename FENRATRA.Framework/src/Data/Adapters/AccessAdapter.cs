/*
 * Wraps a Jet OLE DB connection to a file-based Access database behind the IDBAdapter interface.
 * Settings live in an OleDbConnectionStringBuilder, and the connection object is created lazily
 * from the builder's string the first time State or Open is used, then reused. Commands are built
 * over that connection, with their SQL first passed through TranslateCommand to turn LIMIT into
 * TOP. Transactions are handed out wrapped in TaggedTransaction, and the execute and query
 * overloads unwrap them to the underlying transaction before binding.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace FENRATRA.Data.Adapters
{
    [Guid("E6CA3BEC-E354-45ec-989F-C21F2B8B173A"), ComVisible(true), ComDefaultInterface(typeof(IDBAdapter))]
    public class AccessAdapter : IDBAdapter, IDisposable
    {
        /// <summary>
        /// Holds the data source and the password; ConnectionString is produced from it each time
        /// it is read.
        /// </summary>
        private OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();
        private OleDbConnection connection;
        /// <summary>
        /// Builder key under which the Jet provider reads the database password.
        /// </summary>
        private const string passKey = "jet OLEDB:Database Password";
        
        public AccessAdapter()
        {
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
        }

        public AccessAdapter(string path)
        {
            Host = path;
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
        }

        public AccessAdapter(string path, string pass)
        {
            Host = path;
            Pass = pass;
            builder.Provider = "Microsoft.Jet.OLEDB.4.0";
        }

        /// <summary>
        /// Takes the given builder object as is and sets no provider; Clone builds its copy through
        /// this overload.
        /// </summary>
        public AccessAdapter(OleDbConnectionStringBuilder builder)
        {
            this.builder = builder;
        }

        public string Host
        {
            get
            {
                return builder.DataSource;
            }
            set
            {
                builder.DataSource = value;
            }
        }

        public string User
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Database
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public string Pass
        {
            get
            {
                return (string)builder[passKey];
            }
            set
            {
                // Sets the entry when it exists and adds it otherwise, so the password appears
                // once in the connection string.
                if (builder.ContainsKey(passKey))
                    builder[passKey] = value;
                else
                    builder.Add(passKey, value);
            }
        }

        public uint Port
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public System.Data.Common.DbConnection Connection
        {
            get
            {
                return connection;
            }
        }

        public DbState State
        {
            get
            {
                // Reading State creates the connection when needed, so Close and Reconnect, which
                // go through State, have a connection to act on.
                if (connection == null)
                    connection = new OleDbConnection(builder.ConnectionString);
                // ConnectionState is converted to DbState by numeric value.
                return (DbState)connection.State;
            }
        }
        public Type BuilderType
        {
            get
            {
                return typeof(OleDbConnectionStringBuilder);
            }
        }

        public string AndSeperator
        {
            get
            {
                return " AND ";
            }
        }

        public string OrSeperator
        {
            get
            {
                return " OR ";
            }
        }

        public bool QuoteInteger
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// OLE DB commands bind parameters by position rather than by name.
        /// </summary>
        public bool NamedParameters
        {
            get
            {
                return false;
            }
        }

        public bool FileBased
        {
            get
            {
                return true;
            }
        }

        public string ConnectionString
        {
            get
            {
                return builder.ConnectionString;
            }
        }

        public void FromConnectionString(string connectionString)
        {
            // Replaces the builder's settings with those parsed from the string; a connection
            // already created keeps the string it was built with, since Open reuses it.
            builder.ConnectionString = connectionString;
        }

        public void Open()
        {
            if (connection == null)
            {
                connection = new OleDbConnection(builder.ConnectionString);
            }
            connection.Open();
        }

        public void Reconnect()
        {
            if (State != DbState.Closed)
            {
                connection.Close();
            }
            connection.Open();
        }

        public void Close()
        {
            if (State != DbState.Closed)
            {
                connection.Close();
            }
        }

        public DBResult Execute(string sql)
        {
            DbCommand cmd = GetCommand(sql);
            int affected = cmd.ExecuteNonQuery();
            cmd.Dispose();
            // For SQL starting with INSERT, after any leading whitespace and in any case, a second
            // query reads @@IDENTITY on the same connection to report the new row's key; "  insert
            // into t ..." reports its generated id, while an UPDATE reports 0.
            return new DBResult(affected, sql.TrimStart().StartsWith("INSERT", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(ExecuteScalar("SELECT @@IDENTITY")) : 0);
        }

        public DBResult Execute(string sql, System.Data.Common.DbTransaction trans)
        {
            DbCommand cmd = GetCommand(sql);
            // A TaggedTransaction is unwrapped to its Base so the command is bound to the
            // underlying provider transaction.
            cmd.Transaction = trans is TaggedTransaction ? ((TaggedTransaction)trans).Base : trans;
            int affected = cmd.ExecuteNonQuery();
            cmd.Dispose();
            // Unlike the overload without a transaction, this one reads no identity value after an
            // INSERT.
            return new DBResult(affected);
        }

        public DbDataReader Query(string sql)
        {
            return GetCommand(sql).ExecuteReader();
        }

        public DbDataReader Query(string sql, System.Data.Common.DbTransaction trans)
        {
            DbCommand cmd = GetCommand(sql);
            cmd.Transaction = trans is TaggedTransaction ? ((TaggedTransaction)trans).Base : trans;
            return cmd.ExecuteReader();
        }

        public object ExecuteScalar(string sql)
        {
            return GetCommand(sql).ExecuteScalar();
        }

        public System.Data.Common.DbCommand GetCommand()
        {
            return GetCommand(true);
        }

        public System.Data.Common.DbCommand GetCommand(bool includedb)
        {
            OleDbCommand cmd = new OleDbCommand();
            // With includedb false the command has no connection and needs one assigned before it
            // runs.
            if (includedb)
                cmd.Connection = connection;
            return cmd;
        }

        public System.Data.Common.DbCommand GetCommand(IDBAdapter db)
        {
            OleDbCommand cmd = new OleDbCommand();
            // The other adapter's connection must be an OleDbConnection, or this cast throws.
            cmd.Connection = (OleDbConnection)db.Connection;
            return cmd;
        }

        public System.Data.Common.DbCommand GetCommand(string sql)
        {
            return new OleDbCommand(TranslateCommand(sql), connection);
        }

        public System.Data.Common.DbCommand GetCommand(string sql, IDBAdapter db)
        {
            return new OleDbCommand(TranslateCommand(sql), (OleDbConnection)db.Connection);
        }

        public System.Data.Common.DbTransaction GetTransaction()
        {
            // Wraps this adapter's current connection; Free commits it if it is still pending.
            return new TaggedTransaction(connection);
        }

        public void Free(DbDataReader reader)
        {
            reader.Close();
        }

        /// <summary>
        /// A TaggedTransaction that is still pending is committed before disposal; any other
        /// transaction is only disposed.
        /// </summary>
        public void Free(System.Data.Common.DbTransaction trans)
        {
            if (trans is TaggedTransaction)
            {
                TaggedTransaction ttrans = (TaggedTransaction)trans;
                if (ttrans.State == TransactionState.Pending)
                    ttrans.Commit();
            }
            trans.Dispose();
        }

        /// <summary>
        /// Moves the first "LIMIT n" (in any case) into a Jet TOP clause on the first, outer
        /// SELECT: "SELECT * FROM t LIMIT 5" becomes "SELECT TOP 5 * FROM t ", with the trailing
        /// space left where LIMIT was. A query with a UNION is wrapped, so the union as a whole
        /// is limited: "SELECT TOP 5 * FROM (... UNION ... )".
        /// </summary>
        public string TranslateCommand(string sql)
        {
            // A quick case-insensitive check skips the regex for queries without the word.
            if (sql.ToUpper().Contains("LIMIT"))
            {
                Match match = Regex.Match(sql, @"LIMIT (\d+)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (match.Success)
                {
                    // String.Replace removes every occurrence of the exact matched text, such as
                    // "LIMIT 5", not only the first.
                    sql = sql.Replace(match.Groups[0].Value, string.Empty);
                    if (Regex.IsMatch(sql, @"\bUNION\b", RegexOptions.IgnoreCase))
                        sql = "SELECT TOP " + match.Groups[1].Value + " * FROM (" + sql + ")";
                    else
                        sql = new Regex("SELECT", RegexOptions.IgnoreCase).Replace(sql, "SELECT TOP " + match.Groups[1].Value, 1);
                }
            }
            return sql;
        }

        public System.Data.Common.DbCommand TranslateCommand(System.Data.Common.DbCommand cmd)
        {
            // Builds a new command over this adapter's connection from the translated text;
            // parameters and transaction set on cmd are not carried over.
            return GetCommand(TranslateCommand(cmd.CommandText));
        }

        public string Escape(object data)
        {
            // Doubling single quotes lets the value sit inside a quoted SQL literal: it's becomes
            // it''s.
            return data.ToString().Replace("'", "''");
        }

        public IDBAdapter Clone()
        {
            // The clone shares this builder object, so changing Host or Pass on either adapter
            // changes both, but it creates its own connection.
            return new AccessAdapter(builder);
        }


        #region IDisposable Members

        private bool disposedValue = false;
        protected void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the connection holds resources; the builder needs no disposal.
                    if (connection != null)
                        connection.Dispose();
                }
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            // Do not change this code.  Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
