using FENRATRA.UX.Controls;
using System;
using System.Windows.Forms;

namespace FENRATRA.UX
{
    /// <summary>
    /// Implements a progress dialog reporting the progress of some work.
    /// </summary>
	public partial class frmProgressDialog : Form
	{
		private bool shown = false;

        private bool expanded = true;

        private string content = string.Empty;
        private string expContent = string.Empty;

        private string instruction = string.Empty;

        private string caption = string.Empty;

        private bool handled = false;

        #region Form Items

        internal Label dispInstruction;
        internal ExProgressBar progress;
        internal Button btnCancel;
        internal Label dispContent;
        internal Panel pnlExtra;

        /// <summary>
        /// Currently required by the Visual Studio Designer.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// Initializes a new instance of the frmProgressDialog class.
        /// </summary>
        public frmProgressDialog()
        {
            InitializeComponent();
        }

        #region Public Interface

        /// <summary>
        /// Gets or sets the state of whether the expanded content should be presnet.
        /// </summary>
        public bool Expanded
        {
            get { return expanded; }
            set { expanded = value; }
        }

        /// <summary>
        /// Gets or sets the title of the progress dialog.
        /// </summary>
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        /// <summary>
        /// Gets or sets the main content, briefly describing what is happening.
        /// </summary>
        public string Content
        {
            get { return content; }
            set
            {
                content = value;
                updateContent();
            }
        }

        /// <summary>
        /// Gets or sets the instruction for what the user should do.
        /// </summary>
        public string Instruction
        {
            get { return instruction; }
            set
            {
                instruction = value;
                updateInstruction();
            }
        }

        /// <summary>
        /// Gets or sets the optional expanded content, for when the user strongly wants to know what is happening.
        /// </summary>
        public string ExpandedContent
        {
            get { return expContent; }
            set { expContent = value; }
        }

        /// <summary>
        /// Shows this instance as a non-modal dialog box.
        /// </summary>
        public new void Show()
        {
            shown = true;
            base.Show();
        }

        /// <summary>
        /// Shows this instance as a dialog box
        /// </summary>
        /// <returns>The dialog result.</returns>
        public new DialogResult ShowDialog()
        {
            shown = true;
            return base.ShowDialog();
        }

        #endregion

        #region Update System

        private void updateContent()
        {
            try
            {
                // BeginInvoke runs the update on the UI thread, so Content can be set from a
                // worker thread. Before the window handle exists the update runs at once; once
                // the handle has been destroyed, BeginInvoke throws and the update is dropped.
                if (!IsHandleCreated)
                    contentUpdater();
                else
                    this.BeginInvoke((MethodInvoker)contentUpdater);
            }
            catch (InvalidOperationException) { }
        }

        private void contentUpdater()
        {
            // Caption, Expanded and ExpandedContent have no refresh of their own. They only take
            // effect the next time Content is set. An empty caption makes the title show the
            // content instead.
            if (caption != string.Empty)
            {
                this.Text = caption;
            }
            else
            {
                this.Text = content;
            }

            int height = dispContent.Height;

            if (!expanded)
            {
                dispContent.Text = content;
            }
            else
            {
                dispContent.Text = content + Environment.NewLine + expContent;
            }
            
            // dispContent auto-sizes, so the form grows or shrinks by however much the label's
            // height changed. For example, going from one 13px line to two 26px lines adds 13px to
            // the form.
            this.Height += dispContent.Height - height;

            dispContent.Visible = true;
        }

        private void updateInstruction()
        {
            try
            {
                if (!IsHandleCreated)
                    instructionUpdater();
                else
                    this.BeginInvoke((MethodInvoker)instructionUpdater);
            }
            catch (InvalidOperationException) { }
        }

        private void instructionUpdater()
        {
            dispInstruction.Text = instruction;
            dispInstruction.Visible = true;
        }

        #endregion

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            // Marks the close as a user cancel so FormClosing keeps Cancel instead of turning it
            // into OK.
            handled = true;
        }

        private void frmProgressDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!handled)
            {
                // Any close not made through the cancel button, including Close() and the
                // title-bar button, reports OK.
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
            }
        }
    }
}
