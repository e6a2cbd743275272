/*
 * A database-backed collection of named settings. The string indexer reads or writes a Setting's
 * Value, and an unknown name is created and committed as a new Setting. A name-to-ID dictionary
 * maps names to item IDs. PrepareSetting waits out any load in progress, loads if needed, rebuilds
 * the dictionary and inserts missing names.
 */
using System;
using System.Collections.Generic;
using FENRATRA;
using FENRATRA.Items;
using FENRATRA.Data;
using System.Runtime.InteropServices;
using System.Threading;

namespace FENRATRA.Utils {
    [Guid("0D6C2E59-2B7A-4F5E-8C43-6A1E9F3B2D47"), ComVisible(true)]
    public interface ISettings {
    }

    [Guid("3246DB2E-64DC-4e37-BB11-10B749EA7CCE"), ComVisible(true), ComDefaultInterface(typeof(ISettings)), ClassInterface(ClassInterfaceType.None)]
    public class Settings : ItemSet<Setting>, ISettings {
        public Settings(IDBAdapter adapter)
            : base(adapter, ItemType.GetIType("settings")) {
        }

        public object this[string name] {
            get { return GetSetting(name).Value; }
            set {
                // PrepareSetting returns true when it has just created the setting with this
                // value, so only an existing setting is updated and committed here.
                if (!PrepareSetting(name, value)) {
                    this[lookup[name]].Value = value;
                    this[lookup[name]].Commit();
                }
            }
        }

        public Setting GetSetting(string name) {
            // A missing name is created with DBNull.Value as its value.
            PrepareSetting(name, DBNull.Value);
            return this[lookup[name]];
        }

        new public void Load() {
            base.Load();
        }

        public void Reload() {
            lookedup = false;
            base.Reload();
        }
        public void AReload() {
            lookedup = false;
            base.AReload();
        }

        protected bool PrepareSetting(string name, object value) {
            // Polls every 15 ms while another load is running.
            while (Loading && !Loaded)
                Thread.Sleep(15);

            if (!Loaded)
                Load();

            if (!lookup.ContainsKey(name) && !lookedup)
                LoadLookup();

            if (!lookup.ContainsKey(name)) {
                Setting s = new Setting(db);
                s.Name = name;
                s.Value = value;
                s.Commit();

                // Reloading and rebuilding the dictionary lets the new item's ID be found in
                // lookup.
                Reload();
                LoadLookup();

                return true;
            }
            return false;
        }

        Dictionary<string, uint> lookup = new Dictionary<string, uint>();
        bool lookedup = false;
        protected void LoadLookup() {
            lookup.Clear();
            // When names are duplicated, the first Setting in Values order wins.
            foreach (Setting s in Values) {
                if (!lookup.ContainsKey(s.Name))
                    lookup.Add(s.Name, s.ID);
            }
        }
    }
}
