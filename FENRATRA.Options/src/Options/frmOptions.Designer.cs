namespace FENRATRA.Options
{
	internal partial class frmOptions
	{
		private System.ComponentModel.IContainer components = null;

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
			System.Windows.Forms.Label symbolLabel;
			this.tabs = new System.Windows.Forms.TabControl();
			this.inCalls = new System.Windows.Forms.RadioButton();
			this.inPuts = new System.Windows.Forms.RadioButton();
			this.lblView = new System.Windows.Forms.Label();
			this.btnTheoRetCalc = new System.Windows.Forms.Button();
			this.list = new FENRATRA.UX.Controls.ExListView();
			this.theoVal = new System.Windows.Forms.ColumnHeader();
			this.bid = new System.Windows.Forms.ColumnHeader();
			this.ask = new System.Windows.Forms.ColumnHeader();
			this.vol = new System.Windows.Forms.ColumnHeader();
			this.openint = new System.Windows.Forms.ColumnHeader();
			this.strike = new System.Windows.Forms.ColumnHeader();
			this.intrval = new System.Windows.Forms.ColumnHeader();
			this.timeval = new System.Windows.Forms.ColumnHeader();
			this.annual = new System.Windows.Forms.ColumnHeader();
			this.delta = new System.Windows.Forms.ColumnHeader();
			this.gamma = new System.Windows.Forms.ColumnHeader();
			this.theta = new System.Windows.Forms.ColumnHeader();
			this.rho = new System.Windows.Forms.ColumnHeader();
			this.vega = new System.Windows.Forms.ColumnHeader();
			this.impvol = new System.Windows.Forms.ColumnHeader();
			this.changeSymbolButton = new System.Windows.Forms.Button();
			this.inSymbol = new FENRATRA.UX.Controls.ExTextBox();
			this.dispSymbol = new System.Windows.Forms.Label();
			symbolLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// symbolLabel
			// 
			symbolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			symbolLabel.AutoSize = true;
			symbolLabel.Location = new System.Drawing.Point(547, 276);
			symbolLabel.Name = "symbolLabel";
			symbolLabel.Size = new System.Drawing.Size(89, 13);
			symbolLabel.TabIndex = 8;
			symbolLabel.Text = "Selected Symbol:";
			// 
			// tabs
			// 
			this.tabs.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.tabs.Location = new System.Drawing.Point(0, 41);
			this.tabs.Name = "tabs";
			this.tabs.SelectedIndex = 0;
			this.tabs.Size = new System.Drawing.Size(784, 223);
			this.tabs.TabIndex = 1;
			this.tabs.SelectedIndexChanged += new System.EventHandler(this.tabs_SelectedIndexChanged);
			// 
			// inCalls
			// 
			this.inCalls.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inCalls.AutoSize = true;
			this.inCalls.Checked = true;
			this.inCalls.Enabled = false;
			this.inCalls.Location = new System.Drawing.Point(675, 15);
			this.inCalls.Name = "inCalls";
			this.inCalls.Size = new System.Drawing.Size(47, 17);
			this.inCalls.TabIndex = 2;
			this.inCalls.TabStop = true;
			this.inCalls.Text = "Calls";
			this.inCalls.UseVisualStyleBackColor = true;
			this.inCalls.CheckedChanged += new System.EventHandler(this.inCalls_CheckedChanged);
			// 
			// inPuts
			// 
			this.inPuts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inPuts.AutoSize = true;
			this.inPuts.Enabled = false;
			this.inPuts.Location = new System.Drawing.Point(726, 15);
			this.inPuts.Name = "inPuts";
			this.inPuts.Size = new System.Drawing.Size(46, 17);
			this.inPuts.TabIndex = 0;
			this.inPuts.Text = "Puts";
			this.inPuts.UseVisualStyleBackColor = true;
			this.inPuts.CheckedChanged += new System.EventHandler(this.inPuts_CheckedChanged);
			// 
			// lblView
			// 
			this.lblView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblView.Location = new System.Drawing.Point(639, 17);
			this.lblView.Name = "lblView";
			this.lblView.Size = new System.Drawing.Size(33, 12);
			this.lblView.TabIndex = 0;
			this.lblView.Text = "View:";
			// 
			// btnTheoRetCalc
			// 
			this.btnTheoRetCalc.Enabled = false;
			this.btnTheoRetCalc.Location = new System.Drawing.Point(543, 12);
			this.btnTheoRetCalc.Name = "btnTheoRetCalc";
			this.btnTheoRetCalc.Size = new System.Drawing.Size(75, 23);
			this.btnTheoRetCalc.TabIndex = 3;
			this.btnTheoRetCalc.Text = "What If?";
			this.btnTheoRetCalc.UseVisualStyleBackColor = true;
			this.btnTheoRetCalc.Click += new System.EventHandler(this.btnTheoRetCalc_Click);
			// 
			// list
			// 
			this.list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
			this.list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.theoVal,
			this.bid,
			this.ask,
			this.vol,
			this.openint,
			this.strike,
			this.intrval,
			this.timeval,
			this.annual,
			this.delta,
			this.gamma,
			this.theta,
			this.rho,
			this.vega,
			this.impvol});
			this.list.FullRowSelect = true;
			this.list.GridLines = true;
			this.list.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.list.Location = new System.Drawing.Point(0, 61);
			this.list.Name = "list";
			this.list.OwnerDraw = true;
			this.list.ShowGroups = false;
			this.list.Size = new System.Drawing.Size(784, 209);
			this.list.Sortable = false;
			this.list.TabIndex = 0;
			this.list.UseCompatibleStateImageBehavior = false;
			this.list.View = System.Windows.Forms.View.Details;
			this.list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
			this.list.KeyDown += new System.Windows.Forms.KeyEventHandler(this.list_KeyDown);
			// 
			// theoVal
			// 
			this.theoVal.Text = "TheoV";
			this.theoVal.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.theoVal.Width = 54;
			// 
			// bid
			// 
			this.bid.Text = "Bid";
			this.bid.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.bid.Width = 52;
			// 
			// ask
			// 
			this.ask.Text = "Ask";
			this.ask.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ask.Width = 52;
			// 
			// vol
			// 
			this.vol.Text = "Vol";
			this.vol.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.vol.Width = 58;
			// 
			// openint
			// 
			this.openint.Text = "OpenInt";
			this.openint.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.openint.Width = 58;
			// 
			// strike
			// 
			this.strike.Text = "Strike";
			this.strike.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.strike.Width = 46;
			// 
			// intrval
			// 
			this.intrval.Text = "IntrV";
			this.intrval.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.intrval.Width = 50;
			// 
			// timeval
			// 
			this.timeval.Text = "TimeV";
			this.timeval.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.timeval.Width = 50;
			// 
			// annual
			// 
			this.annual.Text = "Annual";
			this.annual.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.annual.Width = 54;
			// 
			// delta
			// 
			this.delta.Text = "Delta";
			this.delta.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.delta.Width = 48;
			// 
			// gamma
			// 
			this.gamma.Text = "Gamma";
			this.gamma.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.gamma.Width = 50;
			// 
			// theta
			// 
			this.theta.Text = "Theta";
			this.theta.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.theta.Width = 44;
			// 
			// rho
			// 
			this.rho.Text = "Rho";
			this.rho.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.rho.Width = 44;
			// 
			// vega
			// 
			this.vega.Text = "Vega";
			this.vega.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.vega.Width = 44;
			// 
			// impvol
			// 
			this.impvol.Text = "ImpVol";
			this.impvol.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.impvol.Width = 58;
			// 
			// changeSymbolButton
			// 
			this.changeSymbolButton.Location = new System.Drawing.Point(118, 12);
			this.changeSymbolButton.Name = "changeSymbolButton";
			this.changeSymbolButton.Size = new System.Drawing.Size(42, 23);
			this.changeSymbolButton.TabIndex = 5;
			this.changeSymbolButton.Text = "View";
			this.changeSymbolButton.UseVisualStyleBackColor = true;
			this.changeSymbolButton.Click += new System.EventHandler(this.changeSymbolButton_Click);
			// 
			// inSymbol
			// 
			this.inSymbol.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
			this.inSymbol.CueBanner = "Symbol";
			this.inSymbol.Location = new System.Drawing.Point(12, 14);
			this.inSymbol.Name = "inSymbol";
			this.inSymbol.Size = new System.Drawing.Size(100, 20);
			this.inSymbol.TabIndex = 6;
			this.inSymbol.TextChanged += new System.EventHandler(this.inSymbol_TextChanged);
			// 
			// dispSymbol
			// 
			this.dispSymbol.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.dispSymbol.Location = new System.Drawing.Point(642, 276);
			this.dispSymbol.Name = "dispSymbol";
			this.dispSymbol.Size = new System.Drawing.Size(130, 13);
			this.dispSymbol.TabIndex = 7;
			// 
			// frmOptions
			// 
			this.AcceptButton = this.changeSymbolButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 295);
			this.Controls.Add(symbolLabel);
			this.Controls.Add(this.dispSymbol);
			this.Controls.Add(this.inSymbol);
			this.Controls.Add(this.changeSymbolButton);
			this.Controls.Add(this.btnTheoRetCalc);
			this.Controls.Add(this.lblView);
			this.Controls.Add(this.inPuts);
			this.Controls.Add(this.inCalls);
			this.Controls.Add(this.list);
			this.Controls.Add(this.tabs);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "frmOptions";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Loading...";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmOptions_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private FENRATRA.UX.Controls.ExListView list;
		private System.Windows.Forms.ColumnHeader theoVal;
		private System.Windows.Forms.ColumnHeader bid;
		private System.Windows.Forms.ColumnHeader ask;
		private System.Windows.Forms.ColumnHeader vol;
		private System.Windows.Forms.ColumnHeader openint;
		private System.Windows.Forms.ColumnHeader strike;
		private System.Windows.Forms.ColumnHeader intrval;
		private System.Windows.Forms.ColumnHeader timeval;
		private System.Windows.Forms.ColumnHeader annual;
		private System.Windows.Forms.ColumnHeader delta;
		private System.Windows.Forms.ColumnHeader gamma;
		private System.Windows.Forms.ColumnHeader theta;
		private System.Windows.Forms.ColumnHeader rho;
		private System.Windows.Forms.ColumnHeader vega;
		private System.Windows.Forms.ColumnHeader impvol;
		private System.Windows.Forms.TabControl tabs;
		private System.Windows.Forms.RadioButton inCalls;
		private System.Windows.Forms.RadioButton inPuts;
		private System.Windows.Forms.Label lblView;
		private System.Windows.Forms.Button btnTheoRetCalc;
		private System.Windows.Forms.Button changeSymbolButton;
		private FENRATRA.UX.Controls.ExTextBox inSymbol;
		private System.Windows.Forms.Label dispSymbol;
	}
}
