/*
 * Maps database rows to objects and loads sets of them in the background. ItemCriterion turns one
 * filter condition into a SQL fragment that starts with an AND or OR connector. Item keeps one
 * row's values in an ItemInfo and records which columns were set, so Commit can write them as an
 * INSERT when ID is 0 or as an UPDATE otherwise. ItemSet builds a SELECT from its criteria,
 * grouping, sorting and row window, then loads it with two threads: QueryItems reads rows into a
 * shared queue under queueLock, and ProcessItems dequeues them, wraps each as an Item keyed by ID
 * and raises the progress events. Changing the criteria, grouping or row window marks the SQL
 * stale and, when AutoReload is set, starts a new load; ItemSet<IT> casts the stored items to a
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.Text;

using FENRATRA.Data;
using FENRATRA.Collections;

namespace FENRATRA.Items
{
    /// <summary>
    /// One filter condition: column Key compared with Value using Method. GetSQLField renders it,
    /// and a marker character at the end or start of Key picks the connector.
    /// </summary>
    public class ItemCriterion
    {
        private string key;
        private object value;
        /// <summary>
        /// When true, Value is written through ToString without escaping and, unless it is numeric,
        /// without quotes, so it can hold a column name or an expression instead of a literal.
        /// </summary>
        private bool field;
        /// <summary>
        /// Constructors that take no method keep this Equal default.
        /// </summary>
        private ItemCriterionMethod method = ItemCriterionMethod.Equal;

        public ItemCriterion(string key, object value)
        {
            this.key = key;
            this.value = value;
        }

        public ItemCriterion(string key, object value, ItemCriterionMethod method)
        {
            this.key = key;
            this.value = value;
            this.method = method;
        }

        /// <summary>
        /// Chains to the two-argument constructor, so Method stays Equal.
        /// </summary>
        public ItemCriterion(string key, object value, bool field)
            : this(key, value)
        {
            this.field = field;
        }

        /// <summary>
        /// Chains to the three-argument constructor, so the given method is kept and only Field is
        /// added.
        /// </summary>
        public ItemCriterion(string key, object value, ItemCriterionMethod method, bool field)
            : this(key, value, method)
        {
            this.field = field;
        }

        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        public object Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public bool Field
        {
            get { return field; }
            set { field = value; }
        }

        public ItemCriterionMethod Method
        {
            get { return method; }
            set { method = value; }
        }

        /// <summary>
        /// Returns connector + condition. A trailing '|' selects db.OrSeperator, and a leading or
        /// trailing '&amp;' or no marker selects db.AndSeperator; any marker is removed from the
        /// column name. Example: Key "price|", Value 5, LessThan, db.QuoteInteger false gives
        /// OrSeperator + "price &lt; 5". An empty Key throws IndexOutOfRangeException at the first
        /// index check.
        /// </summary>
        public string GetSQLField(IDBAdapter db)
        {
            string key = Key;
            string prefix = string.Empty;
            string postfix = string.Empty;

            // The trailing '|' is tested first, so "&a|" becomes an OR on column "&a".
            if (key[key.Length - 1] == '|')
            {
                key = key.Substring(0, key.Length - 1);
                prefix = db.OrSeperator;
            }
            else if (key[0] == '&')
            {
                key = key.Substring(1);
                prefix = db.AndSeperator;
            }
            else if (key[key.Length - 1] == '&')
            {
                key = key.Substring(0, key.Length - 1);
                prefix = db.AndSeperator;
            }
            else
            {
                prefix = db.AndSeperator;
            }

            // Numeric values are quoted only if the adapter says so. Other values are quoted
            // unless Field is set. The initial true is always overwritten.
            bool quote = true;
            if (Utils.Information.IsNumeric(Value))
                quote = db.QuoteInteger;
            else
                quote = !Field;

            // Only literal values go through db.Escape. A Field value uses ToString directly, so a
            // null Value with Field set throws NullReferenceException.
            string value;
            if (!Field)
                value = db.Escape(this.value);
            else
                value = this.value.ToString();

            // The three LIKE cases always quote the value and ignore quote. For example, Part with
            // "ab" gives key LIKE '%ab%'.
            switch (method)
            {
                case ItemCriterionMethod.Begining:
                    return prefix + key + " LIKE '" + value + "%'" + postfix;
                case ItemCriterionMethod.Part:
                    return prefix + key + " LIKE '%" + value + "%'" + postfix;
                case ItemCriterionMethod.Ending:
                    return prefix + key + " LIKE '%" + value + "'" + postfix;
                // MySQL's FIND_IN_SET returns the 1-based position of the value in a
                // comma-separated column, or 0 if it is absent. InSet tests != 0 and NotInSet
                // tests = 0.
                case ItemCriterionMethod.InSet:
                    if (quote)
                        return prefix + "FIND_IN_SET('" + value + "', " + key + ") != 0" + postfix;
                    else
                        return prefix + "FIND_IN_SET(" + value + ", " + key + ") != 0" + postfix;
                case ItemCriterionMethod.NotInSet:
                    if (quote)
                        return prefix + "FIND_IN_SET('" + value + "', " + key + ") = 0" + postfix;
                    else
                        return prefix + "FIND_IN_SET(" + value + ", " + key + ") = 0" + postfix;
                case ItemCriterionMethod.LessThan:
                    if (quote)
                        return prefix + key + " < '" + value + "'" + postfix;
                    else
                        return prefix + key + " < " + value + postfix;
                case ItemCriterionMethod.LessThanOrEqualTo:
                    if (quote)
                        return prefix + key + " <= '" + value + "'" + postfix;
                    else
                        return prefix + key + " <= " + value + postfix;
                case ItemCriterionMethod.GreaterThan:
                    if (quote)
                        return prefix + key + " > '" + value + "'" + postfix;
                    else
                        return prefix + key + " > " + value + postfix;
                case ItemCriterionMethod.GreaterThanOrEqualTo:
                    if (quote)
                        return prefix + key + " >= '" + value + "'" + postfix;
                    else
                        return prefix + key + " >= " + value + postfix;
                case ItemCriterionMethod.NotEqual:
                    if (quote)
                        return prefix + key + " != '" + value + "'" + postfix;
                    else
                        return prefix + key + " != " + value + postfix;
                // Only the column side is trimmed (and lowered in the TrimLower cases). The value
                // is compared exactly as given.
                case ItemCriterionMethod.TrimEqual:
                    if (quote)
                        return prefix + "TRIM(" + key + ") = '" + value + "'" + postfix;
                    else
                        return prefix + "TRIM(" + key + ") = " + value + postfix;
                case ItemCriterionMethod.TrimNotEqual:
                    if (quote)
                        return prefix + "TRIM(" + key + ") != '" + value + "'" + postfix;
                    else
                        return prefix + "TRIM(" + key + ") != " + value + postfix;
                case ItemCriterionMethod.TrimLowerEqual:
                    if (quote)
                        return prefix + "LOWER(TRIM(" + key + ")) = '" + value + "'" + postfix;
                    else
                        return prefix + "LOWER(TRIM(" + key + ")) = " + value + postfix;
                case ItemCriterionMethod.TrimLowerNotEqual:
                    if (quote)
                        return prefix + "LOWER(TRIM(" + key + ")) != '" + value + "'" + postfix;
                    else
                        return prefix + "LOWER(TRIM(" + key + ")) != " + value + postfix;
                // Equal and any method not listed above produce key=value, with no spaces around
                // '='.
                default:
                    if (quote)
                        return prefix + key + "='" + value + "'" + postfix;
                    else
                        return prefix + key + "=" + value + postfix;
            }
        }
    }

    /// <summary>
    /// One row of a table, named by its ItemType: the primary key is ID, the columns are reached
    /// through the indexer. Commit inserts a new row or updates the columns changed since loading.
    /// </summary>
    public class Item
    {
        protected IDBAdapter db;
        protected ItemType type;
        private uint id;
        private ItemInfo info;
        /// <summary>
        /// Columns set through the indexer since the last Commit, in first-set order and without
        /// duplicates. Commit uses this order for both the column list and the parameters.
        /// </summary>
        private List<string> changed = new List<string>();

        /// <summary>
        /// ID 0 marks an unsaved row, so Commit will INSERT it.
        /// </summary>
        public Item(IDBAdapter db, string table)
            : this(db, ItemType.GetIType(table), 0, new ItemInfo())
        {
        }

        /// <summary>
        /// Opens the connection if needed and fills info from the row whose primary key equals id.
        /// If no row matches, info stays empty but ID keeps the given value, so a later Commit
        /// issues an UPDATE.
        /// </summary>
        public Item(IDBAdapter db, string table, uint id)
            : this(db, ItemType.GetIType(table), id, new ItemInfo())
        {
            if ((db.State & DbState.Open) != DbState.Open)
                db.Open();

            // The '?' placeholder is bound positionally by AddParameter.
            System.Data.Common.DbCommand cmd = db.GetCommand("SELECT * FROM " + type.Table + " WHERE " + type.PrimaryKey + " = ?");
            AddParameter(cmd, id);
            System.Data.Common.DbDataReader reader = cmd.ExecuteReader();
            // Only the first matching row is read.
            if (reader.Read())
                info.FromDataReader(reader, type);
            db.Free(reader);
        }

        public Item(IDBAdapter db, string table, uint id, ItemInfo info)
            : this(db, ItemType.GetIType(table), id, info)
        {
        }

        /// <summary>
        /// All other constructors end here. This one only stores its arguments and touches no
        /// database.
        /// </summary>
        public Item(IDBAdapter db, ItemType type, uint id, ItemInfo info)
        {
            this.db = db;
            this.type = type;
            this.id = id;
            this.info = info;
        }

        /// <summary>
        /// Builds the typed item (the class found for the type) through its 'loaded' constructor.
        /// </summary>
        public static Item GetItem(IDBAdapter db, ItemType type, uint id, ItemInfo info)
        {
            // Invoke passes (IDBAdapter, uint, ItemInfo) in that order, so the constructor held by
            // type.LoadedConstructor must take exactly those parameters.
            return (Item)type.LoadedConstructor.Invoke(new object[] { db, id, info });
        }

        public uint ID
        {
            get { return id; }
        }

        public ItemType Type
        {
            get { return type; }
        }

        /// <summary>
        /// IndexerName("Field") makes the compiled indexer property be called Field instead of
        /// Item. The setter records the column even when the new value equals the old one, so
        /// Commit writes it anyway.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("Field")]
        public object this[string column]
        {
            get { return info[column]; }
            set
            {
                info[column] = value;
                if (!changed.Contains(column))
                    changed.Add(column);
            }
        }

        /// <summary>
        /// Reads the column named by SName plus "Name"; for example, SName "User" gives "UserName".
        /// The as cast returns null for a value that is not a string.
        /// </summary>
        public virtual string Name
        {
            get { return this[type.SName + "Name"] as string; }
            set { this[type.SName + "Name"] = value; }
        }

        /// <summary>
        /// Builds one statement from changed. Afterwards changed is cleared and info.Commit runs on
        /// every path, including when no SQL is executed.
        /// </summary>
        public void Commit()
        {
            if ((db.State & DbState.Open) != DbState.Open)
                db.Open();

            StringBuilder sql = new StringBuilder();
            // Example: changed {"a","b"} gives INSERT INTO t (a,b) VALUES (?,?). With no changed
            // columns it still inserts, with an empty column list.
            if (id == 0)
            {
                sql.Append("INSERT INTO " + type.Table + " (" + string.Join(",", changed.ToArray()) + ") VALUES (");
                for (int i = 0; i < changed.Count; i++)
                    sql.Append(i > 0 ? ",?" : "?");
                sql.Append(")");
            }
            else if (changed.Count > 0)
            {
                sql.Append("UPDATE " + type.Table + " SET ");
                for (int i = 0; i < changed.Count; i++)
                    sql.Append((i > 0 ? "," : "") + changed[i] + " = ?");
                sql.Append(" WHERE " + type.PrimaryKey + " = ?");
            }

            if (sql.Length > 0)
            {
                System.Data.Common.DbCommand cmd = db.GetCommand(sql.ToString());
                // Parameters are added in the order of changed, to match the columns or SET
                // entries. The id goes last, to fill the WHERE placeholder of an UPDATE.
                foreach (string column in changed)
                    AddParameter(cmd, info[column]);
                if (id != 0)
                    AddParameter(cmd, id);
                cmd.ExecuteNonQuery();
                cmd.Dispose();

                if (id == 0)
                {
                    // @@IDENTITY returns the last identity value generated on the connection. It
                    // becomes ID and is written into info under the primary key column.
                    id = Convert.ToUInt32(db.ExecuteScalar("SELECT @@IDENTITY"));
                    info[type.PrimaryKey, true] = id;
                }
            }
            changed.Clear();
            info.Commit();
        }

        private static void AddParameter(System.Data.Common.DbCommand cmd, object value)
        {
            System.Data.Common.DbParameter p = cmd.CreateParameter();
            // ADO.NET represents SQL NULL as DBNull.Value, so a null value is swapped for it.
            p.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(p);
        }
    }

    /// <summary>
    /// Describes one column: its name, CLR data type, owning ItemType and field kind. The first
    /// constructor leaves the kind at its enum default.
    /// </summary>
    public class ItemField
    {
        private ItemFieldType type;
        private Type dataType;
        private string name;
        private ItemType iType;

        public ItemField(string name, Type dataType, ItemType iType)
        {
            this.name = name;
            this.dataType = dataType;
            this.iType = iType;
        }

        public ItemField(string name, Type dataType, ItemType iType, ItemFieldType fieldType)
        {
            this.name = name;
            this.dataType = dataType;
            this.iType = iType;
            type = fieldType;
        }

        public ItemFieldType Type
        {
            get { return type; }
        }

        public Type DataType
        {
            get { return dataType; }
        }

        public string Name
        {
            get { return name; }
        }

        public ItemType ItemType
        {
            get { return iType; }
        }
    }

    /// <summary>
    /// Holds a MergeItems choice. The object constructor sets MergeItems.Custom and keeps the
    /// supplied object.
    /// </summary>
    public class ItemMerge
    {
        private MergeItems merge;
        private object custom;

        public ItemMerge(MergeItems item)
        {
            this.merge = item;
        }

        public ItemMerge(object custom)
        {
            merge = MergeItems.Custom;
            this.custom = custom;
        }
    }

    /// <summary>
    /// ClassInterfaceType.None stops COM interop from generating a class interface, and the Guid
    /// fixes the COM class identifier.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("BB68AF3E-2889-44f2-84DD-1FD501A35A9F")]
    public class ItemSet : OrderedDictionary<uint, Item>
    {
        #region public event SetLoadedEventHandler SetLoaded
        public class SetLoadedEventArgs : EventArgs
        {
            private uint loaded;
            private ItemSet set;

            public SetLoadedEventArgs(ItemSet set, uint loaded)
            {
                this.set = set;
                this.loaded = loaded;
            }

            public uint Loaded { get { return loaded; } }

            public ItemSet Set { get { return set; } }
        }

        /// <summary>
        /// Synchronized add and remove lock the set instance, so concurrent subscriptions do not
        /// lose handlers. Each raise copies the delegate into a local before the null check.
        /// </summary>
        public event System.EventHandler<SetLoadedEventArgs> SetLoaded
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnSetLoadedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnSetLoadedEvent -= value; }
        }
        private System.EventHandler<SetLoadedEventArgs> OnSetLoadedEvent;
        #endregion

        #region public event ItemLoadedEventHandler ItemLoaded
        /// <summary>
        /// Derives from PercentLoadedEventArgs, so ItemLoaded handlers also get Current, Total and
        /// Percent.
        /// </summary>
        public class ItemLoadedEventArgs : PercentLoadedEventArgs
        {
            private ItemSet set;
            private Item item;

            public ItemLoadedEventArgs(ItemSet set, Item item, uint current, uint total)
                : base(current, total)
            {
                this.set = set;
                this.item = item;
            }

            public ItemSet ItemSet { get { return set; } }

            public Item Item { get { return item; } }
        }

        public event System.EventHandler<ItemLoadedEventArgs> ItemLoaded
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnItemLoadedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnItemLoadedEvent -= value; }
        }
        private System.EventHandler<ItemLoadedEventArgs> OnItemLoadedEvent;
        #endregion

        #region public event ItemAddedEventHandler ItemAdded
        public class ItemAddedEventArgs : EventArgs
        {
            private Item item;

            public ItemAddedEventArgs(Item item)
            {
                this.item = item;
            }

            public Item Item { get { return item; } }
        }

        public event System.EventHandler<ItemAddedEventArgs> ItemAdded
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnItemAddedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnItemAddedEvent -= value; }
        }
        private System.EventHandler<ItemAddedEventArgs> OnItemAddedEvent;
        #endregion

        #region public event PercentLoadedEventHandler PercentLoaded
        public class PercentLoadedEventArgs : EventArgs
        {
            private uint current;
            private uint total;

            public PercentLoadedEventArgs(uint current, uint total)
            {
                this.current = current;
                this.total = total;
            }

            public uint Current { get { return current; } }

            public uint Total { get { return total; } }

            /// <summary>
            /// Example: current 25 of total 200 gives 12.5. With total 0 the double division gives
            /// NaN or infinity, which is why ProcessItems sends (1,1) for an empty result.
            /// </summary>
            public double Percent { get { return ((double)current / (double)total) * 100d; } }
        }

        public event System.EventHandler<PercentLoadedEventArgs> PercentLoaded
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { OnPercentLoadedEvent += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { OnPercentLoadedEvent -= value; }
        }
        private System.EventHandler<PercentLoadedEventArgs> OnPercentLoadedEvent;
        #endregion

        protected internal IDBAdapter db;
        protected internal ItemType type;

        /// <summary>
        /// The default None means changes only mark the SQL stale, and nothing reloads until a Load
        /// call.
        /// </summary>
        private ItemSetReloadMethod autoReload = ItemSetReloadMethod.None;
        private bool autoCast = true;

        private uint firstRow;
        private uint numRows;

        private ItemGrouping grouping;
        private ItemSorting sorting;
        private ItemCriteria criteria;

        /// <summary>
        /// loadlock lets only one QueryItems run at a time. loadedLock guards itemsLoaded between
        /// the processing thread and the progress getters.
        /// </summary>
        object loadlock = new object();
        object loadedLock = new object();

        /// <summary>
        /// These flags are shared by the caller and the two loader threads. canceled stops both
        /// loops; queried tells ProcessItems that no more rows will arrive.
        /// </summary>
        bool loading = false;
        bool queried = false;
        bool canceled = false;
        bool loaded = false;

        private uint count = 0;
        private uint itemsLoaded = 0;

        private Queue<ItemInfo> queue = new Queue<ItemInfo>();
        private object queueLock = new object();

        private string sql = null;
        /// <summary>
        /// sqlChanged marks the row query stale and countSqlChanged marks Count stale. Both are set
        /// together through SqlChanged.
        /// </summary>
        private bool sqlChanged = true;
        private bool countSqlChanged = true;
        /// <summary>
        /// Set by the SQL setter. The getter then never regenerates the query, although Count still
        /// uses GetSQL(true).
        /// </summary>
        private bool customSQL = false;

        private Utils.PreciseTimer timer = new Utils.PreciseTimer();

        public ItemSet(IDBAdapter db, string table)
            : this(db, ItemType.GetIType(table))
        { }

        public ItemSet(IDBAdapter db, string table, bool autocast)
            : this(db, ItemType.GetIType(table), autocast)
        {}

        public ItemSet(IDBAdapter db, ItemType type)
        {
            this.db = db;
            this.type = type;

            // OnLoaded is attached to the set's own SetLoaded event, so loaded becomes true while
            // that event is raised, just before ProcessItems sets it directly.
            this.OnSetLoadedEvent += OnLoaded;
        }

        public ItemSet(IDBAdapter db, ItemType type, bool autoCast)
        {
            this.db = db;
            this.type = type;
            this.autoCast = autoCast;

            this.OnSetLoadedEvent += OnLoaded;
        }

        public IDBAdapter Database { get { return db; } }

        public bool AutoCast
        {
            get { return autoCast; }
            // A change calls DoAutoReload, which reloads only if the SQL is also stale.
            set
            {
                if (value != autoCast)
                {
                    autoCast = value;
                    DoAutoReload();
                }
            }
        }

        /// <summary>
        /// The COUNT query runs only when the count is stale; otherwise the cached value is
        /// returned.
        /// </summary>
        public uint Count
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (countSqlChanged)
                    LoadCount();

                return count;
            }
        }

        public bool Loading
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return loading; }
        }

        public bool Loaded
        {
            get
            {
                // With criteria present and stale SQL, this reports false and also clears the
                // stored flag.
                if (criteria != null && sqlChanged)
                    loaded = false;

                return loaded;
            }
        }

        public ItemCriteria Criteria
        {
            // Creates the criteria lazily and fires the change handler once, so the first access
            // marks the SQL stale and may start an auto reload.
            get
            {
                if (criteria == null)
                {
                    criteria = new ItemCriteria(db);
                    criteria.ItemCriteriaChanged += OnItemCriteriaChanged;
                    OnItemCriteriaChanged(this, new EventArgs());
                }

                return criteria;
            }
            // The handler is moved from the old criteria to the new one, so only the current
            // criteria can mark the SQL stale.
            set
            {
                if (criteria != null)
                    criteria.ItemCriteriaChanged -= OnItemCriteriaChanged;

                criteria = value;

                if (criteria != null)
                    criteria.ItemCriteriaChanged += OnItemCriteriaChanged;

                OnItemCriteriaChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Setting this goes through SqlChanged, so it can start an auto reload. The same applies
        /// to NumRows.
        /// </summary>
        public uint FirstRow
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return firstRow; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                firstRow = value;
                SqlChanged = true;
            }
        }

        public uint NumRows
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return numRows; }
            [System.Diagnostics.DebuggerStepThrough]
            set
            {
                numRows = value;
                SqlChanged = true;
            }
        }

        public ItemSorting Sorting
        {
            // Lazy creation here does not mark the SQL stale.
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (sorting == null)
                {
                    sorting = new ItemSorting();
                    sorting.ItemSortingChanged += OnItemSortingChanged;
                }

                return sorting;
            }
            // A null value sets only sqlChanged. Count stays cached and no auto reload starts. A
            // non-null value changes no flag until it raises its own event.
            set
            {
                if (sorting != null)
                    sorting.ItemSortingChanged -= OnItemSortingChanged;

                sorting = value;

                if (sorting != null)
                    sorting.ItemSortingChanged += OnItemSortingChanged;
                else
                    sqlChanged = true;
            }
        }

        public ItemGrouping Grouping
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (grouping == null)
                {
                    grouping = new ItemGrouping();
                    grouping.ItemGroupingChanged += OnItemGroupingChanged;
                }

                return grouping;
            }
            // Unlike Sorting, the setter always runs the change handler, even for null.
            set
            {
                if (grouping != null)
                    grouping.ItemGroupingChanged -= OnItemGroupingChanged;

                grouping = value;

                if (grouping != null)
                    grouping.ItemGroupingChanged += OnItemGroupingChanged;

                OnItemGroupingChanged(this, new EventArgs());
            }
        }

        public ItemSetReloadMethod AutoReload
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return autoReload; }
            // Switching to a reload mode while the SQL is stale reloads immediately through
            // DoAutoReload.
            set
            {
                if (value != autoReload)
                {
                    autoReload = value;
                    DoAutoReload();
                }
            }
        }

        public string SQL
        {
            // Regenerates the row query only when it is stale and not custom, then clears the
            // stale flag.
            get
            {
                if (sqlChanged)
                {
                    if (!customSQL)
                        sql = GetSQL(false);

                    sqlChanged = false;
                }

                return sql;
            }
            // Assigning text fixes the query. Later criteria or sorting changes set sqlChanged,
            // but the getter keeps returning this text.
            set
            {
                customSQL = true;
                sql = value;
                sqlChanged = false;
            }
        }

        public ItemType Type
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return type; }
        }

        public double Elapsed
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return timer[Utils.TimerFormat.Seconds]; }
        }

        /// <summary>
        /// Rows processed per second of load time so far.
        /// </summary>
        public double IPS
        {
            get
            {
                double ret;

                lock (loadedLock)
                    ret = (double)itemsLoaded / Elapsed;

                return ret;
            }
        }

        /// <summary>
        /// Remaining rows divided by rows per second, rounded to whole seconds. Example: Count
        /// 1000, 250 loaded in 5 s gives 50 per second and 750 / 50 = 15. Reading Count can run the
        /// COUNT query.
        /// </summary>
        public int Estimated
        {
            get
            {
                int ret;

                lock (loadedLock)
                    ret = (int)Math.Round((Count - itemsLoaded) / IPS, 0);

                return ret;
            }
        }

        public string EstimatedTime
        {
            get { return Utils.Language.GetTime(Estimated, Utils.Language.TimeFormat.ShortTime); }
        }

        /// <summary>
        /// Example: 250 of 1000 gives 25. A count of 0 gives 0 instead of dividing by zero.
        /// </summary>
        public double Percent
        {
            get
            {
                double ret;

                lock (loadedLock)
                    if (Count > 0)
                        ret = ((double)itemsLoaded / (double)Count) * 100d;
                    else
                        ret = 0;

                return ret;
            }
        }

        /// <summary>
        /// Stores the item under its ID and raises ItemAdded. Rows added during a load use the base
        /// Add(key, item) directly and do not raise it.
        /// </summary>
        public void Add(Item item)
        {
            Add(item.ID, item);

            EventHandler<ItemAddedEventArgs> ev = OnItemAddedEvent;
            if (ev != null)
                ev(this, new ItemAddedEventArgs(item));
        }

        public void Add(KeyValuePair<uint, Item> pair)
        {
            Add(pair.Value);
        }

        public void AddRange(KeyValuePair<uint, Item>[] pairs)
        {
            for (int i = 0; i < pairs.Length; i++)
                Add(pairs[i]);
        }

        /// <summary>
        /// Starts a load and blocks the caller, polling every 5 ms until the set is loaded or the
        /// load is canceled. If the query fails and never sets queried, this does not return.
        /// </summary>
        public void Load()
        {
            LoadItems();
            while (!loaded && !canceled)
                System.Threading.Thread.Sleep(5);
        }

        /// <summary>
        /// BeginLoad starts the threads and returns at once. EndLoad runs the same 5 ms wait as
        /// Load.
        /// </summary>
        public void BeginLoad()
        {
            LoadItems();
        }

        public void EndLoad()
        {
            while (!loaded && !canceled)
                System.Threading.Thread.Sleep(5);
        }

        /// <summary>
        /// Same as Load. A fresh Reset inside LoadItems makes it a reload.
        /// </summary>
        public void Reload()
        {
            Load();
        }

        /// <summary>
        /// Same as BeginLoad: starts loading and returns without waiting.
        /// </summary>
        public void ALoad()
        {
            LoadItems();
        }

        public void AReload()
        {
            ALoad();
        }

        new public void Clear()
        {
            base.Clear();
        }

        /// <summary>
        /// Empties the set and its counters and marks Count stale. If a load is running, it sets
        /// canceled so both threads stop at their next check.
        /// </summary>
        public void Reset()
        {
            Clear();

            count = 0;
            countSqlChanged = true;
            itemsLoaded = 0;

            loaded = false;
            queried = false;

            if (loading)
            {
                loading = false;
                canceled = true;
            }
        }

        /// <summary>
        /// Does nothing unless a load is running. It then stops both threads and empties the set,
        /// but leaves count and the stale flags as they were.
        /// </summary>
        public void Cancel()
        {
            if (loading)
            {
                loading = false;
                canceled = true;
                itemsLoaded = 0;
                Clear();
            }
        }

        /// <summary>
        /// Write-only. true marks both queries stale, clears loaded and may start an auto reload.
        /// false just marks both as current.
        /// </summary>
        protected bool SqlChanged
        {
            set
            {
                if (!value)
                {
                    sqlChanged = false;
                    countSqlChanged = false;
                }
                else
                {
                    sqlChanged = true;
                    countSqlChanged = true;
                    loaded = false;
                    DoAutoReload();
                }
            }
        }

        /// <summary>
        /// Called by LoadItems before the threads start. ItemSet&lt;IT&gt; overrides it to prepare
        /// its item type.
        /// </summary>
        virtual protected void LoadConstructors()
        { }

        /// <summary>
        /// count false builds the row query and count true builds the COUNT query. Example: table
        /// users, one criterion, some sorting, FirstRow 20, NumRows 10 gives SELECT * FROM users
        /// WHERE ... ORDER BY ... LIMIT 20,10. NumRows alone gives LIMIT 10.
        /// </summary>
        virtual protected string GetSQL(bool count)
        {
            System.Text.StringBuilder SQL = null;

            if (!count)
                SQL = new System.Text.StringBuilder("SELECT * FROM ");
            else if (Grouping.Count > 0)
                SQL = new System.Text.StringBuilder("SELECT COUNT(DISTINCT " + type.PrimaryKey + ") FROM ");
            else
                SQL = new System.Text.StringBuilder("SELECT DISTINCT COUNT(*) FROM ");

            SQL.Append(type.Table);

            // Joins
            if (Criteria.Joins.Count > 0)
            {
                // The Criteria property in the test above creates criteria if needed, so the field
                // is non-null here and in the WHERE step. Joined tables are comma-separated, so
                // SQL combines them as a cross product filtered only by the WHERE clause.
                for (int j = 0; j < criteria.Joins.Count; j++)
                {
                    SQL.Append(",");
                    SQL.Append(criteria.Joins[j].Table);
                }
            }

            // WHERE
            if (criteria.Count > 0)
            {
                SQL.Append(" WHERE ");
                SQL.Append(criteria.Where);
            }

            // GROUP BY, ORDER BY and LIMIT go only into the row query, so Count covers every
            // matching row regardless of the row window.
            if (!count)
            {
                // GROUP BY
                if (Grouping.Count > 0)
                {
                    SQL.Append(" GROUP BY ");
                    SQL.Append(grouping.GroupBy);
                }

                // ORDER BY
                if (Sorting.Count > 0)
                {
                    SQL.Append(" ORDER BY ");
                    SQL.Append(sorting.OrderBy);
                }

                // LIMIT
                if (firstRow > 0 || numRows > 0)
                {
                    SQL.Append(" LIMIT ");
                    if (firstRow > 0)
                        SQL.Append(firstRow);
                    if (numRows > 0)
                    {
                        if (firstRow > 0)
                            SQL.Append(",");
                        SQL.Append(numRows);
                    }
                }
            }

            return SQL.ToString();
        }

        virtual protected void OnLoaded(object sender, EventArgs e)
        {
            loaded = true;
        }

        /// <summary>
        /// Acts only when a reload mode is set and the SQL is stale. AsyncReload returns at once;
        /// SyncReload blocks until the load ends.
        /// </summary>
        protected void DoAutoReload()
        {
            if (autoReload != ItemSetReloadMethod.None && sqlChanged)
            {
                switch (autoReload)
                {
                    case ItemSetReloadMethod.AsyncReload:
                        AReload();
                        break;
                    case ItemSetReloadMethod.SyncReload:
                        Reload();
                        break;
                }
            }
        }

        /// <summary>
        /// Providers box COUNT results differently, so long, ulong and int are each unboxed. Any
        /// other type, including null, makes the final unboxing cast throw.
        /// </summary>
        private void LoadCount()
        {
            object ret = db.ExecuteScalar(GetSQL(true));

            if (ret is long)
                count = (uint)(long)ret;
            else if (ret is ulong)
                count = (uint)(ulong)ret;
            else
                count = (uint)(int)ret;

            countSqlChanged = false;
        }

        virtual protected void OnItemCriteriaChanged(object sender, EventArgs e)
        {
            SqlChanged = true;
        }

        virtual protected void OnItemSortingChanged(object sender, EventArgs e)
        {
            SqlChanged = true;
        }

        virtual protected void OnItemGroupingChanged(object sender, EventArgs e)
        {
            SqlChanged = true;
        }

        /// <summary>
        /// Reset runs first and may set canceled to stop a previous load's threads.
        /// </summary>
        virtual protected void LoadItems()
        {
            Reset();
            // Clears a canceled load's flag and its queued rows.
            canceled = false;
            lock (queueLock)
                queue.Clear();
            // Runs before the threads start, so the constructors for typed items are ready by the
            // time ProcessItems calls GetItem.
            LoadConstructors();
            loading = true;
            // The timer feeds Elapsed, IPS and Estimated until ProcessItems closes it.
            timer.Start();

            // Both threads are background threads, so they do not keep the process alive. The
            // query thread fills the queue while the process thread drains it.
            System.Threading.Thread query = new System.Threading.Thread(new System.Threading.ThreadStart(QueryItems));
            query.Name = "{" + type.Table + "} Querying";
            query.IsBackground = true;
            query.Start();

            System.Threading.Thread process = new System.Threading.Thread(new System.Threading.ThreadStart(ProcessItems));
            process.Name = "{" + type.Table + "} Processing";
            process.IsBackground = true;
            process.Start();
        }

        protected void ProcessItems()
        {
            // Decided once per load, so changing AutoCast mid-load does not affect the rows
            // already queued.
            bool cast = autoCast && type.RefType != null;

            EventHandler<PercentLoadedEventArgs> ev;
            double lastPercent = 0;
            uint iCount = 0;

            // Keeps going until the query has finished and the queue is empty, or until the load
            // is canceled. When the queue is empty it sleeps 5 ms.
            while ((!queried || (queried && queue.Count > 0)) && !canceled)
                if (queue.Count > 0)
                {
                    ItemInfo info = null;

                    lock (queueLock)
                        info = queue.Dequeue();

                    if (Criteria.Joins.Count > 0)
                        for (int i = 0; i < criteria.Joins.Count; i++)
                            new Item(db, criteria.Joins[i], (uint)info[criteria.Joins[i].PrimaryKey], info);

                    uint key;
                    // The primary key must arrive as a boxed int or uint. Any other type, such as
                    // long, throws here on the processing thread.
                    if (info[type.PrimaryKey] is int)
                        key = (uint)(int)info[type.PrimaryKey];
                    else if (info[type.PrimaryKey] is uint)
                        key = (uint)info[type.PrimaryKey];
                    else
                        throw new InvalidOperationException("The primary key of a row can not be anything but an integer.");

                    Item item;
                    // GetItem builds the subclass registered on the type; otherwise a plain Item
                    // wraps the row.
                    if (!cast)
                        item = new Item(db, type, key, info);
                    else
                        item = Item.GetItem(db, type, key, info);
                    Add(item.ID, item);

                    lock (loadedLock)
                        itemsLoaded++;

                    // iCount is this item's zero-based position. The count field is passed as it
                    // stands; the Percent call below reads Count, which reruns the COUNT query
                    // after Reset, so the total is filled in from the first item on.
                    EventHandler<ItemLoadedEventArgs> itemLoaded = OnItemLoadedEvent;
                    if (itemLoaded != null)
                        itemLoaded(this, new ItemLoadedEventArgs(this, item, iCount, count));

                    double current = Math.Round(Percent, 0);
                    // Raised only when the rounded percentage changes, so a 1000-row load raises
                    // it about once per 10 rows rather than once per row.
                    if (current != lastPercent)
                    {
                        ev = OnPercentLoadedEvent;
                        if (ev != null)
                            ev(this, new PercentLoadedEventArgs(iCount, count));

                        lastPercent = current;
                    }

                    iCount++;
                }
                else System.Threading.Thread.Sleep(5);

            // A canceled load raises no completion events. With count 0 the final event sends
            // (1,1) so that Percent reads 100.
            if (!canceled)
            {
                ev = OnPercentLoadedEvent;
                if (ev != null)
                    if (count > 0)
                        ev(this, new PercentLoadedEventArgs(iCount, count));
                    else
                        ev(this, new PercentLoadedEventArgs(1, 1));

                System.EventHandler<SetLoadedEventArgs> even = OnSetLoadedEvent;
                if (even != null)
                    even(this, new SetLoadedEventArgs(this, iCount));

                loading = false;
                loaded = true;
                timer.Close();
            }
        }

        /// <summary>
        /// Holding loadlock makes a new load's query wait until an earlier query has released it.
        /// canceled is checked before and after opening the connection so that a cancel stops the
        /// work early.
        /// </summary>
        protected void QueryItems()
        {
            lock (loadlock)
            {
                if (canceled)
                    return;

                if ((db.State & DbState.Open) != DbState.Open)
                    db.Open();

                if (canceled)
                    return;

                // Reading SQL regenerates the query if it is stale.
                System.Data.Common.DbDataReader dr = db.Query(SQL);

                while (dr.Read() && !canceled)
                    lock (queueLock)
                        queue.Enqueue(new ItemInfo(dr, type));
                db.Free(dr);

                // queried is set only for a completed read. It is the signal that lets
                // ProcessItems leave its loop once the queue is empty.
                if (!canceled)
                    queried = true;
            }
        }
    }

    /// <summary>
    /// Always loads with autoCast true and exposes the stored items as IT through the indexers and
    /// the enumerator.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("CAA95863-4560-4371-A397-5D1DA35A10D4")]
    public class ItemSet<IT> : ItemSet, System.Collections.Generic.IEnumerable<IT>, System.Collections.IEnumerable where IT : Item
    {
        public ItemSet(IDBAdapter db, string table)
            : base(db, ItemType.GetIType(table), true)
        { }

        public ItemSet(IDBAdapter db, ItemType type)
            : base(db, type, true)
        { }

        /// <summary>
        /// Copies the entries key by key into a new set. The Item objects are the same references,
        /// and ItemAdded is not raised.
        /// </summary>
        public ItemSet(ItemSet<IT> set)
            : base(set.db, set.type, set.AutoCast)
        {
            foreach (uint key in set.Keys)
                Add(key, set[key]);
        }

        /// <summary>
        /// Casts on read, so an entry that is not an IT throws InvalidCastException. The int
        /// indexer addresses entries by position in the ordered dictionary.
        /// </summary>
        new public IT this[uint itemID]
        {
            get { return (IT)base[itemID]; }
            set { base[itemID] = value; }
        }

        new public IT this[int index]
        {
            get { return (IT)base[index]; }
            set { base[index] = value; }
        }

        protected override void LoadConstructors()
        {
            // Lets the shared type prepare constructors for IT before items are built from rows.
            type.LoadConstructors(typeof(IT));
        }

        /// <summary>
        /// Yields the values in stored order, cast to IT.
        /// </summary>
        new public IEnumerator<IT> GetEnumerator()
        {
            foreach (Item item in Values)
                yield return (IT)item;
        }

        /// <summary>
        /// The non-generic enumerator forwards to the typed one, so both enumerate the same
        /// sequence.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
