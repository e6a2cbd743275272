/*
 * Turns an enum type into an ordered, read-only list of EnumValue entries and can bind that list
 * to a WinForms ComboBox. Each entry pairs a member's value with display text that
 * Language.FormatVariable builds from its name. Setting Helped rebuilds the list, the explicit
 * IList members expose it to data binding, and the two indexers find entries by value or by
 * printed name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using FENRATRA.Collections;
using FENRATRA.Utils;

namespace FENRATRA.UX {
    public class EnumHelper : System.Collections.IList, System.Collections.ICollection {
        private Type helped;
        private ComboBox box;
        private OrderedDictionary<Object, EnumValue> vals;

        public EnumHelper(Type tohelp) { Helped = tohelp; }
        public EnumHelper(Type tohelp, ComboBox box) { Helped = tohelp; Box = box; }

        public Type Helped {
            get { return helped; }
            set {
                // The list is replaced before the type is read, so a null type leaves it empty.
                vals = new OrderedDictionary<Object, EnumValue>();
                if (value != null) {
                    string[] ents = Enum.GetNames(value);
                    Array vs = Enum.GetValues(value);
                    // Enum.GetNames and Enum.GetValues return members in the same order, so index
                    // i pairs each name with its own value.
                    int i = -1;
                    while (++i < ents.Length) vals.Add(vs.GetValue(i), new EnumValue(Language.FormatVariable(ents[i]), vs.GetValue(i)));
                }
                helped = value;
            }
        }
        public EnumValue this[Object value] {
            get {
                // Object.Equals on boxed values matches only a value of the same enum type;
                // returns null when nothing matches.
                for (int i = 0; i < vals.Count; i++) if (Object.Equals(vals[i].Value, value)) return vals[i];
                return null;
            }
        }
        public EnumValue this[string value] {
            get {
                // Compares the value's ToString, which for an enum member is its name, so "Green"
                // finds the Green entry, not its display text.
                for (int i = 0; i < vals.Count; i++) if (vals[i].Value.ToString() == value) return vals[i];
                return null;
            }
        }
        public ComboBox Box {
            get { return box; }
            set {
                box = value;
                value.DisplayMember = "Display";
                value.ValueMember = "Value";
                // Binding to this object makes the ComboBox read rows through the IList members
                // below, showing Display and returning Value as SelectedValue.
                value.DataSource = this;
            }
        }
        int System.Collections.IList.Add(object value) { throw new NotSupportedException(); }
        void System.Collections.IList.Clear() { throw new NotSupportedException(); }
        /// <summary>
        /// Casts to EnumValue, so any other argument type throws InvalidCastException.
        /// </summary>
        bool System.Collections.IList.Contains(object value) { return vals.ContainsValue((EnumValue)value); }
        int System.Collections.IList.IndexOf(object value) { return vals.IndexOf(value); }
        void System.Collections.IList.Insert(int index, object value) { throw new NotSupportedException(); }
        bool System.Collections.IList.IsFixedSize { get { return false; } }
        /// <summary>
        /// Read-only: each mutating member below throws NotSupportedException.
        /// </summary>
        bool System.Collections.IList.IsReadOnly { get { return true; } }
        void System.Collections.IList.Remove(object value) { throw new NotSupportedException(); }
        void System.Collections.IList.RemoveAt(int index) { throw new NotSupportedException(); }
        object System.Collections.IList.this[int index] { get { return vals[index]; } set { throw new NotSupportedException(); } }
        void System.Collections.ICollection.CopyTo(Array array, int index) { throw new NotSupportedException(); }
        int System.Collections.ICollection.Count { get { return vals.Count; } }
        bool System.Collections.ICollection.IsSynchronized { get { return false; } }
        object System.Collections.ICollection.SyncRoot { get { return null; } }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { for (int i = 0; i < vals.Count; i++) yield return vals[i]; }
    }

    public class EnumValue {
        private Object value;
        private string display;

        public EnumValue(Object value) {
            this.value = value;
            // A null value throws NullReferenceException here.
            this.display = value.ToString();
        }
        public EnumValue(string display, Object value) {
            this.display = display;
            this.value = value;
        }

        public string Display { get { return display; } }
        public Object Value { get { return value; } }

        public override string ToString() { return display; }
    }
}
