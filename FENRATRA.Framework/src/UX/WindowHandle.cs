/*
 * Wraps a native window handle as an IWin32Window; COM clients build one from an IntPtr through
 * the explicitly implemented GetHandle.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    [ComVisible(true)]
    [Guid("25A0154E-242F-4dae-926C-C751BC6C98E7")]
    [ComDefaultInterface(typeof(IWindowHandle))]
    public class WindowHandle : IWin32Window, IWindowHandle
    {
        private IntPtr hwnd;

        /// <summary>
        /// Leaves hwnd at IntPtr.Zero, which Handle then returns, because the type has no setter.
        /// </summary>
        public WindowHandle() { }

        public WindowHandle(IntPtr hwnd)
        {
            this.hwnd = hwnd;
        }

        public IntPtr Handle
        {
            get { return hwnd; }
        }
        #region IWindowHandle Members

        WindowHandle IWindowHandle.GetHandle(IntPtr hwnd)
        {
            return new WindowHandle(hwnd);
        }

        #endregion
    }
}
