/*
 * A button that defaults to the system flat style and can show the elevation shield by sending a
 * window message.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace FENRATRA.UX.Controls {
    [System.Drawing.ToolboxBitmap(typeof(Button))]
    public class ExButton : Button {
        public ExButton() {
            FlatStyle = FlatStyle.System;
        }

        bool shield = false;

        [Description("Shows the Vista permission elevation shield.")]
        [DefaultValue(false)]
        public bool ShowShield {
            get { return shield; }
            set {
                // Reading Handle creates the window if needed. The message is sent only when the
                // value changes, so the field mirrors the last state sent.
                if (value != shield) {
                    Win32.SendMessage(Handle, 0x160C, IntPtr.Zero, (IntPtr)(value ? 1 : 0));
                    shield = value;
                }
            }
        }

        [DefaultValue(typeof(FlatStyle), "System")]
        public new FlatStyle FlatStyle {
            get {
                return base.FlatStyle;
            }
            set {
                base.FlatStyle = value;
            }
        }

    }
}
