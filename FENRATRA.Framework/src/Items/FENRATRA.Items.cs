/*
 * Three List subclasses gather the parts of an item query: filter criteria rendered as a
 * parenthesized WHERE expression, GROUP BY columns, and ORDER BY terms. Each class hides the List
 * mutators with new versions that set a protected Changed flag, and the flag's setter raises that
 * class's change event. Changes made through a plain List or interface reference bypass these
 * hiding methods and raise nothing. The flag starts true and these classes only set it to true, so
 * the GROUP BY and ORDER BY strings are rebuilt on every read, and Where is regenerated on every
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using FENRATRA.Data;

namespace FENRATRA.Items
{
    /// <summary>
    /// An entry whose Value is itself an ItemCriteria becomes a nested parenthesized group. A group
    /// key starting with '|' joins that group to earlier text with OR instead of AND.
    /// </summary>
    public class ItemCriteria : List<ItemCriterion>
    {
        private EventHandler criteriaChanged;

        public ItemCriteria(IDBAdapter db)
            : base()
        {
            this.db = db;
        }

        public ItemCriteria(IDBAdapter db, int capacity)
            : base(capacity)
        {
            this.db = db;
        }

        /// <summary>
        /// Convenience constructor for a single criterion. Add raises the change event here, but no
        /// handler can be attached yet, so nothing observes it.
        /// </summary>
        public ItemCriteria(IDBAdapter db, string key, object val)
            : base(1)
        {
            this.db = db;
            this.Add(key, val);
        }

        public event EventHandler ItemCriteriaChanged { add { criteriaChanged += value; } remove { criteriaChanged -= value; } }

        public string Where
        {
            // Rebuilt through genWhere on every read; no copy is kept.
            get { return genWhere(this); }
        }
        private IDBAdapter db;
        /// <summary>
        /// Created on first access through Joins, so Joins never returns null.
        /// </summary>
        private List<ItemType> joins;
        public List<ItemType> Joins
        {
            get
            {
                if (joins == null)
                {
                    joins = new List<ItemType>();
                }
                return joins;
            }
        }
        /// <summary>
        /// List.Add(ItemCriterion) is not hidden, so adding a ready-made criterion raises no event.
        /// These overloads build the criterion, insert it, and then raise the event.
        /// </summary>
        public void Add(String key, object val)
        {
            Add(new ItemCriterion(key, val));
            Changed = true;
        }
        public void Add(String key, object val, ItemCriterionMethod method)
        {
            Add(new ItemCriterion(key, val, method));
            Changed = true;
        }
        public void Add(String key, object val, bool field)
        {
            Add(new ItemCriterion(key, val, field));
            Changed = true;
        }
        public void Add(String key, object val, ItemCriterionMethod method, bool field)
        {
            Add(new ItemCriterion(key, val, method, field));
            Changed = true;
        }
        /// <summary>
        /// Raises the change event whether or not the criterion was found.
        /// </summary>
        public new void Remove(ItemCriterion criterion)
        {
            base.Remove(criterion);
            Changed = true;
        }
        /// <summary>
        /// Removes only the first entry whose Key equals the given string; when none matches, the
        /// list is unchanged and no event is raised.
        /// </summary>
        public void Remove(string key)
        {
            int i = -1;
            while (++i < Count)
            {
                if (this[i].Key == key)
                {
                    RemoveAt(i);
                    Changed = true;
                    return;
                }
            }
        }
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            Changed = true;
        }

        /// <summary>
        /// The key of the base type's primary key is paired with a name built from the joined type.
        /// For example, PrimaryKey "id" and SName "user" give key "id" and value "userId". An empty
        /// PrimaryKey throws at the [0] index.
        /// </summary>
        public void Join(ItemType baseType, ItemType joinTo)
        {
            Joins.Add(joinTo);
            Add(baseType.PrimaryKey, joinTo.SName + char.ToUpper(baseType.PrimaryKey[0]) + baseType.PrimaryKey.Substring(1), true);
        }

        public void Join(string baseType, string joinTo)
        {
            Join(ItemType.GetIType(baseType), ItemType.GetIType(joinTo));
        }
        private bool changed = true;
        /// <summary>
        /// Only assigning true raises ItemCriteriaChanged. The handler is copied to a local first,
        /// so an unsubscribe between the null test and the call cannot leave a null delegate to
        /// invoke.
        /// </summary>
        protected bool Changed
        {
            get { return changed; }
            set
            {
                changed = value;
                if (value)
                {
                    EventHandler h = criteriaChanged;
                    if (h != null)
                    {
                        h(this, new EventArgs());
                    }
                }
            }
        }
        /// <summary>
        /// Walks the list in order. A nested group is joined to earlier text with the outer
        /// adapter's AndSeperator, or with OrSeperator when its key starts with '|'. Plain criteria
        /// append their GetSQLField text with no separator added here. After the loop, one leading
        /// And or Or separator is trimmed and the result is wrapped in parentheses. An empty list
        /// therefore gives "()", and a nested group, already wrapped by its own call, appears as
        /// "((...))".
        /// </summary>
        protected string genWhere(ItemCriteria crit)
        {
            StringBuilder where = new StringBuilder();
            for (int i = 0; i < crit.Count; i++)
            {
                if (crit[i].Value is ItemCriteria)
                {
                    if (where.Length > 0)
                    {
                        // The key is checked only when text precedes the group; an empty key at
                        // that point throws at tkey[0].
                        string tkey = crit[i].Key;
                        if (tkey[0] == '|')
                        {
                            where.Append(crit.db.OrSeperator);
                        }
                        else
                        {
                            where.Append(crit.db.AndSeperator);
                        }
                    }
                    where.Append("(" + genWhere((ItemCriteria)crit[i].Value) + ")");
                    continue;
                }
                where.Append(crit[i].GetSQLField(crit.db));
            }
            string fin = where.ToString();
            // Only one leading separator is trimmed, and the And separator is tested before the Or
            // separator.
            if (fin.StartsWith(crit.db.AndSeperator))
            {
                fin = fin.Substring(crit.db.AndSeperator.Length);
            }
            else if (fin.StartsWith(crit.db.OrSeperator))
            {
                fin = fin.Substring(crit.db.OrSeperator.Length);
            }
            return "(" + fin + ")";
        }
    }

    /// <summary>
    /// A list of column names that renders a GROUP BY list joined by commas and raises an event
    /// on every change made through its own methods.
    /// </summary>
    public class ItemGrouping : List<string>
    {
        private EventHandler groupingChanged;
        /// <summary>
        /// Cached GROUP BY text, rebuilt by GroupBy whenever Changed reads true.
        /// </summary>
        private string order;

        public event EventHandler ItemGroupingChanged { add { groupingChanged += value; } remove { groupingChanged -= value; } }

        public string GroupBy
        {
            get
            {
                // Columns "a" and "b" render as "a,b", and an empty list renders as an empty
                // string.
                if (Changed)
                {
                    StringBuilder impl = new StringBuilder();
                    for (int i = -1; ++i < Count; )
                    {
                        if (i > 0)
                        {
                            impl.Append(",");
                        }
                        impl.Append(this[i]);
                    }
                    order = impl.ToString();
                }
                return order;
            }
        }
        public new void Add(string column)
        {
            base.Add(column);
            Changed = true;
        }
        public new void AddRange(IEnumerable<string> collection)
        {
            base.AddRange(collection);
            Changed = true;
        }
        public new void Remove(string column)
        {
            base.Remove(column);
            Changed = true;
        }
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            Changed = true;
        }
        public new void RemoveRange(int index, int count)
        {
            base.RemoveRange(index, count);
            Changed = true;
        }
        /// <summary>
        /// Like the other mutators here, this raises the event even when nothing matched.
        /// </summary>
        public new void RemoveAll(Predicate<string> match)
        {
            base.RemoveAll(match);
            Changed = true;
        }
        public new void Insert(int index, string column)
        {
            base.Insert(index, column);
            Changed = true;
        }
        public new void InsertRange(int index, IEnumerable<string> collection)
        {
            base.InsertRange(index, collection);
            Changed = true;
        }

        private bool changed = true;
        protected bool Changed
        {
            get { return changed; }
            set
            {
                changed = value;
                if (value)
                {
                    EventHandler h = groupingChanged;
                    if (h != null)
                    {
                        h(this, new EventArgs());
                    }
                }
            }
        }
    }

    public class ItemSorting : List<ItemSort>
    {
        private EventHandler sortingChanged;
        public ItemSorting()
            : base()
        {
        }
        public event EventHandler ItemSortingChanged { add { sortingChanged += value; } remove { sortingChanged -= value; } }
        /// <summary>
        /// Hides the List indexer so that assignments raise ItemSortingChanged. Reading the old
        /// value first means an out-of-range index throws before anything is stored.
        /// </summary>
        public new ItemSort this[int index]
        {
            get
            {
                return base[index];
            }
            set
            {
                // A value for which != is false is not stored and raises no event.
                if (value != this[index])
                {
                    base[index] = value;
                    Changed = true;
                }
            }
        }
        private string orderBy;
        public string OrderBy
        {
            get
            {
                // Reads the field directly because Changed has only a setter.
                if (changed)
                {
                    StringBuilder impl = new StringBuilder();
                    bool first = true;
                    foreach (ItemSort crit in this)
                    {
                        if (!first)
                        {
                            impl.Append(",");
                        }
                        else
                            first = false;
                        impl.Append(crit.Column);
                        impl.Append(" ");
                        // Each term is the column, a space, then the string form of Direction. Two
                        // sorts render as "c1 d1,c2 d2", with no spaces around the comma.
                        impl.Append(crit.Direction);
                    }
                    orderBy = impl.ToString();
                }
                return orderBy;
            }
        }
        public new void Add(ItemSort sort)
        {
            base.Add(sort);
            Changed = true;
        }
        public void Add(string column, ItemSortDirection direction)
        {
            base.Add(new ItemSort(column, direction));
            Changed = true;
        }
        public new void AddRange(IEnumerable<ItemSort> collection)
        {
            base.AddRange(collection);
            Changed = true;
        }
        public new void Remove(ItemSort sort)
        {
            base.Remove(sort);
            Changed = true;
        }
        public new void RemoveAt(int index)
        {
            base.RemoveAt(index);
            Changed = true;
        }
        public new void RemoveRange(int index, int count)
        {
            base.RemoveRange(index, count);
            Changed = true;
        }
        public new void RemoveAll(Predicate<ItemSort> match)
        {
            base.RemoveAll(match);
            Changed = true;
        }
        public new void Insert(int index, ItemSort item)
        {
            base.Insert(index, item);
            Changed = true;
        }
        public new void InsertRange(int index, IEnumerable<ItemSort> collection)
        {
            base.InsertRange(index, collection);
            Changed = true;
        }
        private bool changed = true;
        protected bool Changed
        {
            set
            {
                changed = value;
                if (value)
                {
                    EventHandler h = sortingChanged;
                    if (h != null)
                    {
                        h(this, new EventArgs());
                    }
                }
            }
        }
    }
}
