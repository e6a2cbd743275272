/*
 * Keeps a Dictionary whose keys also sit in a side list in insertion order, so an entry can be
 * reached by key or by position, and enumeration yields values in that order. Every member here
 * that adds or removes an entry updates both the base dictionary and the list, which must stay in
 * step with the list length equal to Count. These members hide the base ones rather than override
 * them, so calls made through a plain Dictionary reference bypass the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace FENRATRA.Collections
{
    [Guid("7C15F2CC-5857-456d-B5A7-0AC931E6FAA2"), ClassInterface(ClassInterfaceType.None)]
    public class OrderedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Collections.Generic.IEnumerable<TValue>
    {
        /// <summary>
        /// Keys in position order; the key at index i is the entry that this[int i] reaches.
        /// </summary>
        List<TKey> order;

        public OrderedDictionary()
        {
            order = new List<TKey>();
        }

        public OrderedDictionary(int capacity)
            : base(capacity)
        {
            order = new List<TKey>(capacity);
        }

        public OrderedDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary.Count)
        {
            order = new List<TKey>(dictionary.Count);
            foreach (KeyValuePair<TKey, TValue> pair in dictionary)
            {
                Add(pair);
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                return base[key];
            }
            set
            {
                // A new key is appended to the order, while assigning to an existing key keeps its
                // position.
                if (!ContainsKey(key))
                    order.Add(key);
                base[key] = value;
            }
        }

        public TValue this[int index]
        {
            get
            {
                // Maps the position to its key, then reads through the key indexer; an index
                // outside 0..Count-1 throws from the list.
                return this[order[index]];
            }
            set
            {
                this[order[index]] = value;
            }
        }

        public void Add(KeyValuePair<TKey, TValue> pair)
        {
            Add(pair.Key, pair.Value);
        }

        public new void Add(TKey key, TValue value)
        {
            // base.Add runs first, so a duplicate key throws before the list is touched and the
            // two stay in step.
            base.Add(key, value);
            order.Add(key);
        }

        public void AddRange(KeyValuePair<TKey, TValue>[] pairs)
        {
            for (int i = 0; i < pairs.Length; i++)
            {
                Add(pairs[i]);
            }
        }

        public void Insert(int index, TKey key, TValue value)
        {
            base.Add(key, value);
            // The key goes in at position index and later keys shift up by one; an index equal to
            // Count appends.
            order.Insert(index, key);
        }

        public void Insert(int index, KeyValuePair<TKey, TValue> pair)
        {
            base.Add(pair.Key, pair.Value);
            order.Insert(index, pair.Key);
        }

        public new void Remove(TKey key)
        {
            base.Remove(key);
            // List.Remove scans the list for the key, so removal takes time proportional to Count.
            order.Remove(key);
        }

        public void RemoveAt(int index)
        {
            // The key is read from the list before its list slot is removed.
            base.Remove(order[index]);
            order.RemoveAt(index);
        }

        public new void Clear()
        {
            base.Clear();
            order.Clear();
        }

        public TKey GetKey(int index)
        {
            return order[index];
        }

        public int IndexOf(TKey key)
        {
            return order.IndexOf(key);
        }

        public TKey KeyOf(int index)
        {
            return order[index];
        }

        public new System.Collections.Generic.IEnumerator<TValue> GetEnumerator()
        {
            // Yields values, not key-value pairs, walking positions 0 to Count-1 through
            // this[int].
            for (int i = 0; i < Count; i++)
            {
                yield return this[i];
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
