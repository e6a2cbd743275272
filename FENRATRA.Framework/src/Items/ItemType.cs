using System;
using System.Collections.Generic;
using System.Reflection;
using FENRATRA.Data;
using System.Diagnostics;
using FENRATRA.Utils;
using System.Windows.Forms;

namespace FENRATRA.Items
{
    /// <summary>
    /// <para>Provides data for a change of the column sort direction.</para>
    /// </summary>
    public class ItemSortDirectionChangedEventArgs : EventArgs
    {
        private string column;
        private ItemSortDirection oldDirection;
        private ItemSortDirection newDirection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemSortDirectionChangedEventArgs"/> class.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="newDirection">The new direction.</param>
        /// <param name="oldDirection">The old direction.</param>
        public ItemSortDirectionChangedEventArgs(string column, ItemSortDirection newDirection, ItemSortDirection oldDirection)
        {
            this.column = column;
            this.oldDirection = oldDirection;
            this.newDirection = newDirection;
        }

        /// <summary>
        /// Gets the column.
        /// </summary>
        /// <value>The column.</value>
        public string Column
        {
            get
            {
                return this.column;
            }
        }

        /// <summary>
        /// Gets the old direction.
        /// </summary>
        /// <value>The old direction.</value>
        public ItemSortDirection OldDirection
        {
            get
            {
                return this.oldDirection;
            }
        }

        /// <summary>
        /// Gets the new direction.
        /// </summary>
        /// <value>The new direction.</value>
        public ItemSortDirection NewDirection
        {
            get
            {
                return this.newDirection;
            }
        }
    }

    /// <summary>
    /// <para>Provides information about the discovered references of the table data object.</para>
    /// </summary>
    /// <remarks>
    /// <para>This class can be used to get information about a table and it's related tables.</para>
    /// <para>This means that it is possible to see what tables are related to each other with the foreign key reference.</para>
    /// <para>To gather all information, the references are discovered upon loading the data objects from the database or before setting a value to a field (if the object is initially loaded).</para>
    /// <para>Often used members of this class are 'Fields' and 'Discovered' (+ ItemFieldDiscovered event).</para>
    /// <para>Static members are also available for quick and easy access of "ItemType"s.</para>
    /// </remarks>
    public class ItemType
    {
        #region Fields
        private static Assembly assembly = Assembly.GetExecutingAssembly();
        private static Dictionary<string, ItemType> types = new Dictionary<string, ItemType>();

        private List<ItemField> fields;
        internal bool discovered;

        private ConstructorInfo newConstructor;
        private ConstructorInfo loadConstructor;
        private ConstructorInfo loadedConstructor;

        private Type refType = null;

        private string table;
        private string primaryKey;
        private string sname;
        #endregion

        private ItemType(string table)
        {
            this.Table = table;
        }

        /// <summary>
        /// Occurs when a field is discovered.
        /// </summary>
        public event EventHandler<ItemFieldDiscoveredEventArgs> ItemFieldDiscovered;

        #region Properties
        #region ItemAssembly
        /// <summary>
        /// Gets or sets the assembly in which the item types are searched.
        /// </summary>
        public static Assembly ItemAssembly
        {
            get
            {
                return assembly;
            }

            set
            {
                assembly = value;
            }
        }
        #endregion
        #region Fields
        /// <summary>
        /// Gets a list of all discovered fields. 
        /// </summary>
        /// <value>The fields.</value>
        /// <remarks>
        /// <para>Will return null when no fields are (dynamically) discovered yet.</para>
        /// </remarks>
        public List<ItemField> Fields
        {
            [DebuggerStepThrough]
            get
            {
                return fields;
            }
        }
        #endregion
        #region Discovered
        /// <summary>
        /// Gets a value indicating whether all fields and their references are discovered and loaded.
        /// </summary>
        /// <value><c>true</c> if discovered; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// This property can be used to see if all fields are (already) discovered, so all fields can be found in the Fields property.
        /// </remarks>
        public bool Discovered
        {
            [DebuggerStepThrough]
            get
            {
                return discovered;
            }
        }
        #endregion
        #region SName
        /// <summary>
        /// Gets the singular name of the <see cref="Table"/> (singular table name).
        /// </summary>
        /// <value>The singular name.</value>
        public string SName
        {
            [DebuggerStepThrough]
            get
            {
                return sname;
            }
        }
        #endregion
        #region PrimaryKey
        /// <summary>
        /// Gets the primary key of the <see cref="Table"/> (for example: CountryID).
        /// </summary>
        /// <value>The primary key.</value>
        public string PrimaryKey
        {
            [DebuggerStepThrough]
            get
            {
                return primaryKey;
            }
        }
        #endregion
        #region Table
        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        /// <value>The table.</value>
        public string Table
        {
            [DebuggerStepThrough]
            get
            {
                return table;
            }
            [DebuggerStepThrough]
            private set
            {
                // Both the key and the singular name derive from the table name, so they always
                // agree with Table; for a table "Countries" the key becomes "CountryID" when
                // Language.Singular yields "Country".
                this.primaryKey = Language.Singular(value) + "ID";
                this.sname = Language.Singular(value);
                this.table = value;
            }
        }
        #endregion
        #region RefType
        /// <summary>
        /// Gets the type of the reference (found based on the singular name).
        /// </summary>
        /// <value>The type of the reference.</value>
        public Type RefType
        {
            get
            {
                // The lookup result is cached, but a null result is not, so a table with no
                // matching type scans every exported type again on each call.
                if (refType == null)
                {
                    Type[] types = assembly.GetExportedTypes();

                    int i = -1;
                    while (++i < types.Length)
                    {
                        // Both names are lower-cased, so the case of the table name does not
                        // matter; the first exported type that matches wins.
                        if (types[i].Name.ToLower() == sname.ToLower())
                        {
                            refType = types[i];
                            break;
                        }
                    }
                }
                return refType;
            }
        }
        #endregion
        #region ConstructorX
        /// <summary>
        /// Gets the constructor that creates a new item.
        /// </summary>
        public ConstructorInfo NewConstructor
        {
            get
            {
                // RefType is checked before the cache so a missing item class reports the
                // constructor as not found rather than throwing a null reference from
                // GetConstructor.
                if (RefType == null)
                {
                    throw new ItemConstructorNotFoundException("The 'new' constructor for '" + this.table + "' could not be found.");
                }

                if (newConstructor == null)
                {
                    // The 'new' constructor takes only the adapter: signature (IDBAdapter).
                    Type[] types = new Type[1];
                    types[0] = typeof(IDBAdapter);

                    newConstructor = this.RefType.GetConstructor(types);

                    if (newConstructor == null)
                    {
                        throw new ItemConstructorNotFoundException("The 'new' constructor for '" + this.table + "' could not be found.");
                    }
                }

                return newConstructor;
            }
        }

