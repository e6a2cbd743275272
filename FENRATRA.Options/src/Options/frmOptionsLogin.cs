/*
 * Lets the user enter the options provider's user name and password in a fixed modal dialog.
 * ShowDialog fills the two boxes from the settings, shows the form and copies the typed values
 * back only when the dialog closes with OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FENRATRA.Options {
	/// <summary>
	/// Asks for the options provider's user name and password, showing the stored ones; OK writes
	/// both back to the user's settings.
	/// </summary>
	internal class frmOptionsLogin : Form {
		private readonly TextBox user = new TextBox { Location = new Point(100, 20), Width = 180 };
		private readonly TextBox password = new TextBox { Location = new Point(100, 52), Width = 180, UseSystemPasswordChar = true };

		public frmOptionsLogin() {
			Text = "Options Login";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(300, 130);
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(124, 90) };
			Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(205, 90) };
			Controls.AddRange(new Control[] {
				new Label { Text = "User name:", Location = new Point(12, 23), AutoSize = true }, user,
				new Label { Text = "Password:", Location = new Point(12, 55), AutoSize = true }, password, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public DialogResult ShowDialog(IntPtr owner, Utils.Settings settings) {
			// A missing setting or a non-string value shows as an empty box.
			user.Text = settings["optionsUser"] as String ?? String.Empty;
			password.Text = settings["optionsPassword"] as String ?? String.Empty;
			// A zero handle shows the dialog with no owner; any other handle is wrapped so the
			// form can be modal to that native window.
			DialogResult result = ShowDialog(owner == IntPtr.Zero ? null : new UX.WindowHandle(owner));
			// Cancel, Escape or closing the window leaves both settings unchanged.
			if(result == DialogResult.OK) {
				settings["optionsUser"] = user.Text;
				settings["optionsPassword"] = password.Text;
			}
			return result;
		}
	}
}
