/*
 * Holds the parsed content of an update listing: an Update carries a version, date, type,
 * description and an ordered list of changes, and its XPath constructor builds each change from
 * the matching child element of changes. The collection classes wrap List and Dictionary with
 * members exposed through their COM interfaces; UpdateCollection can also look an update up by
 * version, and AdapterCollection maps names to database adapters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using FENRATRA.Utils;
using FENRATRA.Data;
using System.Management;
using System.Runtime.InteropServices;

namespace FENRATRA.Updates
{
    [ClassInterface(ClassInterfaceType.None), Guid("AAB70F6F-BFAA-466c-85DE-26D2963D71F3"),
    ComDefaultInterface(typeof(IChangeCollection))]
    public class ChangeCollection : List<Change>, IChangeCollection
    {
        public Change this[int index]
        {
            get { return base[index]; }
            set { base[index] = value; }
        }

        public int Count { get { return base.Count; } }
    }

    [ClassInterface(ClassInterfaceType.None), Guid("DC9C765E-0193-4be3-9244-56650EDEB56F"), ComDefaultInterface(typeof(IUpdate))]
    public class Update : IComparable<Update>, IUpdate
    {
        string description;
        UpdateType type;
        ChangeCollection changes;
        Version version;
        long time_t;
        public Update(Version version, ChangeCollection changes, DateTime time, UpdateType type, string description)
        {
            this.version = version;
            this.changes = changes;
            time_t = Unix.GetTimeT(time);
            this.type = type;
            this.description = description;
        }

        public Update(XPathNavigator nav)
        {
            // The date attribute is parsed as an unsigned 32-bit number, so a negative or missing
            // value throws.
            time_t = uint.Parse(nav.GetAttribute("date", string.Empty));
            version = new Version(
                int.Parse(nav.GetAttribute("major", string.Empty)),
                int.Parse(nav.GetAttribute("minor", string.Empty)),
                int.Parse(nav.GetAttribute("build", string.Empty)),
                int.Parse(nav.GetAttribute("revision", string.Empty)));
            // The type element must exist and name an UpdateType member; the description element
            // is optional and leaves description null when absent.
            var t = nav.Select("type"); t.MoveNext();
            type = (UpdateType)Enum.Parse(typeof(UpdateType), t.Current.Value);
            t = nav.Select("description"); t.MoveNext();
            if (t.Current.Name == "description")
            {
                description = t.Current.Value;
            }
            changes = new ChangeCollection();
            t = nav.Select("changes/*");
            while (t.MoveNext())
            {
                // Each child of changes becomes the change type named by its element: file, sql,
                // register or exec; elements with any other name are skipped.
                switch (t.Current.Name) {
                    case "file":
                        changes.Add(new FileChange(t.Current));
                        break;
                    case "sql":
                        changes.Add(new SQLChange(t.Current));
                        break;
                    case "register":
                        changes.Add(new RegistryChange(t.Current));
                        break;
                    case "exec":
                        changes.Add(new ExecChange(t.Current));
                        break;
                }
            }
        }

        public Version Version { get { return version; } }
        public ChangeCollection Changes { get { return changes; } }
        public DateTime Date { get { return Unix.GetDateTime(time_t); } }
        public UpdateType Type { get { return type; } }
        public string Description { get { return description; } }

        /// <summary>
        /// Orders updates by descending version so the newest sorts first: comparing 2.0 with 1.0
        /// returns -1, equal versions return 0, and a null other returns 1.
        /// </summary>
        public int CompareTo(Update other)
        {
            if (other == this) return 0;
            if (other != null && Version == other.Version) return 0;
            if (other == null || Version < other.Version) return 1;

            return -1;
        }
    }

    [ClassInterface(ClassInterfaceType.None), Guid("1AE4EE31-CFD3-4f91-B4F8-2169D413E5B7"),
    ComDefaultInterface(typeof(IUpdateCollection))]
    public class UpdateCollection : List<Update>, IUpdateCollection
    {
        public int Count { get { return base.Count; } }
        /// <summary>
        /// Total number of changes across all updates, e.g. updates with 3 and 2 changes give 5.
        /// </summary>
        public int ChangeCount { get {
            int i = 0;
            for (int b = 0; b < Count; b++)
                i += this[b].Changes.Count;
            return i;
        } }

        public Update this[int index] {
            get { return base[index]; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Linear search for the first update with an equal version; with duplicates only the first
        /// is read or replaced, and a missing version throws KeyNotFoundException.
        /// </summary>
        public Update this[Version version] {
            get {
                for (int b = 0; b < Count; b++)
                {
                    if (this[b].Version == version)
                        return this[b];
                }
                throw new KeyNotFoundException(version + " could not be found.");
            }
            set {
                for (int b = 0; b < Count; b++)
                {
                    if (this[b].Version == version)
                    {
                        this[b] = value;
                        return;
                    }
                }
                throw new KeyNotFoundException(version + " could not be found.");
            }
        }

        public void Add(Update update) { base.Add(update); }
        public bool Remove(Update update) { return base.Remove(update); }
        public void RemoveAt(int index) { base.RemoveAt(index); }
    }

    [ClassInterface(ClassInterfaceType.None), Guid("0D9FBEE0-88E5-4c01-95B1-2C6EE2BF013A"),
    ComDefaultInterface(typeof(IAdapterCollection))]
    public class AdapterCollection : Dictionary<string, IDBAdapter>, IAdapterCollection
    {
        public AdapterCollection() { }

        /// <summary>
        /// Creates a collection holding a single named adapter, sized for one entry.
        /// </summary>
        public AdapterCollection(string name, IDBAdapter adapter) : base(1)
        {
            Add(name, adapter);
        }

        public new int Count { get { return base.Count; } }

        /// <summary>
        /// Dictionary.Add throws ArgumentException for a duplicate name and ArgumentNullException
        /// for a null one.
        /// </summary>
        public void Add(string key, IDBAdapter value)
        {
            base.Add(key, value);
        }
    }
}