        /// <summary>
        /// Gets the constructor that loads an item by its id.
        /// </summary>
        public ConstructorInfo LoadConstructor
        {
            get
            {
                if (RefType == null)
                {
                    throw new ItemConstructorNotFoundException("The 'load' constructor for '" + this.table + "' could not be found.");
                }

                if (loadConstructor == null)
                {
                    // The 'load' constructor takes the adapter and the numeric id: signature
                    // (IDBAdapter, uint).
                    Type[] types = new Type[2];
                    types[0] = typeof(IDBAdapter);
                    types[1] = typeof(uint);

                    loadConstructor = this.RefType.GetConstructor(types);

                    if (loadConstructor == null)
                    {
                        throw new ItemConstructorNotFoundException("The 'load' constructor for '" + this.table + "' could not be found.");
                    }
                }

                return loadConstructor;
            }
        }

        /// <summary>
        /// Gets the constructor that creates an item from already loaded information.
        /// </summary>
        public ConstructorInfo LoadedConstructor
        {
            get
            {
                if (RefType == null)
                {
                    throw new ItemConstructorNotFoundException("The 'loaded' constructor for '" + this.table + "' could not be found.");
                }

                if (loadedConstructor == null)
                {
                    // The 'loaded' constructor adds the already read row: signature (IDBAdapter,
                    // uint, ItemInfo); the parameter order must match exactly for GetConstructor
                    // to find it.
                    Type[] types = new Type[3];
                    types[0] = typeof(IDBAdapter);
                    types[1] = typeof(uint);
                    types[2] = typeof(ItemInfo);

                    loadedConstructor = this.RefType.GetConstructor(types);

                    if (loadedConstructor == null)
                    {
                        throw new ItemConstructorNotFoundException("The 'loaded' constructor for '" + this.table + "' could not be found.");
                    }
                }
                return loadedConstructor;
            }
        }
        #endregion
        #endregion

        #region Operators
        /// <summary>
        /// Compares two item types by their table.
        /// </summary>
        public static bool operator ==(ItemType type1, ItemType type2)
        {
            // Two nulls are equal and a null never equals an item type.
            return Equals(type1, type2);
        }

        /// <summary>
        /// Compares two item types by their table.
        /// </summary>
        public static bool operator !=(ItemType type1, ItemType type2)
        {
            return !(type1 == type2);
        }
        #endregion

        #region Equals
        /// <summary>
        /// Determines whether the specified item type or table name equals this item type.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ItemType)
            {
                return ((ItemType)obj).table == this.table;
            }
            // A plain table name string also counts as equal, so an ItemType equals its own key in
            // the types dictionary.
            return obj is string && (string)obj == this.table;
            
        }
        #endregion

