/*
 * Sets or deletes one registry value as an update step and can put the previous value back.
 * Execute reads the current value into prevValue before changing anything, then writes Content as
 * a string for Add or Update and checks it by reading it back, or deletes the value for Delete.
 * Rollback deletes the value when there was none before, otherwise writes prevValue back. key is a
 * full path beginning with a root key name.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Xml.XPath;

namespace FENRATRA.Updates
{
    [ClassInterface(ClassInterfaceType.None), Guid("F7ECB5DF-1F0C-4150-A5F4-6D60154FCCE8"), ComDefaultInterface(typeof(IAction))]
    public class RegistryChange : Change, IAction
    {
        object prevValue;
        string key; string name;
        RegistryAction action;

        public RegistryChange(string value, string key, string name,
            RegistryAction action) : base(value)
        {
            this.key = key;
            this.name = name;
            this.action = action;
        }

        internal RegistryChange(XPathNavigator nav) : base(nav)
        {
            key = nav.GetAttribute("key", string.Empty);
            name = nav.GetAttribute("name", string.Empty);
            action = (RegistryAction)Enum.Parse(typeof(RegistryAction), nav.GetAttribute("action", string.Empty));
        }

        public string Name { get { return name; } }
        public string Key { get { return key; } }
        public string Path { get { return key + "\\" + name; } }
        public RegistryAction Action { get { return action; } }

        public Exception ExecuteException { get; private set; }
        public Exception RollbackException { get; private set; }

        public bool Execute(object extra)
        {
            try
            {
                // Registry.GetValue throws ArgumentException when the key does not begin with a
                // valid root name; a missing key or value yields null here.
                prevValue = Registry.GetValue(key, name, null);
            }
            catch (ArgumentException ex)
            {
                ExecuteException = ex;
                return false;
            }
            switch (action)
            {
                case RegistryAction.Add:
                case RegistryAction.Update:
                    Registry.SetValue(key, name, Content, RegistryValueKind.String);
                    if ((string)Registry.GetValue(key, name, null) == Content)
                        return true;
                    return false;
                case RegistryAction.Delete:
                    return DeleteValue(key, name);
                default:
                    return false;
            }
        }

        public bool Rollback()
        {
            // A null prevValue means the value did not exist before Execute, so rollback removes
            // it.
            if (prevValue == null)
            {
                return DeleteValue(key, name);
            }
            // SetValue without a kind infers one from prevValue's runtime type, so an int is
            // written back as a DWORD.
            Registry.SetValue(key, name, prevValue);
            return object.Equals(Registry.GetValue(key, name, null), prevValue);
        }

        bool DeleteValue(string key, string name)
        {
            RegistryKey k = null;
            // Only these five root names are recognised; the first path segment is skipped below
            // because it is the root itself.
            if (key.StartsWith("HKEY_LOCAL_MACHINE"))
                k = Registry.LocalMachine;
            else if (key.StartsWith("HKEY_CURRENT_USER"))
                k = Registry.CurrentUser;
            else if (key.StartsWith("HKEY_CURRENT_CONFIG"))
                k = Registry.CurrentConfig;
            else if (key.StartsWith("HKEY_CLASSES_ROOT"))
                k = Registry.ClassesRoot;
            else if (key.StartsWith("HKEY_USERS"))
                k = Registry.Users;

            // e.g. HKEY_CURRENT_USER\Software\App splits into three parts; the loop opens Software
            // and then App for writing and returns false if either is missing.
            string[] keys = key.Split(@"\".ToCharArray());
            for (int i = 1; i < keys.Length; i++)
            {
                k = k.OpenSubKey(keys[i], true);
                if (k == null) return false;
            }
            // A value that is already gone counts as deleted.
            k.DeleteValue(name, false);
            if (k.GetValue(name) == null)
                return true;
            return false;
        }
    }
}
