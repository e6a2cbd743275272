/*
 * A combo box that shows a cue banner through a window message. The banner is resent whenever
 * CueBanner is set and whenever the selection, selected value or drop-down style changes, before
 * the base handlers run.
 */
using System;
using System.Windows.Forms;

namespace FENRATRA.UX.Controls {
    [System.Drawing.ToolboxBitmap( typeof(ComboBox))]
    public class ExComboBox : ComboBox {
        public ExComboBox() {
        }

        string cueBanner = String.Empty;
        public string CueBanner {
            get { return cueBanner; }
            set {
                cueBanner = value;
                UpdateCue();
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e) {
            UpdateCue();
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnSelectedValueChanged(EventArgs e) {
            UpdateCue();
            base.OnSelectedValueChanged(e);
        }

        protected override void OnDropDownStyleChanged(EventArgs e) {
            UpdateCue();
            base.OnDropDownStyleChanged(e);
        }

        void UpdateCue() {
            // Reading Handle creates the window if it does not exist yet, so setting CueBanner
            // early forces handle creation.
            Win32.SendMessage(Handle, 0x1703, 0, cueBanner);
        }
    }
}
