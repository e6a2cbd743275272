// Stand-in for the task-dialog library (System.Windows.API). Its Windows original wraps comctl32's
// TaskDialogIndirect, which does not exist here; this is a small Windows Forms replacement with only
// the members that FENRATRA.Framework calls.
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace System.Windows.API.Interop
{
    public static class DllVersionManager
    {
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);
        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string name);

        /// <summary>Looks the function up in the native library; throws when either is missing.</summary>
        public static IntPtr GetNativeFunctionPointer(string dll, string function)
        {
            IntPtr lib = dlopen(dll, 2);
            if (lib == IntPtr.Zero) throw new DllNotFoundException(dll);
            IntPtr fn = dlsym(lib, function);
            if (fn == IntPtr.Zero) throw new EntryPointNotFoundException(function);
            return fn;
        }
    }
}

namespace System.Windows.API.Library
{
    [Flags]
    public enum TaskDialogStandardButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32, Help = 64 }

    /// <summary>Same order as the flags above, so a single flag maps to its result by position.</summary>
    public enum TaskDialogResult { None, Ok, Yes, No, Cancel, Retry, Close, Help, CustomButtonClicked }

    public enum TaskDialogStartupLocation { CenterScreen, CenterOwner }

    public enum TaskDialogProgressBarState { Normal = 1, Error = 2, Paused = 3 }

    public class TaskDialogTickEventArgs : EventArgs
    {
        public TaskDialogTickEventArgs(int ticks) { Ticks = ticks; }
        public int Ticks { get; private set; }
    }

    public abstract class TaskDialogControl
    {
        protected TaskDialogControl(string name) { Name = name; }
        public string Name { get; private set; }
        internal abstract Control Control { get; }
    }

    public class TaskDialogProgressBar : TaskDialogControl
    {
        private ProgressBar bar = new ProgressBar { Width = 400, Height = 18, Maximum = 100 };

        public TaskDialogProgressBar() : this("progress") { }
        public TaskDialogProgressBar(string name) : base(name) { }

        public int Value { get { return bar.Value; } set { bar.Value = Math.Max(0, Math.Min(100, value)); } }
        public bool Marquee
        {
            get { return bar.Style == ProgressBarStyle.Marquee; }
            set { bar.Style = value ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous; }
        }
        public TaskDialogProgressBarState State
        {
            get { return state; }
            set { state = value; bar.ForeColor = value == TaskDialogProgressBarState.Error ? Color.Red : value == TaskDialogProgressBarState.Paused ? Color.Gold : SystemColors.Highlight; }
        }
        private TaskDialogProgressBarState state = TaskDialogProgressBarState.Normal;
        internal override Control Control { get { return bar; } }
    }

    /// <summary>A custom button; as a command link it is a tall button with its note under the text.</summary>
    public class TaskDialogButton : TaskDialogControl
    {
        private Button button = new Button { AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };

        public TaskDialogButton(string name, string text, string note) : base(name)
        {
            button.Text = text;
            Note = note;
        }
        public string Note { get; private set; }
        internal bool CommandLink { set { button.Text += value && !string.IsNullOrEmpty(Note) ? Environment.NewLine + Note : string.Empty; if (value) button.MinimumSize = new Size(400, 40); } }
        internal override Control Control { get { return button; } }
    }

    public class TaskDialogControlCollection : List<TaskDialogControl>
    {
        public TaskDialogControl this[string name] { get { return Find(c => c.Name == name); } }
    }

    public class TaskDialog : IDisposable
    {
        private Form form;
        private Label instruction, content, expanded;
        private Timer timer;
        private int ticks;
        private TaskDialogResult result = TaskDialogResult.Cancel;

        public TaskDialog() { Controls = new TaskDialogControlCollection(); }

        public event EventHandler<TaskDialogTickEventArgs> Tick;

        public string Caption { get; set; }
        public string Instruction { get { return instructionText; } set { instructionText = value; if (instruction != null) { instruction.Text = value; instruction.Visible = true; } } }
        public string Content { get { return contentText; } set { contentText = value; if (content != null) { content.Text = value; content.Visible = true; } } }
        private string instructionText, contentText;
        public string ExpandedText { get; set; }
        public string ExpandedControlText { get; set; }
        public string CollapsedControlText { get; set; }
        public bool Expanded { get; set; }
        public string FooterText { get; set; }
        public Icon FooterIcon { get; set; }
        public Icon Icon { get; set; }
        public string CheckBoxText { get; set; }
        public bool CheckBoxChecked { get; set; }
        public bool UseCommandLinks { get; set; }
        public bool Minimizable { get; set; }
        public IntPtr Owner { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public TaskDialogControlCollection Controls { get; private set; }
        /// <summary>The name of the custom button that closed the dialog, or null.</summary>
        public string ClickedButton { get; private set; }

        public TaskDialogResult Show()
        {
            form = new Form { Text = Caption ?? string.Empty, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = Minimizable,
                ShowInTaskbar = Owner == IntPtr.Zero, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(10) };
            form.StartPosition = StartupLocation == TaskDialogStartupLocation.CenterOwner && Owner != IntPtr.Zero ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            FlowLayoutPanel page = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, WrapContents = false, MinimumSize = new Size(360, 0) };
            form.Controls.Add(page);
            instruction = AddLabel(page, Instruction, Icon);
            instruction.Font = new Font(instruction.Font.FontFamily, 11f, FontStyle.Bold);
            instruction.ForeColor = Color.Navy;
            content = AddLabel(page, Content, null);
            foreach (TaskDialogControl c in Controls)
            {
                TaskDialogButton b = c as TaskDialogButton;
                if (b != null)
                {
                    b.CommandLink = UseCommandLinks;
                    b.Control.Click += (s, e) => { ClickedButton = b.Name; Finish(TaskDialogResult.CustomButtonClicked); };
                }
                page.Controls.Add(c.Control);
                // The first button is the default one.
                if (b != null && form.AcceptButton == null) form.AcceptButton = (IButtonControl)b.Control;
            }
            if (!string.IsNullOrEmpty(ExpandedText))
            {
                LinkLabel toggle = new LinkLabel { AutoSize = true };
                page.Controls.Add(toggle);
                expanded = AddLabel(page, ExpandedText, null);
                EventHandler show = (s, e) => { expanded.Visible = Expanded; toggle.Text = Expanded ? ExpandedControlText ?? "Hide details" : CollapsedControlText ?? "See details"; };
                toggle.LinkClicked += (s, e) => { Expanded = !Expanded; show(s, e); };
                show(null, null);
            }
            CheckBox check = null;
            if (!string.IsNullOrEmpty(CheckBoxText))
            {
                check = new CheckBox { Text = CheckBoxText, Checked = CheckBoxChecked, AutoSize = true };
                page.Controls.Add(check);
            }
            FlowLayoutPanel buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right, WrapContents = false };
            for (int i = 0; i < 7; i++)
            {
                if (((int)StandardButtons & (1 << i)) == 0) continue;
                TaskDialogResult r = (TaskDialogResult)(i + 1);
                Button b = new Button { Text = r == TaskDialogResult.Ok ? "OK" : r.ToString(), Name = r.ToString() };
                b.Click += (s, e) => Finish(r);
                buttons.Controls.Add(b);
                if (form.AcceptButton == null) form.AcceptButton = b;
            }
            if (buttons.Controls.Count > 0) page.Controls.Add(buttons);
            if (!string.IsNullOrEmpty(FooterText))
                AddLabel(page, FooterText, FooterIcon).Font = new Font(Control.DefaultFont.FontFamily, 8f);

            timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) => { EventHandler<TaskDialogTickEventArgs> h = Tick; if (h != null) h(this, new TaskDialogTickEventArgs(++ticks * 200)); };
            form.Shown += (s, e) => timer.Start();
            form.FormClosed += (s, e) => timer.Stop();
            Control owner = Owner != IntPtr.Zero ? Control.FromHandle(Owner) : null;
            form.ShowDialog(owner);
            if (check != null) CheckBoxChecked = check.Checked;
            timer.Dispose();
            form.Dispose();
            form = null;
            return result;
        }

        private Label AddLabel(FlowLayoutPanel page, string text, Icon icon)
        {
            Label l = new Label { Text = text ?? string.Empty, AutoSize = true, MaximumSize = new Size(icon != null ? 380 : 420, 0), Margin = new Padding(3, 3, 3, 8) };
            l.Visible = !string.IsNullOrEmpty(text);
            if (icon == null)
            {
                page.Controls.Add(l);
                return l;
            }
            FlowLayoutPanel row = new FlowLayoutPanel { AutoSize = true, WrapContents = false, Margin = Padding.Empty };
            row.Controls.Add(new PictureBox { Image = icon.ToBitmap(), Size = new Size(icon.Width, icon.Height), SizeMode = PictureBoxSizeMode.StretchImage });
            row.Controls.Add(l);
            page.Controls.Add(row);
            return l;
        }

        private void Finish(TaskDialogResult r)
        {
            result = r;
            form.Close();
        }

        public void Close()
        {
            if (form != null) form.Close();
        }

        public void Dispose()
        {
            if (timer != null) timer.Stop();
        }
    }
}
