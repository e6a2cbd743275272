/*
 * Extends the window frame into the client area by the given margins when desktop composition is
 * on. It paints those margin strips black and lets a mouse drag on a strip move the window as if
 * it were the caption. Margins are applied once, in OnHandleCreated. The Paint handler stores the
 * strip rectangles, which WndProc then tests through IsOnGlass.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing;

namespace FENRATRA.UX {
    public class ClientExtendedForm : Form {
        /// <summary>
        /// These rectangles are set only in the Paint handler and only for nonzero margins. Until
        /// the first paint they are empty, so IsOnGlass matches nothing.
        /// </summary>
        Rectangle top;
        Rectangle left;
        Rectangle right;
        Rectangle bottom;
        Margins margins = new Margins(0, 0, 0, 0);

        public ClientExtendedForm() {
        }

        public Margins Margins {
            get {
                return margins;
            }
            set {
                margins = value;
            }
        }

        /// <summary>
        /// Setting Margins after the handle exists changes later painting, but it does not extend
        /// the frame again or attach the Paint handler.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e) {
            UX.Init();
            if (UX.DwmEnabled) {
                Paint += new PaintEventHandler(ClientExtendedForm_Paint);
                Win32.Margins tmp = new Win32.Margins();
                tmp.Top = margins.Top;
                tmp.Left = margins.Left;
                tmp.Right = margins.Right;
                tmp.Bottom = margins.Bottom;
                Win32.DwmExtendFrameIntoClientArea(Handle, ref tmp);
            }
            base.OnHandleCreated(e);
        }

        void ClientExtendedForm_Paint(object sender, PaintEventArgs e) {
            Graphics g = e.Graphics;
            SolidBrush b = new SolidBrush(Color.Black);
            if (margins.Top != 0) {
                top = new Rectangle(0, 0, ClientSize.Width, margins.Top);
                g.FillRectangle(b, top);
            }

            if (margins.Left != 0) {
                left = new Rectangle(0, 0, margins.Left, ClientSize.Height);
                g.FillRectangle(b, left);
            }

            if (margins.Right != 0) {
                // For example, a client width of 300 and a right margin of 10 give x 290 and width
                // 10, which covers columns 290 to 299.
                right = new Rectangle(ClientSize.Width - margins.Right, 0, margins.Right, ClientSize.Height);
                g.FillRectangle(b, right);
            }

            if (margins.Bottom != 0) {
                bottom = new Rectangle(0, ClientSize.Height - margins.Bottom, ClientSize.Width, margins.Bottom);
                g.FillRectangle(b, bottom);
            }

            b.Dispose();
        }

        protected override void WndProc(ref Message m) {
            base.WndProc(ref m);
            if (m.Msg == 0x0084) {
                // Test if the default WndProc said client.
                IntPtr res = m.Result;
                if (res.ToInt32() == 1) {
                    // Test if the user is dragging the glass area.
                    if (IsOnGlass(m.LParam.ToInt32())) {
                        // Set the result as being on the caption.
                        m.Result = new IntPtr(2); 
                    }
                }
            }
        }

        private bool IsOnGlass(int lParam) {
            if (UX.DwmEnabled) {
                // lParam holds screen coordinates: x is the low 16 bits, sign-extended, and y is
                // the high 16 bits. So 0x00C8FFF6 gives x -10 and y 200 before conversion to
                // client coordinates.
                int x = lParam << 16 >> 16;
                int y = lParam >> 16;
                Point pt = PointToClient(new Point(x, y));
                if (top.Contains(pt) || left.Contains(pt) || right.Contains(pt) || bottom.Contains(pt)) {
                    return true;
                }
            }
            return false;
        }
    }
}
