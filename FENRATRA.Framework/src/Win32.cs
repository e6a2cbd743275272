using System;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace FENRATRA
{
    /// <summary>
    /// Static fields such as NOTIFYICON_VERSION, uac and WM_TASKBARCREATED are computed at type
    /// initialisation, so the first use of Win32 already calls into user32.
    /// </summary>
    public static class Win32
    {
        /// <summary>
        /// Sequential layout keeps Left, Right, Top, Bottom in the order that native MARGINS has;
        /// DwmExtendFrameIntoClientArea depends on it. A value of -1 on every side extends the
        /// frame over the whole client area.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Margins
        {
            public int Left;
            public int Right;
            public int Top;
            public int Bottom;
        }

        #region Messages
        /// <summary>
        /// Private message ids start at WM_USER; WM_USER_TRAY is 0x401.
        /// </summary>
        public const int WM_USER = 0x400;
        public const int WM_USER_TRAY = WM_USER + 1;
        public const int WM_CLOSE = 0x10;
        /// <summary>
        /// Mouse message ids run consecutively from 0x200. Double-click messages arrive only for
        /// windows whose class has CS_DBLCLKS.
        /// </summary>
        public const int WM_MOUSEMOVE = 0x0200;
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int WM_RBUTTONDOWN = 0x0204;
        public const int WM_RBUTTONUP = 0x0205;
        public const int WM_RBUTTONDBLCLK = 0x0206;
        public const int WM_MBUTTONDOWN = 0x0207;
        public const int WM_MBUTTONUP = 0x0208;
        public const int WM_MBUTTONDBLCLK = 0x0209;
        /// <summary>
        /// Returning HTCAPTION from WM_NCHITTEST makes a client point drag the window like the
        /// title bar.
        /// </summary>
        public const int WM_NCHITTEST = 0x84;
        /// <summary>
        /// Sent at logoff or shutdown. An lParam of ENDSESSION_CLOSEAPP (1) means the application
        /// is being asked to close while the session continues.
        /// </summary>
        public const int WM_QUERYENDSESSION = 0x11;
        public const int ENDSESSION_CLOSEAPP = 0x01;

        /// <summary>
        /// File-type values for the second argument of WerRegisterFile.
        /// </summary>
        public const int WerRegFileTypeUserDocument = 1;
        public const int WerRegFileTypeOther = 2;

        /// <summary>
        /// Flags for the dwFlags argument of WerRegisterFile; they combine, for example 1 | 2 = 3.
        /// </summary>
        public const int WER_FILE_DELETE_WHEN_DONE = 0x00000001;
        public const int WER_FILE_ANONYMOUS_DATA = 0x00000002;

        public const int HTCLIENT = 1;
        public const int HTCAPTION = 2;

        /// <summary>
        /// These arrive as the lParam of a tray icon's callback message. They start at WM_USER + 2,
        /// so they never collide with WM_USER_TRAY (0x401).
        /// </summary>
        public const int NIN_BALLOONSHOW = WM_USER + 2;
        public const int NIN_BALLOONHIDE = WM_USER + 3;
        public const int NIN_BALLOONTIMEOUT = WM_USER + 4;
        public const int NIN_BALLOONUSERCLICK = WM_USER + 5;
        /// <summary>
        /// NIF values are flags, for example NIF_MESSAGE | NIF_ICON | NIF_TIP = 0x07. NIM values
        /// are single commands and are not combined.
        /// </summary>
        public const int NIF_MESSAGE = 0x01;
        public const int NIF_ICON = 0x02;
        public const int NIF_STATE = 0x08;
        public const int NIF_INFO = 0x010;
        public const int NIF_TIP = 0x004;
        public const int NIM_ADD = 0x000;
        public const int NIM_MODIFY = 0x001;
        public const int NIM_DELETE = 0x002;
        public const int NIM_SETVERSION = 0x004;
        

        /// <summary>
        /// For WM_NOTIFY, lParam points to an NMHDR.
        /// </summary>
        public const Int32 WM_NOTIFY = 0x004E;

        /// <summary>
        /// A handler that returns nonzero reports the background as already erased.
        /// </summary>
        public const Int32 WM_ERASEBKGND = 0x0014;

        /// <summary>
        /// EM_SETCUEBANNER is 0x1501. This message and BCM_SETSHIELD need version 6 common
        /// controls, which means visual styles must be enabled.
        /// </summary>
        public const uint ECM_FIRST = 0x1500;
        public const uint EM_SETCUEBANNER = ECM_FIRST + 1;
        public const uint BCM_SETSHIELD = 0x160C;
        /// <summary>
        /// PBM_SETSTATE is WM_USER + 16; wParam is an ExProgressBarState value.
        /// </summary>
        public const uint PBM_SETSTATE = WM_USER + 16;

        public const int HDF_SORTUP = 0x0400;
        public const int HDF_SORTDOWN = 0x0200;

        public const int LVN_FIRST = -100;
        public const int LVM_FIRST = 0x1000;
        /// <summary>
        /// LVM_SETSELECTEDCOLUMN = 0x1000 + 140 = 0x108C, and LVM_SETEXTENDEDLISTVIEWSTYLE =
        /// 0x1036.
        /// </summary>
        public const int LVM_SETSELECTEDCOLUMN = LVM_FIRST + 140;
        public const int LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54;
        public const int LVS_EX_FULLROWSELECT = 0x00000020;
        public const int LVN_GETEMPTYMARKUP = LVN_FIRST - 87;
        public const int LVS_EX_DOUBLEBUFFER = 0x00010000;

        /// <summary>
        /// TVM_SETEXTENDEDSTYLE is 0x112C. TVS_EX values are sent through that message (wParam
        /// holds the mask, lParam the value). TVS_NOHSCROLL is an ordinary window style.
        /// </summary>
        public const int TV_FIRST = 0x1100;
        public const int TVM_SETEXTENDEDSTYLE = TV_FIRST + 44;
        public const int TVM_GETEXTENDEDSTYLE = TV_FIRST + 45;
        public const int TVM_SETAUTOSCROLLINFO = TV_FIRST + 59;
        public const int TVS_NOHSCROLL = 0x8000;
        public const int TVS_EX_AUTOHSCROLL = 0x0020;
        public const int TVS_EX_FADEINOUTEXPANDOS = 0x0040;


        /// <summary>
        /// idFrom is pointer-sized, like native UINT_PTR. code is signed because notification codes
        /// are negative.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct NMHDR
        {
            public IntPtr hwndFrom;
            public IntPtr idFrom;
            public Int32 code;
        }

        #endregion


        #region Loading of native DLLs

        /// <summary>
        /// CharSet.Unicode marshals both strings as UTF-16.
        /// </summary>
        [DllImport("uxtheme", CharSet = CharSet.Unicode)]
        public extern static int SetWindowTheme(IntPtr hwnd, string textSubAppname, string textSubIdList);


        #endregion

        #region Native invokation (static/external methods)

        /// <summary>
        /// dwmapi.dll exists only on Vista and later; calls on older systems throw
        /// DllNotFoundException. The HRESULT is discarded because the method is declared void.
        /// </summary>
        [DllImport("dwmapi.dll")]
        public extern static void DwmExtendFrameIntoClientArea(IntPtr hwnd, ref Win32.Margins pMargins);

        [DllImport("dwmapi.dll")]
        public extern static void DwmIsCompositionEnabled(ref bool isEnabled);

        /// <summary>
        /// First method to be used by an application. With the handle produced in this first
        /// call, the calling application can later register resources to be checked for file locks.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        public static extern int RmStartSession(ref uint pSessionhandle, uint dwSessionFlags, StringBuilder strSessionKey);

        /// <summary>
        /// Register items that are to be checked for file locks. It is not necessary to provide a
        ///  full list of files to check with the first call to this function. You can add more
        /// resources to an existing session by simply invoking RmRegisterResources again
        /// with additional resources. However, at some point you have to call this function
        /// with the full list of files.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        public static extern int RmRegisterResources(uint dwSessionHandle, Int32 nFiles, String[] rgsFileNames, Int32 nApplications, RM_UNIQUE_PROCESS[] rgApplications, Int32 nServices, String[] rgsServicenames);

        /// <summary>
        /// Shuts down the processes using the resources registered with a Restart Manager session.
        /// </summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        public static extern int RmShutdown(uint dwSessionhandle, uint lActionFlags, IntPtr fnStatus);

        ///<summary>
        /// Restarts a Restart Manager session and shuts down and restarts any processes that
        /// were listed in the most recent call to the RmRegisterResources function and any
        /// processes that depend on these processes.
        ///  In RmRestart, any applications that are using the restart.exe tool are given a
        /// chance to shut down cleanly and restart later. Applications that have registered
        /// for restart are shut down and restarted in the order specified. Shut down order by
        /// critical system component: desktop window manager, shell, system services.
        ///</summary>
        [DllImport("rstrtmgr.dll", CharSet = CharSet.Auto)]
        public static extern int RmRestart(uint dwSessionHandle, uint dwRestartFlags, IntPtr fnStatus);


        /// <summary>
        /// Passing IntPtr.Zero for pwzCommandline returns the required length, in characters, in
        /// pcchSize. The HRESULT comes back as a uint.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetApplicationRestartSettings(IntPtr hProcess,IntPtr pwzCommandline,ref uint pcchSize,IntPtr pdwFlags);

        /// <summary>
        /// Registers the active instance of an application for restart.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint RegisterApplicationRestart(string pszCommandline,int dwFlags);


        /// <summary>
        /// The creation and exit times are FILETIMEs in 100-nanosecond units since 1601 UTC. The
        /// kernel and user times are durations.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern void GetProcessTimes(IntPtr hProcess,out System.Runtime.InteropServices.ComTypes.FILETIME lpCreationTime,out System.Runtime.InteropServices.ComTypes.FILETIME lpExitTime,out System.Runtime.InteropServices.ComTypes.FILETIME lpKernelTime,out System.Runtime.InteropServices.ComTypes.FILETIME lpUserTime);


        /// <summary>
        /// Opens an existing local process object.
        /// </summary>
        [DllImport("kernel32.dll",CharSet=CharSet.Auto)]
        public extern static IntPtr OpenProcess(ProcessAccess dwDesiredAccess,bool bInheritHandle,int dwProcessId);

        /// <summary>
        /// Values are flags, for example QueryInformation | Synchronize = 1049600.
        /// </summary>
        [Flags]
        public enum ProcessAccess : int
        {
            /// <summary>
            /// Combination of all possible access rights
            /// </summary>
            AllAccess = 2035711,


            /// <summary>
            /// Required to create a thread.
            /// </summary>
            CreateThread = 2,

            /// <summary>
            /// Required to duplicate a handle using DuplicateHandle.
            /// </summary>
            DuplicateHandle = 64,

            /// <summary>
            /// Required to retrieve certain information about a process, such as its token, exit code, and priority class (see OpenProcessToken).
            /// </summary>
            QueryInformation = 1024,

            /// <summary>
            /// Required to set certain information about a process, such as its priority class (see SetPriorityClass).
            /// </summary>
            SetInformation = 512,

            /// <summary>
            /// Required to terminate a process using TerminateProcess.
            /// </summary>
            Terminate = 1,

            /// <summary>
            /// Required to perform an operation on the address space of a process (see VirtualProtectEx and WriteProcessMemory).
            /// </summary>
            VMOperation = 8,

            /// <summary>
            /// Required to read memory in a process using ReadProcessMemory.
            /// </summary>
            VMRead = 16,

            /// <summary>
            /// Required to write to memory in a process using WriteProcessMemory.
            /// </summary>
            VMWrite = 32,

            /// <summary>
            /// Required to wait for the process to terminate using the wait functions.
            /// </summary>
            Synchronize = 1048576
        }


        /// <summary>
        /// Releases handles from OpenProcess. Do not pass the handle from CurrentProcHandle: it is
        /// cached and handed out again.
        /// </summary>
        [DllImport("kernel32.dll",CharSet=CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr hObject);


        [DllImport("kernel32.dll")]
        public extern static int CloseHandle(int hObject);

        /// <summary>
        /// Retrieves a handle to the specified standard device (standard input, standard output, or standard error).
        /// </summary>
        /// <param name="nStdHandle">The standard device for which to return the handle. </param>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetStdHandle(int nStdHandle);

        /// <summary>
        /// Sets the handle for the specified standard device (standard input, standard output, or standard error).
        /// </summary>
        /// <param name="nStdHandle">The standard device for which the handle is to be set.</param>
        /// <param name="hHandle">The handle for the standard device. </param>
        [DllImport("kernel32.dll")]
        public static extern Boolean SetStdHandle(UInt32 nStdHandle, IntPtr hHandle);

        /// <summary>
        /// fileType takes the WerRegFileType values and dwFlags takes the WER_FILE
        /// flags. A return of 0 is S_OK.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint WerRegisterFile(string pwzFile, int fileType, int dwFlags);


            /// <summary>
            /// Adds the specified exe name from the list of applications for which error
            /// reporting will be disabled.
            /// BY using this function, applications will be able to opt out of Windows Error Reporting
            /// if they choose to do so at installation time. 
            /// Requires UAC elivation via admin
            /// </summary>
            /// <param name="pwzExename">Name of executable</param>
            /// <param name="bAllUsers">Enable for all users?</param>
            /// <returns>1 or 3 for success, other for error code</returns>
            [DllImport("wer.dll", CharSet = CharSet.Auto, EntryPoint = "WerAddExcludedApplication")]
            public static extern uint WerAddExlcludedApplication(string pwzExename, bool bAllUsers);


            /// <summary>
            /// Removes the specified exe name from the list of applications for which error
            /// reporting will be disabled. Using this function, applications can enable error
            /// reporting based on user actions or application configurations.
            /// Requires UAC elivation truh admin
            /// </summary>
            /// <param name="pwzExename">Name of executable</param>
            /// <param name="bAllUsers">Enable for all users?</param>
            /// <returns>1 or 3 for success, other for error code</returns>
            [DllImport("wer.dll", CharSet = CharSet.Auto)]
            public static extern uint WerRemoveExcludedApplication(string pwzExename, bool bAllUsers);




            /// <summary>
            /// These overloads differ only in how wParam and lParam are marshalled. SetLastError
            /// makes Marshal.GetLastWin32Error meaningful after each call.
            /// </summary>
            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, uint msg, int wParam, int lparam);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, Int32 msg, Int32 wparam, Int32 lparam);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, UInt32 msg, UInt32 wparam, Int32 lparam);

            /// <summary>
            /// String overloads pass a pointer to a buffer, as EM_SETCUEBANNER expects for its
            /// text.
            /// </summary>
            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, UInt32 msg, int wparam, string lParam);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, Int32 msg, Int32 wparam, string lparam);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, Int32 msg, UInt32 wparam, Int32 lParam);

            /// <summary>
            /// bool marshals as a 4-byte BOOL, which is the lParam that BCM_SETSHIELD takes.
            /// </summary>
            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, UInt32 msg, int wparam, bool lparam);

            [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern int SendMessage(IntPtr hwnd, UInt32 msg, IntPtr wparam, IntPtr lparam);

            /// <summary>
            /// The same string yields the same id in every process of the session. Ids fall in
            /// 0xC000 to 0xFFFF, and 0 means failure.
            /// </summary>
            [DllImport("User32", CharSet = CharSet.Auto)]
            public static extern Int32 RegisterWindowMessage(
               String lpString);

            /// <summary>
            /// Returns true only when a WM_QUERYENDSESSION has an lParam exactly equal to
            /// ENDSESSION_CLOSEAPP. An ordinary shutdown query, with lParam 0, returns false.
            /// </summary>
            public static Boolean GetCloseRequested(Message m)
            {
                if (m.Msg == WM_QUERYENDSESSION)
                {
                    if (m.LParam.ToInt64() == ENDSESSION_CLOSEAPP)
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Index -16 selects the window style for GetWindowLong and SetWindowLong.
            /// </summary>
            public const int GWL_STYLE = -16;

            #endregion

            /// <summary>
            /// Taken from the OS major version at type initialisation, for example 5 on XP and 6 on
            /// Vista. It is a static field, not a constant, so assigning it changes it for every
            /// caller.
            /// </summary>
            public static int NOTIFYICON_VERSION = Environment.OSVersion.Version.Major;

            /// <summary>
            /// True from major version 6 on; this reflects only the OS version, not whether UAC is
            /// switched on.
            /// </summary>
            public static bool UAC
            {
                get { return uac; }
            }

            /// <summary>
            /// Explorer broadcasts this message when the taskbar restarts, and tray icons must then
            /// be added again with NIM_ADD.
            /// </summary>
            public static int WM_TASKBARCREATED = RegisterWindowMessage("TaskbarCreated");

            // Private static fields

            private static bool uac = (Environment.OSVersion.Version.Major > 5);
            /// <summary>
            /// Save this instance to save time on subsequent calls.
            /// </summary>
            private static IntPtr currenthandle = IntPtr.Zero;

            /// <summary>
            /// The process id together with its start time identifies a process even if the id is
            /// later reused. Keep the field order as a uint followed by a FILETIME for
            /// RmRegisterResources.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct RM_UNIQUE_PROCESS
            {
                private uint dwProcessId;

                private System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;

                /// <summary>
                /// Process.GetProcessById throws ArgumentException when no process has this id.
                /// Reading Handle can also throw if access is denied or the process has exited.
                /// </summary>
                public RM_UNIQUE_PROCESS(int pId)
                {

                    dwProcessId = (uint)pId;

                    //open local process
                    Process hprocess = Process.GetProcessById(pId);

                    // These receive the exit, kernel and user times, in that order, and are
                    // discarded.
                    System.Runtime.InteropServices.ComTypes.FILETIME p4;
                    System.Runtime.InteropServices.ComTypes.FILETIME p3;
                    System.Runtime.InteropServices.ComTypes.FILETIME p2;

                    //get timing for the process
                    Win32.GetProcessTimes(hprocess.Handle, out ProcessStartTime, out p4,out p3,out p2);

                    

                }
            }

            /// <summary>
            /// Get a process handle associated to the current process.
            /// </summary>
            public static IntPtr CurrentProcHandle
            {
                // Opened once with QueryInformation and kept for the life of the process. If
                // OpenProcess fails it returns IntPtr.Zero, so the next access tries again.
                get
                {
                    // If we already found our handle, just return it, search again for each access takes time
                    if (currenthandle == IntPtr.Zero)
                    {
                        // Because bInheritHandle is true, child processes started with handle
                        // inheritance receive this handle too.
                        currenthandle = OpenProcess(ProcessAccess.QueryInformation, true,
                                                Process.GetCurrentProcess().Id);
                    }

                    return currenthandle;
                }
            }

    }
}
