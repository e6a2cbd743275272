/*
 * Exposes one row of the settings table as an item whose name and value map to the settingName and
 * settingValue columns, and offers COM callers a single SetValue entry that stores the value and
 * commits it at once.
 */
using System;
using FENRATRA.Data;
using FENRATRA.Items;
using System.Runtime.InteropServices;

namespace FENRATRA.Utils {
    [Guid("5B0F3A3E-7C1E-4B8B-9A55-0E2B7C9D6A11"), ComVisible(true)]
    public interface ISetting {
        void SetValue(string value);
    }

    [Guid("6C009088-C208-4107-8309-680B7CA67464"), ComVisible(true), ComDefaultInterface(typeof(ISetting))]
    public class Setting : Item, ISetting {
        public Setting(IDBAdapter db) : base(db, "settings") { }
        public Setting(IDBAdapter db, uint settingID) : base(db, "settings", settingID) { }
        public Setting( IDBAdapter db, uint settingID, ItemInfo info ) : base( db, "settings", settingID, info ) { }

        /// <summary>
        /// The cast throws if the stored name is not a string, such as DBNull.
        /// </summary>
        public override string Name { get { return (string)this["settingName"]; } set { this["settingName"] = value; } }
        public object Value { get { return this["settingValue"]; } set { this["settingValue"] = value; } }
        /// <summary>
        /// Null is stored as DBNull, and the change is written straight away.
        /// </summary>
        void ISetting.SetValue(string value) { if (value == null) Value = DBNull.Value; else Value = value; Commit(); }
    }
}
