/*
 * Adds a CueBanner property that passes its text to the native edit control as the cue banner
 * through EM_SETCUEBANNER.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace FENRATRA.UX.Controls {
	[ToolboxBitmap(typeof(TextBox))]
	public class ExTextBox : TextBox
	{
		private string cuebanner = string.Empty;

		#region Public Properties
		public string CueBanner
		{
			get { return this.cuebanner; }
			set { this.cuebanner = value; this.UpdateCue(); }
		}
		#endregion

		#region Overrides
		protected override void OnMultilineChanged(EventArgs e)
		{
			this.UpdateCue();
			base.OnMultilineChanged(e);
		}
		#endregion

		#region Private Methods
		private void UpdateCue()
		{
			// Reading Handle creates the window if needed, so setting CueBanner before display
			// forces handle creation; the message is sent again when Multiline changes.
			Win32.SendMessage(this.Handle, Win32.EM_SETCUEBANNER, 0, this.cuebanner);
		}
		#endregion
	}
}
