/*
 * Holds one row's field values by name and records whether any value changed since the last
 * Commit. Writes through the one-argument indexer set the Changed flag, while the two-argument
 * indexer can write without tracking. FromDataReader uses that to fill an empty map without
 * counting the first load as a change. Equality compares counts and then, key by key, the stored
 * object references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace FENRATRA.Items
{
    public class ItemInfo : Dictionary<string, object>
    {
        public ItemInfo() { }

        public ItemInfo(int capacity)
            : base(capacity)
        {
        }

        public ItemInfo(DbDataReader reader, ItemType type)
            : this(reader, type, false)
        {
        }

        public ItemInfo(DbDataReader reader, ItemType type, bool discover)
            : base(reader.FieldCount)
        {
            FromDataReader(reader, type, discover);
        }

        public ItemInfo(ItemInfo info)
            : base(info.Count)
        {
            // Entries are copied through Add, which skips tracking, so the copy starts with
            // Changed false whatever the source's flag was.
            foreach (string k in info.Keys)
            {
                Add(k, info[k]);
            }
        }

        private bool changed = false;
        public new object this[string key]
        {
            get
            {
                return base[key];
            }
            set
            {
                this[key, false] = value;
            }
        }

        public object this[string key, bool ignore]
        {
            set
            {
                if (!ignore)
                {
                    // A new key, or DBNull on either side, always counts as a change; writing
                    // DBNull over DBNull sets Changed.
                    if (ContainsKey(key) && !(this[key] is DBNull) && !(value is DBNull))
                    {
                        // Both operands are typed object, so this compares references rather than
                        // values.
                        if (this[key] != value)
                            changed = true;
                    }
                    else
                        changed = true;
                }
                base[key] = value;
            }
        }

        public bool Changed
        {
            get
            {
                return changed;
            }
        }

        public void Commit()
        {
            changed = false;
        }

        public static bool operator ==(ItemInfo a, ItemInfo b) 
        { 
            // Two nulls are equal, exactly one null is unequal, and otherwise Equals decides.
            if (!ReferenceEquals(a, null) && ReferenceEquals(b, null))
                return false;
            else if (ReferenceEquals(a, null) && !ReferenceEquals(b, null))
                return false;
            else if (ReferenceEquals(a, null) && ReferenceEquals(b, null)) 
                return true;
            return a.Equals(b); 
        }
        
        public static bool operator !=(ItemInfo a, ItemInfo b) 
        { 
            return !(a == b); 
        }

        public override bool Equals(object obj)
        {
            if ((obj is ItemInfo) && obj != null)
            {
                ItemInfo casted = (ItemInfo)obj;
                if (Count == casted.Count)
                {
                    // With counts equal, finding each key of this map in the other means both hold
                    // the same key set.
                    foreach (string key in this.Keys)
                    {
                        if (!casted.ContainsKey(key))
                            return false;
                        else if (casted[key] != this[key])
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equal maps hold the same number of entries.
            return Count;
        }

        internal void FromDataReader(DbDataReader reader, ItemType type)
        {
            FromDataReader(reader, type, false);
        }

        internal void FromDataReader(DbDataReader reader, ItemType type, bool discover)
        {
            bool fresh = true;
            if (Count > 0)
                fresh = false;

            // Discovery runs only when asked for and the type is not yet marked discovered.
            discover = discover && !type.discovered;
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string name = reader.GetName(i);
                object value = reader[i];
                if (name == type.PrimaryKey)
                {
                    // Primary key values read as 64-bit integers are narrowed to UInt32.
                    if (value is Int64)
                        value = (UInt32)(Int64)value;
                    else if (value is UInt64)
                        value = (UInt32)(UInt64)value;
                }

                // Column names containing the uppercase text COUNT are skipped entirely, being
                // neither stored nor discovered.
                if (!name.Contains("COUNT"))
                {
                    // Only fields whose table, derived from the name, matches the type's table are
                    // stored. fresh is passed as ignore, so filling an empty map leaves Changed
                    // false, while reloading into a filled map tracks changes.
                    if (type.Table == ItemType.GetTableFromFieldname(name))
                        this[name, fresh] = value;
                    // Discovery sees every field not skipped above, including fields of other
                    // tables that were not stored.
                    if (discover)
                        ItemType.GetIType(type.Table).DiscoverField(name, value);
                }
            }
        }
    }
}
