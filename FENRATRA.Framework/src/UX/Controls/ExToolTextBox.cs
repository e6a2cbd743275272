/*
 * Hosts an ExTextBox in a ToolStrip and exposes it typed, so the designer serializes its
 * properties such as CueBanner.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace FENRATRA.UX.Controls {
	public class ExToolTextBox : ToolStripControlHost
	{
		public ExToolTextBox() : base(new ExTextBox()) { }

		#region Public Properties
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public ExTextBox ExTextBox
		{
			get { return (ExTextBox)Control; }
		}
		#endregion
	}
}
