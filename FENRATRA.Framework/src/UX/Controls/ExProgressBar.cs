/*
 * Extends ProgressBar so Value and Maximum can be set as doubles, rounded to whole numbers, from
 * any thread. Off the UI thread the setters queue themselves with BeginInvoke and return at once.
 * AutoHide hides the bar while Value equals Maximum, checked on each value write and whenever
 * AutoHide changes. State sets the bar colour through PBM_SETSTATE.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace FENRATRA.UX.Controls {
	/// <summary>
	/// The progress bar states of PBM_SETSTATE: green, red and yellow.
	/// </summary>
	public enum ExProgressBarState
	{
		Normal = 1,
		Error = 2,
		Paused = 3
	}

	[ToolboxBitmap(typeof(ProgressBar))]
	public class ExProgressBar : ProgressBar
	{
		private bool autoHide;
		private ExProgressBarState state = ExProgressBarState.Normal;

		public ExProgressBar() : base()
		{
			UX.Init();
		}

		[DefaultValue(ExProgressBarState.Normal)]
		public ExProgressBarState State
		{
			get { return this.state; }
			set
			{
				// The message is sent only when the state changes and UX.Enabled is true; the
				// field is updated either way, so the getter reports the requested state even when
				// no message went out.
				if (UX.Enabled && value != this.state) {
					Win32.SendMessage(this.Handle, Win32.PBM_SETSTATE, (uint)value, 0);
				}

				this.state = value;
			}
		}

		public new ProgressBarStyle Style
		{
			get { return base.Style; }
			set { this.setBarStyle(value); }
		}

		[DefaultValue(false)]
		[Description("Determines whether or not to automatically hide itself when Value = Maximum.")]
		public bool AutoHide
		{
			get { return this.autoHide; }
			set
			{
				// Turning AutoHide on hides a full bar and shows any other; turning it off shows a
				// full bar it may have hidden.
				if (value != this.autoHide) {
					if (value) {
						if (this.Value == this.Maximum) {
							this.Visible = false;
						} else {
							this.Visible = true;
						}
					} else if (!value && this.Value == this.Maximum) {
						this.Visible = true;
					}
						
					this.autoHide = value;
				}
			}
		}

		[DefaultValue(100d)]
		public new double Maximum
		{
			get { return (double)base.Maximum; }
			// Math.Round rounds halves to even by default: 2.5 becomes 2 and 3.5 becomes 4.
			set { this.setMax((int)Math.Round(value, 0)); }
		}

		[DefaultValue(0d)]
		public new double Value
		{
			get { return (double)base.Value; }
			set { this.setValue((int)Math.Round(value, 0)); }
		}

		private void setValue(int value)
		{
			// Invoke thread safety
			if (this.InvokeRequired) {
				object[] parameters = { value };

				// BeginInvoke does not wait, so a read right after a set from another thread can
				// still see the old value; if BeginInvoke throws InvalidOperationException, such
				// as when no handle exists yet, the value is dropped silently.
				try {
					this.BeginInvoke(new delegateSetInt(this.setValue), parameters);
				} catch (InvalidOperationException) { 
				}
			} else {
				base.Value = value;
				// With AutoHide on, the bar hides exactly at Maximum and reappears for any other
				// value.
				if (this.autoHide) this.Visible = value != base.Maximum;
			}
		}

		private void setMax(int max)
		{
			// Invoke thread safety
			if (this.InvokeRequired) {
				object[] parameters = { max };

				try {
					this.BeginInvoke(new delegateSetInt(this.setMax), parameters);
				} catch (InvalidOperationException) {
				}
			} else {
				base.Maximum = max;
			}
		}

		private void setBarStyle(ProgressBarStyle style)
		{
			// Invoke thread safety
			if (this.InvokeRequired) {
				object[] parameters = { style };
				this.BeginInvoke(new delegateSetBarStyle(this.setBarStyle), parameters);
				return;
			}

			base.Style = style;
		}

		// Delegates
		private delegate void delegateSetBarStyle(ProgressBarStyle style);
		private delegate void delegateSetInt(int integer);
	}
}
