/*
 * Shows a modal task dialog with a progress bar and a Cancel button, and fills it with progress
 * data that callers supply on each tick. Show builds the dialog, starts a stopwatch and waits for
 * the dialog's result. Each tick of the dialog raises Tick with a snapshot of done, total, state
 * and marquee mode. The handler edits that snapshot in place, and UpdateProgress copies it back,
 * redraws the bar and text, and closes the dialog once work is finished or canceled. The counters
 * done and max, together with the closed and iscanceled flags, are shared by every step of that
 * loop.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.API.Library;
using FENRATRA.UX.Controls;
using FENRATRA.Utils;
using System.Diagnostics;
using FENRATRA.UX;

namespace FENRATRA.UX {
	/// <summary>
	/// Exposes the class to COM without a generated class interface, raising its events through
	/// IProgressDialogEvents.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None), ComVisible(true),Guid("9165D015-F853-4eec-A8E1-71D5EE0F9D4E"), ComSourceInterfaces(typeof(IProgressDialogEvents))]
	public class ProgressDialog : IProgressDialogEvents {
		public event EventHandler<TickEventArgs> Tick;
		public event EventHandler Canceled;

		private string caption = string.Empty;
		private string instruction = string.Empty;
		private string footer = string.Empty;
		private string rate = string.Empty;
		private bool bytes = true;
		private bool showRemaining = true;
		private bool showRate = true;
		private ProgressAlgorithm alg;
		private bool autoclose = true;
		private bool minimizable = false;
		private bool expanded = true;
		private PromptStandardIcon footerIcon = PromptStandardIcon.None;
		/// <summary>
		/// Set only when CheckClose closes the dialog for reaching the total, so Show can tell that
		/// close apart from the user's Cancel.
		/// </summary>
		private bool autoclosed = false;

		private System.Diagnostics.Stopwatch timer = new Stopwatch();

		private Form owner;
		private TaskDialog td;

		private uint max = 1;
		private uint done = 0;
		/// <summary>
		/// Guards Close so the task dialog is closed and disposed once per Show.
		/// </summary>
		private bool closed = false;
		private bool iscanceled;

		public ProgressDialog() { }
		public ProgressDialog(string caption) { this.caption = caption; }
		public ProgressDialog(string caption, string instruction) { this.caption = caption; this.instruction = instruction; }

		public bool Minimizable { get { return minimizable; } set { minimizable = value; } }
		public string Caption { get { return caption; } set { caption = value; } }
		public string Instruction { get { return instruction; } set { instruction = value; } }
		public bool Bytes { get { return bytes; } set { bytes = value; } }
		public string Rate { get { return rate; } set { rate = value; } }
		public bool ShowRemaining { get { return showRemaining; } set { showRemaining = value; } }
		public bool ShowRate { get { return showRate; } set { showRate = value; } }
		public bool AutoClose { get { return autoclose; } set { autoclose = value; } }
		public bool AutoClosed { get { return autoclosed; } }
		public bool Expanded { get { return expanded; } set { expanded = value; } }
		public Form Owner { get { return owner; } set { owner = value; } }
		public ProgressAlgorithm Algorithm { get { return alg; } set { alg = value; } }

		/// <summary>
		/// Units per second since Show began, e.g. 500 done after 2 s gives 250. It is NaN or
		/// infinity before time has elapsed, which the IPS &gt; 0 test below rejects.
		/// </summary>
		private double IPS { get { return ((double)done) / timer.Elapsed.TotalSeconds; } }
		private string Content {
			get {
				string s = string.Empty;
				// With UX disabled the text starts with a line break, and the check below keeps a
				// second one from being added when no rate text follows.
				if (!UX.Enabled) s += Environment.NewLine;
				if (showRate) {
					if (bytes) s += "Speed: " + Language.GetFilesize(IPS) + "/s";
					else if (rate != string.Empty) s += "Speed: " + Math.Round(IPS, 2) + " " + rate + "/s";
				}
				if (showRemaining) {
					if (s != Environment.NewLine && !string.IsNullOrEmpty(s)) s += Environment.NewLine;
					string b;
					if (bytes) b = "Bytes";
					else if (!string.IsNullOrEmpty(rate)) b = rate;
					else b = "Items";
					// Marquee mode has no known total, so it shows the completed count instead of
					// the remaining one.
					if (!Marquee) {
						if (bytes) s += b + " Remaining: " + Language.GetFilesize(max - done);
						else s += b + " Remaining: " + (max - done).ToString("N0");
					} else {
						if (bytes) s += b + " Completed: " + Language.GetFilesize(done);
						else s += b + " Completed: " + done.ToString("N0");
					}
				}
				// Two line breaks set the speed and remaining lines apart from the time estimate
				// placed in front of them.
				if (showRate || showRemaining) s = Environment.NewLine + Environment.NewLine + s;
				// Estimate is the remaining units over the rate, rounded up: 1000 total, 500 done
				// at 250/s gives 2 seconds.
				if(!Marquee && done > 0 && IPS > 0)  
					return "About " + Language.GetTime(Math.Ceiling((max - done) / IPS),Language.TimeFormat.LongTime) + " remaining" + s;
				return "Calculating remaining time.." + s;
			}
		}
		private ExProgressBarState State {
			// Enum casts go by numeric value, so the two progress bar state enums must keep
			// matching values.
			get { return (ExProgressBarState)((TaskDialogProgressBar)td.Controls["progress"]).State; }
			set { ((TaskDialogProgressBar)td.Controls["progress"]).State = (TaskDialogProgressBarState)value; }
		}
		private string ExpandedContent {
			get {
				string s = string.Empty;
				if (bytes) s += "Speed: " + Language.GetFilesize(IPS) + "/s";
				else if (rate != string.Empty) s += "Speed: " + Math.Round(IPS, 2) + " " + rate + "/s";
				if (showRemaining) {
					if (s != Environment.NewLine && s != string.Empty) s += Environment.NewLine;
					string b;
					if (bytes) b = "Bytes";
					else if (rate != string.Empty) b = rate;
					else b = "Items";
					if (!Marquee) {
						if (bytes) s += b + " Remaining: " + Language.GetFilesize(max - done);
						else s += b + " Remaining: " + (max - done).ToString("N0");
					} else {
						if (bytes) s += b + " Completed: " + Language.GetFilesize(done);
						else s += b + " Completed: " + done.ToString("N0");
					}
				}
				return s;
			}
		}
		private bool Marquee { get { return ((TaskDialogProgressBar)td.Controls["progress"]).Marquee; } }

		public PromptResult Show() {
			UX.Init(); init(); timer.Start();
			PromptResult r = new PromptResult(td.Show());
			// Cancel after an automatic close is not reported as a user cancel.
			if (!autoclosed && r.StandardButton == PromptStandardButton.Cancel) { 
				EventHandler e = Canceled;
				if (e != null) e(this, new EventArgs());
			}
			return r;
		}
		public void Close() {
			if (!closed) {
				closed = true;
				if (td != null) {
					td.Close();
					td.Dispose();
				}
			}
		}

		private void init() {
			// Each Show starts open, so a dialog shown again closes by itself again.
			closed = autoclosed = false;
			// ProgressDialog_Canceled is attached on each Show.
			Canceled += ProgressDialog_Canceled;
			td = new TaskDialog();
			td.Expanded = this.expanded;
			td.StartupLocation = TaskDialogStartupLocation.CenterOwner;
			td.Caption = caption;
			td.Controls.Add(new TaskDialogProgressBar("progress"));
			td.Minimizable = minimizable;
			if (owner != null) td.Owner = owner.Handle;
			td.StandardButtons = TaskDialogStandardButtons.Cancel;
			td.Tick += onTick;
			// The first update starts at 0 of 1 in marquee mode with canceled false, which also
			// clears iscanceled left from an earlier Show.
			TickEventArgs t = new TickEventArgs(0, 1, ExProgressBarState.Normal, true, 0, false, PromptStandardIcon.None, null);
			UpdateProgress(t);
		}
		private void ProgressDialog_Canceled(object sender, EventArgs e) { iscanceled = true; }

		private bool CheckClose() {
			// Closes when auto-close applies to a determinate bar that reached its total, or
			// whenever cancel was requested.
			if ((autoclose && !Marquee && done >= max) || iscanceled) {
				if (!closed) {
					if (!iscanceled) autoclosed = true;
					Close();
				}
				return true;
			}
			return false;
		}

		private void UpdateProgress(TickEventArgs args) {
			iscanceled = args.Canceled;
			this.done = args.Done;
			this.max = args.Total;
			// Checking first keeps a closed, disposed dialog from being updated.
			if (CheckClose()) return;
			this.State = args.State;
			// When the mode changes, only the mode is switched on this tick; the bar value is
			// written on the next determinate tick.
			if (args.Marquee != Marquee) ((TaskDialogProgressBar)td.Controls["progress"]).Marquee = args.Marquee;
			else if (!args.Marquee) {
				// A total of 0 is treated as 1 to avoid dividing by zero. Otherwise the value is a
				// rounded percentage, e.g. 1 of 3 gives 33.
				if (args.Total == 0) args.Total = 1;
				((TaskDialogProgressBar)td.Controls["progress"]).Value = (int)Math.Round((args.Done * 100d) / args.Total, 0);
			}
			td.Content = Content;
			td.Instruction = instruction;
			// Checked again because this update may have left marquee mode while done already
			// equals the total.
			CheckClose();
		}
		
		private void onTick(object sender, TaskDialogTickEventArgs e) {
			// Snapshot of the current state that the Tick handler may edit before UpdateProgress
			// applies it.
			TickEventArgs a = new TickEventArgs(done, max, State, Marquee, IPS, iscanceled, footerIcon, footer);
			EventHandler<TickEventArgs> ee = Tick;
			// With no handler or after cancel, the dialog is left unchanged on this tick.
			if(ee != null && !iscanceled) {
				ee.Invoke(this, a);
				UpdateProgress(a);
			}
		}
		private void ticker() {
			while (done < max && !iscanceled && !closed) {
				TickEventArgs a = new TickEventArgs(done, max, State, Marquee, IPS, iscanceled, footerIcon, footer);
				EventHandler<TickEventArgs> ee = Tick;
				if (ee != null && !iscanceled) {
					ee.Invoke(this, a);
					UpdateProgress(a);
				}
				System.Threading.Thread.Sleep(80);
			}
		}

		private delegate void delegateUpdateProgress(TickEventArgs args);

		[ClassInterface(ClassInterfaceType.None), ComVisible(true), ComDefaultInterface(typeof(ITickEventArgs))]
		[Guid("23242788-DD57-4ce0-B1F4-DDB24689FD0D")]
		public class TickEventArgs : EventArgs, ITickEventArgs {

			/// <summary>
			/// COM sees the counts as int, so the unsigned values are cast both ways and values
			/// beyond int.MaxValue change sign.
			/// </summary>
			int ITickEventArgs.Done {get {return (int)done;} set {done = (uint)value;}}
			int ITickEventArgs.Total {get {return (int)total;} set {total = (uint)value;}}

			private bool canceled;

			private double ips;
			private uint done;
			private uint total = 1;
			private bool marquee;
			private ExProgressBarState state = ExProgressBarState.Normal;

			public TickEventArgs(uint done, uint max, ExProgressBarState state, bool marquee, double ips, bool canceled, PromptStandardIcon footerIcon, string footer) {
				this.done = done;
				this.total = max;
				this.marquee = marquee;
				this.ips = ips;
				this.state = state;
				this.canceled = canceled;
			}

			public uint Done { get { return done; } set { done = value; } }
			public uint Total { get { return total; } set { total = value; } }
			public ExProgressBarState State { get { return state; } set { state = value; } }
			public bool Marquee { get { return marquee; } set { marquee = value; } }
			public bool Canceled { get { return canceled; } set { canceled = value; } }
			public double IPS { get { return ips; } }
		}

		[Guid("09AB2991-B3F8-4f0b-8D83-FA9CAF7EE49F"), ComVisible(true)]
		public interface ITickEventArgs {
			bool Canceled { get; set; }
			ExProgressBarState State { get; set; }
			bool Marquee { get; set; }
			double IPS { get; }
			int Total { get; set; }
			int Done { get; set; }
		}
	}
}
