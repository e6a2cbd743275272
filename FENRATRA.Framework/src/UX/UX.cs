using System;
using System.Windows.Forms;
using System.Windows.API.Interop;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    /// <summary>
    /// COM-creatable front for the static UX settings. Every instance reads and writes the same
    /// static fields, so a change made through one instance applies to the whole AppDomain.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IUX))]
    [Guid("A7A8F321-DA68-4c55-8105-6D2B9D6FD174")]
    public class UX : IUX
    {
        /// <summary>
        /// Is the class allowed to show UX dialogs.
        /// </summary>
        public static bool Enabled
        {
            get { return useux; }
            set { useux = value; }
        }

        /// <summary>
        /// Is the DWM enabled.
        /// </summary>
        /// <returns>true if enabled, otherwise false.</returns>
        public static bool DwmEnabled
        {
            // The setter overrides the detected value. A later Init call made while Enabled is
            // true probes again and overwrites it.
            get { return dwmEnabled; }
            set { dwmEnabled = value; }
        }

        // Private static fields
        /// <summary>
        /// Determine if the DWM is supported and enabled.
        /// </summary> 
        private static bool dwmEnabled = false;
        /// <summary>
        /// Stores the value of Enabled.
        /// </summary>
        private static bool useux = true;
        /// <summary>
        /// Has the UX class been initialized.
        /// </summary>
        private static bool init = false;

        /// <summary>
        /// Probes only while Enabled is true; otherwise DwmEnabled keeps its earlier value. If the
        /// TaskDialogIndirect lookup fails, Enabled is turned off, but the DWM probe below still
        /// runs in that same call.
        /// </summary>
        public static void Init()
        {
            // If class isnt initialized and Ux enabled..
            if (!init && useux)
            {
                // Check if Task Dialogs are supported
                try
                {
                    // Any exception from the lookup turns Enabled off. Major version 6 and above
                    // (Vista or later) uses comctl32.
                    IntPtr ptr;

                    // >= Vista, use comctl32
                    if (Environment.OSVersion.Version.Major > 5)
                        ptr = DllVersionManager.GetNativeFunctionPointer("comctl32.dll", "TaskDialogIndirect");
                    else // < Vista, use the xtaskdlg
                        ptr = DllVersionManager.GetNativeFunctionPointer("XTaskDlg.dll", "TaskDialogIndirect");
                }
                catch (Exception)
                {
                    // disable task dialogs
                    useux = false;
                }

                // Check if dwm is enabled
                try
                {
                    // dwmapi.dll does not exist before Vista, so the call throws
                    // DllNotFoundException there and the catch reports composition as off.
                    Win32.DwmIsCompositionEnabled(ref dwmEnabled);
                }
                catch (Exception)
                {
                    dwmEnabled = false;
                }
            }
        }
        #region IUX Members

        /// <summary>
        /// Forwards to the static property, so a COM client setting this switches dialogs for every
        /// caller.
        /// </summary>
        bool IUX.Enabled
        {
            get { return UX.Enabled; }
            set { UX.Enabled = value; }
        }

        #endregion
    }
}
