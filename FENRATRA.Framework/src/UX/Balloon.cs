using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;

namespace FENRATRA.UX {
    [ComVisible(true), ComDefaultInterface(typeof(IBalloon)), ComSourceInterfaces(typeof(IBalloonEvents))]
    [Guid("8430BF55-AF3D-42ca-AEFA-15F5C4B29DFA")]
    public class Balloon : IBalloon {
        public delegate void BalloonTipShownEventHandler(Balloon sender);
        public delegate void BalloonTipClosedEventHandler(Balloon sender);
        public delegate void BalloonTipClickedEventHandler(Balloon sender);

        private NotifyIcon notify;

        public event BalloonTipClickedEventHandler BalloonTipClicked;
        public event BalloonTipClosedEventHandler BalloonTipClosed;
        public event BalloonTipShownEventHandler BalloonTipShown;
        
        /// <summary>
        /// Initializes the balloon and sets up the event handlers.
        /// </summary>
        public Balloon() {
            notify = new NotifyIcon();
            notify.BalloonTipClicked += new EventHandler(notify_BalloonTipClicked);
            notify.BalloonTipClosed += new EventHandler(notify_BalloonTipClosed);
            notify.BalloonTipShown += new EventHandler(notify_BalloonTipShown);
        }

        /// <summary>
        /// The icon of the tooltip and tray icon.
        /// </summary>
        public Icon Icon {
            get {
                return notify.Icon;
            }
            set {
                notify.Icon = value;
            }
        }

        /// <summary>
        /// If the tray icon is visible or not.
        /// </summary>
        public bool Visible {
            get {
                return notify.Visible;
            }
            set {
                notify.Visible = value;
            }
        }

        /// <summary>
        /// The text of the tray icon tool tip.
        /// </summary>
        public string Text {
            get {
                return notify.Text;
            }
            set {
                notify.Text = value;
            }
        }

        /// <summary>
        /// Shows the balloon tip.
        /// </summary>
        /// <param name="timeout">The timeout in milliseconds for how long it should be shown.</param>
        /// <param name="title">The title of the balloon tip.</param>
        /// <param name="text">The text shown in the balloon and on the balloon tool tip.</param>
        /// <param name="icon">The icon beside the title that's shown in the balloon.</param>
        public void Show(int timeout, string title, string text, BalloonIcon icon) {
            notify.ShowBalloonTip(timeout, title, text, (System.Windows.Forms.ToolTipIcon)icon);
        }

        /// <summary>
        /// Sets the icon from a given path.
        /// </summary>
        /// <param name="path">The path of the location of the icon.</param>
        public void SetIcon(string path) {
            // The previous icon is replaced without being disposed.
            notify.Icon = new Icon(path);
        }

        /// <summary>
        /// Disposes of the balloon.
        /// </summary>
        public void Dispose() {
            notify.Dispose();
        }

        /// <summary>
        /// COM exceptions raised by event subscribers are swallowed so they cannot reach the
        /// message loop.
        /// </summary>
        private void notify_BalloonTipShown(object sender, EventArgs e) {
            try {
                if (BalloonTipShown != null) {
                    BalloonTipShown(this);
                }
            } catch (COMException) {
                // Just to suppress the exceptions thrown by NotifyIcon.
            }
        }

        private void notify_BalloonTipClosed(object sender, EventArgs e) {
            try {
                if (BalloonTipClosed != null) {
                    BalloonTipClosed(this);
                }
            } catch (COMException) {
                // Just to suppress the exceptions thrown by NotifyIcon.
            }
        }

        private void notify_BalloonTipClicked(object sender, EventArgs e) {
            try {
                if (BalloonTipClicked != null) {
                    BalloonTipClicked(this);
                }
            } catch (COMException) {
                // Just to suppress the exceptions thrown by NotifyIcon.
            }
        }
    }
}
