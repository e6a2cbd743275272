/*
 * Support types for database work. DBResult pairs an affected-row count with a last inserted
 * identifier. Two DbException subclasses carry fixed messages for a missing database and a refused
 * login. TaggedReader and TaggedTransaction forward the members they override to a wrapped
 * DbDataReader or DbTransaction and carry an arbitrary Tag for callers. The transaction wrapper
 * also records whether it was committed or rolled back, setting that state before it calls the
 * wrapped transaction.
 */
using System;
using System.Data;
using System.Data.Common;

namespace FENRATRA.Data
{
    /// <summary>
    /// Each constructor sets only the values it is given and the other stays 0, so new DBResult(3)
    /// reads AffectedRows 3 and LastInsertedID 0.
    /// </summary>
    public class DBResult
    {
        private int affected;
        private uint lastInserted;
        /// <summary>
        /// Overload choice follows the argument type: an int literal such as 5 picks this
        /// constructor, while 5u or a uint variable picks the LastInsertedID one.
        /// </summary>
        public DBResult(int affectedRows)
        {
            affected = affectedRows;
        }
        public DBResult(uint lastInserted)
        {
            this.lastInserted = lastInserted;
        }
        public DBResult(int affectedRows, uint lastInserted)
        {
            this.affected = affectedRows;
            this.lastInserted = lastInserted;
        }

        public uint LastInsertedID
        {
            get { return lastInserted; }
            set { lastInserted = value; }
        }
        public int AffectedRows
        {
            get { return affected; }
            set { affected = value; }
        }
    }

    /// <summary>
    /// The message is built by concatenation, so a database name of "shop" gives "The database shop
    /// was not found", and a null name leaves a double space where the name would go.
    /// </summary>
    public class DatabaseNotFoundException : DbException
    {
        public DatabaseNotFoundException(string db)
            : base("The database " + db + " was not found")
        {
        }
        public DatabaseNotFoundException(string db, Exception inner)
            : base("The database " + db + " was not found", inner)
        {
        }
    }

    public class LoginIncorrectException : DbException
    {
        public LoginIncorrectException(string pass)
            : base("Access denied for the given password")
        {
        }
        public LoginIncorrectException(string pass, Exception inner)
            : base("Access denied for the given password", inner)
        {
        }
        /// <summary>
        /// With user "app" the message reads "Access denied for user 'app'".
        /// </summary>
        public LoginIncorrectException(string user, string pass)
            : base("Access denied for user '" + user + "'")
        {
        }
        public LoginIncorrectException(string user, string pass, Exception inner)
            : base("Access denied for user '" + user + "'", inner)
        {
        }
    }

    /// <summary>
    /// The wrapper holds no row or position state of its own, because each overridden member calls
    /// the same-named member on the wrapped reader. Reading through Reader and through this object
    /// therefore moves the same cursor.
    /// </summary>
    public class TaggedReader : DbDataReader
    {
        public TaggedReader(DbDataReader reader)
        {
            _base = reader;
        }
        public TaggedReader(DbDataReader reader, object tag)
        {
            _base = reader;
            // The one-argument constructor leaves Tag null; none of the forwarding members read
            // the tag.
            this.tag = tag;
        }
        private DbDataReader _base;
        private object tag;
        public DbDataReader Reader { get { return _base; } }
        public override int Depth
        {
            get { return _base.Depth; }
        }

        public override int FieldCount
        {
            get { return _base.FieldCount; }
        }

        public override bool HasRows
        {
            get { return _base.HasRows; }
        }

        public override bool IsClosed
        {
            get { return _base.IsClosed; }
        }

        public override object this[string name]
        {
            get { return _base[name]; }
        }

        public override object this[int i]
        {
            get { return _base[i]; }
        }

        public override int RecordsAffected
        {
            get { return _base.RecordsAffected; }
        }

        public object Tag { get { return tag; } set { tag = value; } }

        /// <summary>
        /// Closing the wrapper closes the wrapped reader itself, so Reader is closed afterwards as
        /// well.
        /// </summary>
        public override void Close()
        {
            _base.Close();
        }

        public override bool GetBoolean(int i)
        {
            return _base.GetBoolean(i);
        }

