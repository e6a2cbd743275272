// Stand-in for the host's Access (Jet) database: Jet cannot run under Mono, so this IDBAdapter keeps
// the database in an SQLite file (Mono.Data.Sqlite) and translates the Access SQL that the code
// sends (TOP n, #date# literals, @@IDENTITY, COUNTER keys), the way AccessAdapter.TranslateCommand
// translates LIMIT for Jet.
using System;
using System.Data.Common;
using System.Globalization;
using System.Text.RegularExpressions;
using FENRATRA.Data;
using Mono.Data.Sqlite;

namespace Stubs.Data
{
    public class SqliteAdapter : IDBAdapter
    {
        private SqliteConnectionStringBuilder builder;
        private SqliteConnection connection;

        public SqliteAdapter(string path)
            : this(new SqliteConnectionStringBuilder())
        {
            Host = path;
        }

        public SqliteAdapter(SqliteConnectionStringBuilder builder)
        {
            this.builder = builder;
        }

        /// <summary>The database file.</summary>
        public string Host { get { return builder.DataSource; } set { builder.DataSource = value; } }
        public string User { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string Database { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public string Pass { get { return builder.Password; } set { builder.Password = value; } }
        public uint Port { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public DbConnection Connection { get { return connection; } }

        public DbState State
        {
            get { return connection == null ? DbState.Closed : (DbState)connection.State; }
        }

        public Type BuilderType { get { return typeof(SqliteConnectionStringBuilder); } }
        public string AndSeperator { get { return " AND "; } }
        public string OrSeperator { get { return " OR "; } }
        public bool QuoteInteger { get { return false; } }
        public bool NamedParameters { get { return false; } }
        /// <summary>
        /// Reported false: SQLChange's path for file-based databases asks WMI for the free disk
        /// space first, which throws under Mono, so the SQL changes run on the plain path here.
        /// </summary>
        public bool FileBased { get { return false; } }
        public string ConnectionString { get { return builder.ConnectionString; } }

        public void FromConnectionString(string connectionString)
        {
            builder.ConnectionString = connectionString;
        }

        public void Open()
        {
            if (connection == null)
                connection = new SqliteConnection(builder.ConnectionString);
            connection.Open();
        }

        public void Reconnect()
        {
            Close();
            Open();
        }

        public void Close()
        {
            if (State != DbState.Closed)
                connection.Close();
        }

        public DbDataReader Query(string sql)
        {
            return GetCommand(sql).ExecuteReader();
        }

        public DbDataReader Query(string sql, DbTransaction trans)
        {
            DbCommand cmd = GetCommand(sql);
            cmd.Transaction = trans is TaggedTransaction ? ((TaggedTransaction)trans).Base : trans;
            return cmd.ExecuteReader();
        }

        public DBResult Execute(string sql)
        {
            return Execute(sql, null);
        }

        public DBResult Execute(string sql, DbTransaction trans)
        {
            DbCommand cmd = GetCommand(sql);
            cmd.Transaction = trans is TaggedTransaction ? ((TaggedTransaction)trans).Base : trans;
            int affected = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return new DBResult(affected, Convert.ToUInt32(ExecuteScalar("SELECT last_insert_rowid()")));
        }

        public object ExecuteScalar(string sql)
        {
            return GetCommand(sql).ExecuteScalar();
        }

        public DbCommand GetCommand() { return GetCommand(true); }

        public DbCommand GetCommand(bool includedb)
        {
            return includedb ? new SqliteCommand(connection) : new SqliteCommand();
        }

        public DbCommand GetCommand(IDBAdapter db) { return new SqliteCommand((SqliteConnection)db.Connection); }

        public DbCommand GetCommand(string sql) { return new SqliteCommand(TranslateCommand(sql), connection); }

        public DbCommand GetCommand(string sql, IDBAdapter db) { return new SqliteCommand(TranslateCommand(sql), (SqliteConnection)db.Connection); }

        public DbTransaction GetTransaction() { return new TaggedTransaction(connection); }

        public void Free(DbDataReader reader) { reader.Close(); }

        public void Free(DbTransaction trans)
        {
            TaggedTransaction ttrans = trans as TaggedTransaction;
            if (ttrans != null && ttrans.State == TransactionState.Pending)
                ttrans.Commit();
            trans.Dispose();
        }

        /// <summary>
        /// Access SQL to SQLite: "SELECT TOP n" gets a LIMIT n at the end of its own query (or
        /// bracketed sub-query), a #date# literal (month first, as Jet reads it) becomes an ISO
        /// text that sorts as dates do, @@IDENTITY the last inserted row id, a COUNTER key an
        /// autoincrement one.
        /// </summary>
        public string TranslateCommand(string sql)
        {
            sql = Regex.Replace(sql, @"#([^#']+)#", m => "'" + DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'");
            sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bCOUNTER\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            Match top;
            while ((top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\s+", RegexOptions.IgnoreCase)).Success)
            {
                int end = top.Index + top.Length, depth = 0;
                while (end < sql.Length && depth >= 0)
                {
                    if (sql[end] == '(') depth++;
                    else if (sql[end] == ')') depth--;
                    if (depth >= 0) end++;
                }
                sql = sql.Substring(0, end) + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
                sql = sql.Remove(top.Index, top.Length).Insert(top.Index, "SELECT ");
            }
            return sql;
        }

        public DbCommand TranslateCommand(DbCommand cmd)
        {
            cmd.CommandText = TranslateCommand(cmd.CommandText);
            return cmd;
        }

        public string Escape(object data)
        {
            return data.ToString().Replace("'", "''");
        }

        public IDBAdapter Clone()
        {
            return new SqliteAdapter(new SqliteConnectionStringBuilder(builder.ConnectionString));
        }

        public void Dispose()
        {
            if (connection != null)
                connection.Dispose();
            connection = null;
        }
    }
}
