// Stand-in for the pieces of the Windows API Code Pack that BC4Helper calls (CoreHelpers.RunningOnWin7,
// HRESULT, WindowProperties.SetWindowProperty and the System.AppUserModel property keys). No registry
// serves the Code Pack, and the window properties it sets are the Windows 7 taskbar's.
using System;
using System.Collections.Generic;

namespace MS.WindowsAPICodePack.Internal
{
    public static class CoreHelpers
    {
        /// <summary>True on Windows 7 (NT 6.1) or later only.</summary>
        public static bool RunningOnWin7
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1); }
        }
    }

    public enum HRESULT : uint
    {
        S_OK = 0,
        S_FALSE = 1,
        E_FAIL = 0x80004005
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public struct PropertyKey
    {
        public PropertyKey(Guid formatId, int propertyId) { FormatId = formatId; PropertyId = propertyId; }
        public Guid FormatId;
        public int PropertyId;
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static class AppUserModel
            {
                private static readonly Guid format = new Guid("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3");
                public static PropertyKey RelaunchCommand { get { return new PropertyKey(format, 2); } }
                public static PropertyKey RelaunchDisplayNameResource { get { return new PropertyKey(format, 4); } }
                public static PropertyKey ID { get { return new PropertyKey(format, 5); } }
            }
        }
    }

    public static class WindowProperties
    {
        private static readonly Dictionary<KeyValuePair<IntPtr, PropertyKey>, string> values = new Dictionary<KeyValuePair<IntPtr, PropertyKey>, string>();

        /// <summary>Keeps the value for the window; there is no shell property store here.</summary>
        public static void SetWindowProperty(IntPtr hwnd, PropertyKey key, string value)
        {
            values[new KeyValuePair<IntPtr, PropertyKey>(hwnd, key)] = value;
        }
    }
}