        public override byte GetByte(int i)
        {
            return _base.GetByte(i);
        }

        public override long GetBytes(int i, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _base.GetBytes(i, dataOffset, buffer, bufferOffset, length);
        }

        public override char GetChar(int i)
        {
            return _base.GetChar(i);
        }

        public override long GetChars(int i, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _base.GetChars(i, dataOffset, buffer, bufferOffset, length);
        }

        public override string GetDataTypeName(int i)
        {
            return _base.GetDataTypeName(i);
        }

        public override DateTime GetDateTime(int i)
        {
            return _base.GetDateTime(i);
        }

        public override decimal GetDecimal(int i)
        {
            return _base.GetDecimal(i);
        }

        public override double GetDouble(int i)
        {
            return _base.GetDouble(i);
        }

        /// <summary>
        /// Enumeration is taken from the wrapped reader, so the records it yields come from that
        /// reader and not from this wrapper.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            return _base.GetEnumerator();
        }

        public override Type GetFieldType(int i)
        {
            return _base.GetFieldType(i);
        }

        public override float GetFloat(int i)
        {
            return _base.GetFloat(i);
        }

        public override Guid GetGuid(int i)
        {
            return _base.GetGuid(i);
        }

        public override short GetInt16(int i)
        {
            return _base.GetInt16(i);
        }

        public override int GetInt32(int i)
        {
            return _base.GetInt32(i);
        }

        public override long GetInt64(int i)
        {
            return _base.GetInt64(i);
        }

        public override string GetName(int i)
        {
            return _base.GetName(i);
        }

        public override int GetOrdinal(string name)
        {
            return _base.GetOrdinal(name);
        }

        public override DataTable GetSchemaTable()
        {
            return _base.GetSchemaTable();
        }

        public override string GetString(int i)
        {
            return _base.GetString(i);
        }

        public override object GetValue(int i)
        {
            return _base.GetValue(i);
        }

        public override int GetValues(object[] values)
        {
            return _base.GetValues(values);
        }

        public override bool IsDBNull(int i)
        {
            return _base.IsDBNull(i);
        }

        /// <summary>
        /// The name is turned into an ordinal by the wrapped reader first, so a name that matches
        /// no column fails inside GetOrdinal before any null test runs.
        /// </summary>
        public bool IsDBNull(string name)
        {
            return _base.IsDBNull(_base.GetOrdinal(name));
        }

        public override bool NextResult()
        {
            return _base.NextResult();
        }

        public override bool Read()
        {
            return _base.Read();
        }
    }

    public class TaggedTransaction : DbTransaction
    {
        /// <summary>
        /// Holds the enum's default value until Commit or Rollback runs on this wrapper; calls made
        /// directly on Base leave it unchanged.
        /// </summary>
        private TransactionState state;
        public TaggedTransaction(DbTransaction _base)
        {
            this._base = _base;
        }
        /// <summary>
        /// Starts a new transaction on the given connection, which must already be open for
        /// BeginTransaction to succeed.
        /// </summary>
        public TaggedTransaction(DbConnection db)
        {
            _base = db.BeginTransaction();
        }

        private DbTransaction _base;
        private object tag;

        public override IsolationLevel IsolationLevel
        {
            get { return _base.IsolationLevel; }
        }

        public TransactionState State
        {
            get { return state; }
        }

        public DbTransaction Base
        {
            get { return _base; }
        }

        public object Tag { get { return tag; } set { tag = value; } }

        public override void Commit()
        {
            // State is recorded before the inner commit, so if Commit throws, State still reports
            // Commited.
            state = TransactionState.Commited;
            _base.Commit();
        }

        public override void Rollback()
        {
            // Uses the same order as Commit: a failing inner rollback still leaves State at
            // RolledBack.
            state = TransactionState.RolledBack;
            _base.Rollback();
        }

        protected override DbConnection DbConnection
        {
            get { return _base.Connection; }
        }

        /// <summary>
        /// Disposes the wrapped transaction too, which rolls it back when it is still pending.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the inner transaction; a call with disposing
            // false leaves it alone.
            if (disposing)
                _base.Dispose();
            base.Dispose(disposing);
        }
    }
}
