/*
 * Dispatch event interface that tells COM clients a Balloon tip was shown, clicked or closed; each
 * call passes the sending Balloon.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace FENRATRA.UX
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("9D4E9188-F9DD-45ed-BE26-33CEBFA4C229")]
    public interface IBalloonEvents
    {
        void BalloonTipClicked(Balloon sender);
        void BalloonTipClosed(Balloon sender);
        void BalloonTipShown(Balloon sender);
    }
}