        #region GetHashCode
        /// <summary>
        /// Returns the hash code of this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // Equality is by table but the hash is by reference; this holds only because GetIType
            // keeps one instance per table, so two distinct instances for the same table would
            // hash apart.
            return base.GetHashCode();
        }
        #endregion

        #region Methods
        #region AddField
        /// <summary>
        /// Adds the DataField to the list of discovered fields.
        /// </summary>
        /// <param name="column">The column ("ArticleID" or "Title").</param>
        /// <param name="value">The value (only the type is used).</param>
        public void DiscoverField(string column, object value)
        {
            if (fields == null)
            {
                fields = new List<ItemField>();
            }
            // Only the runtime type of the value is kept, so value must not be null. Duplicate
            // columns are added again, not merged.
            ItemField field = new ItemField(column, value.GetType(), this);
            this.fields.Add(field);
            if (ItemFieldDiscovered != null)
                ItemFieldDiscovered(this, new ItemFieldDiscoveredEventArgs(field));
        }
        #endregion

        #region LoadConstructors
        internal void LoadConstructors(Type reftype)
        {
            // Cached constructors belong to one reference type, so they are dropped when a
            // different type is supplied; passing the same type keeps the cache.
            if (refType != reftype)
            {
                newConstructor = null;
                loadConstructor = null;
                loadedConstructor = null;
            }
            // The type is stored before the null check, so a null argument clears RefType and the
            // next RefType read searches the assembly again.
            refType = reftype;

            if (refType == null)
            {
                throw new ItemConstructorNotFoundException("The 'loaded' constructor for '" + this.table + "' could not be found.");
            }

            // All three constructors are resolved eagerly here, so an item class must declare all
            // three signatures or this throws on the first one missing.
            if (newConstructor == null)
            {
                Type[] types = new Type[1];
                types[0] = typeof(IDBAdapter);

                newConstructor = this.refType.GetConstructor(types);

                if (newConstructor == null)
                {
                    throw new ItemConstructorNotFoundException("The 'new' constructor for '" + this.table + "' could not be found.");
                }
            }


            if (loadConstructor == null)
            {
                Type[] types = new Type[2];
                types[0] = typeof(IDBAdapter);
                types[1] = typeof(uint);

                loadConstructor = this.refType.GetConstructor(types);

                if (loadConstructor == null)
                {
                    throw new ItemConstructorNotFoundException("The 'load' constructor for '" + this.table + "' could not be found.");
                }
            }


            if (loadedConstructor == null)
            {
                Type[] types = new Type[3];
                types[0] = typeof(IDBAdapter);
                types[1] = typeof(uint);
                types[2] = typeof(ItemInfo);

                loadedConstructor = this.refType.GetConstructor(types);

                if (loadedConstructor == null)
                {
                    throw new ItemConstructorNotFoundException("The 'loaded' constructor for '" + this.table + "' could not be found.");
                }
            }
        }
        #endregion
        #endregion

        #region Static
        #region Getter
        /// <summary>
        /// Gets (and creates if it does not exist) the item type of the specified table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>The ItemType of the specified table</returns>
        public static ItemType GetIType(string table)
        {
            // The registry is a plain Dictionary without locking; calls from several threads at
            // once can corrupt it.
            if (!types.ContainsKey(table))
            {
                types.Add(table, new ItemType(table));
            }

            return types[table];
        }

        /// <summary>
        /// Gets the tablename of the fieldname.
        /// </summary>
        /// <param name="fieldName">Name of the field (NewsCategoryID).</param>
        /// <returns>The name of the table (NewsCategories)</returns>
        public static string GetTableFromFieldname(string fieldName)
        {
            // The table prefix ends at the first upper-case letter after index 0, so
            // "newsCategoryID" and "NewsCategoryID" give "news" and "News" before pluralizing. A
            // name without any upper-case letter after the first returns null.
            for (int i = 1; i < fieldName.Length; i++)
            {
                if (char.IsUpper(fieldName[i]))
                {
                    return Language.Plural(fieldName.Substring(0, i));
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the (or create a new) <see cref="ItemType"/> from the table where te fieldname is related to.
        /// </summary>
        /// <param name="fieldName">Name of the field (USUserID).</param>
        /// <returns>The ItemType for the table USUsers.</returns>
        public static ItemType GetFromFieldname(string fieldName)
        {
            // A null table from GetTableFromFieldname makes the dictionary lookup throw
            // ArgumentNullException.
            return GetIType(GetTableFromFieldname(fieldName));
        }

        /// <summary>
        /// Gets the related table of the parent.
        /// </summary>
        /// <param name="fieldName">Name of the r field.</param>
        /// <param name="parent">The parent of the related table.</param>
        /// <returns></returns>
        public static ItemType GetRelatedTable(string fieldName, ItemType parent)
        {
            // The field name must start with the parent's singular name; the remainder with its
            // first letter lowered is pluralized, so "articleAuthor" with parent SName "article"
            // looks up the plural of "author". An empty remainder throws on name[0].
            string name = fieldName.Substring(parent.SName.Length);
            name = char.ToLower(name[0]) + name.Substring(1);
            return GetIType(Language.Plural(name));
        }
        #endregion

        #endregion

    }

    /// <summary>
    /// Provides data for the <see cref="ItemType.ItemFieldDiscovered"/> event.
    /// </summary>
    public class ItemFieldDiscoveredEventArgs : EventArgs
    {
        private ItemField field;

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemFieldDiscoveredEventArgs"/> class.
        /// </summary>
        public ItemFieldDiscoveredEventArgs(ItemField field)
        {
            this.field = field;
        }

        /// <summary>
        /// Gets the discovered field.
        /// </summary>
        public ItemField Field
        {
            get
            {
                return this.field;
            }
        }
    }
}
