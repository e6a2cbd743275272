/*
 * Dispatch interface exposing to COM clients a Tick event with ProgressDialog.TickEventArgs and a
 * Canceled event with plain EventArgs.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("A2FADEAB-3D62-48c3-A88C-8DE71AB2E715")]
    public interface IProgressDialogEvents
    {
        event EventHandler<ProgressDialog.TickEventArgs> Tick;
        event EventHandler Canceled;
    }
}
