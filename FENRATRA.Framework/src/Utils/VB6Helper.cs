/*
 * A COM-visible helper that creates a Settings over an adapter, commits a new Setting directly
 * without checking for an existing name, and returns a string as an object.
 */
using System;
using System.Runtime.InteropServices;
using FENRATRA;
using FENRATRA.Data;
using FENRATRA.Items;

namespace FENRATRA.Utils {
    [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDual), Guid("AD2DD7CB-30DE-4ccc-A463-2E498F66FB87")]
    public class VB6Helper {
        public Settings GetSettings(IDBAdapter adapter) {
            return new Settings(adapter);
        }

        public void AddSetting(IDBAdapter adapter, string name, object defValue) {
            Setting s = new Setting(adapter);
            s.Name = name;
            s.Value = defValue;
            s.Commit();
        }

        public object BoxString(string str) {
            return str;
        }
    };
}
