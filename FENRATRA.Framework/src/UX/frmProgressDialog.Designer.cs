using FENRATRA.UX.Controls;

namespace FENRATRA.UX
{
    /// <summary>
    /// frmProgressDialog Form Designer
    /// </summary>																				
    public partial class frmProgressDialog
	{
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
		{
            this.dispInstruction = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.dispContent = new System.Windows.Forms.Label();
            this.pnlExtra = new System.Windows.Forms.Panel();
            this.progress = new ExProgressBar();
            this.pnlExtra.SuspendLayout();
            this.SuspendLayout();
            // 
            // dispInstruction
            // 
            this.dispInstruction.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dispInstruction.Location = new System.Drawing.Point(9, 5);
            this.dispInstruction.Name = "dispInstruction";
            this.dispInstruction.Size = new System.Drawing.Size(278, 23);
            this.dispInstruction.TabIndex = 6;
            this.dispInstruction.Text = "Instruction";
            this.dispInstruction.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(212, 6);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // dispContent
            // 
            this.dispContent.AutoSize = true;
            this.dispContent.Location = new System.Drawing.Point(9, 33);
            this.dispContent.Name = "dispContent";
            this.dispContent.Size = new System.Drawing.Size(44, 13);
            this.dispContent.TabIndex = 7;
            this.dispContent.Text = "Content";
            this.dispContent.Visible = false;
            // 
            // pnlExtra
            // 
            this.pnlExtra.BackColor = System.Drawing.SystemColors.ControlLight;
            this.pnlExtra.Controls.Add(this.btnCancel);
            this.pnlExtra.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlExtra.Location = new System.Drawing.Point(0, 84);
            this.pnlExtra.Name = "pnlExtra";
            this.pnlExtra.Size = new System.Drawing.Size(299, 34);
            this.pnlExtra.TabIndex = 5;
            // 
            // progress
            // 
            this.progress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progress.Location = new System.Drawing.Point(12, 58);
            this.progress.Name = "progress";
            this.progress.Size = new System.Drawing.Size(275, 16);
            this.progress.TabIndex = 4;
            // 
            // frmProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(299, 118);
            this.Controls.Add(this.dispInstruction);
            this.Controls.Add(this.progress);
            this.Controls.Add(this.dispContent);
            this.Controls.Add(this.pnlExtra);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "frmProgressDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "frmProgressDialog";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmProgressDialog_FormClosing);
            this.pnlExtra.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
	}
}
