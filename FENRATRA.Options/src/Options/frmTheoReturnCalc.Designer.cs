using System;
using System.ComponentModel;
using System.Windows.Forms;
using FENRATRA.UX.Controls;

namespace FENRATRA.Options
{
	partial class frmTheoReturnCalc
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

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

		#region Windows Form Designer generated code

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblView = new System.Windows.Forms.Label();
			this.inPuts = new System.Windows.Forms.RadioButton();
			this.inCalls = new System.Windows.Forms.RadioButton();
			this.lblShow = new System.Windows.Forms.Label();
			this.showValue = new System.Windows.Forms.RadioButton();
			this.showProfit = new System.Windows.Forms.RadioButton();
			this.showPercent = new System.Windows.Forms.RadioButton();
			this.showPanel = new System.Windows.Forms.Panel();
			this.showPeGainPrLoss = new System.Windows.Forms.RadioButton();
			this.btnGraph = new System.Windows.Forms.Button();
			this.showCurrent = new System.Windows.Forms.CheckBox();
			this.dispOption = new System.Windows.Forms.Label();
			this.graph = new FENRATRA.Options.PLGraph();
			this.returns = new FENRATRA.UX.Controls.ExListView();
			this.showPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// lblView
			// 
			this.lblView.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.lblView.Location = new System.Drawing.Point(648, 12);
			this.lblView.Name = "lblView";
			this.lblView.Size = new System.Drawing.Size(33, 12);
			this.lblView.TabIndex = 4;
			this.lblView.Text = "View:";
			// 
			// inPuts
			// 
			this.inPuts.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inPuts.AutoSize = true;
			this.inPuts.Location = new System.Drawing.Point(735, 10);
			this.inPuts.Name = "inPuts";
			this.inPuts.Size = new System.Drawing.Size(46, 17);
			this.inPuts.TabIndex = 3;
			this.inPuts.Text = "Puts";
			this.inPuts.UseVisualStyleBackColor = true;
			this.inPuts.CheckedChanged += new System.EventHandler(this.inPuts_CheckedChanged);
			// 
			// inCalls
			// 
			this.inCalls.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.inCalls.AutoSize = true;
			this.inCalls.Location = new System.Drawing.Point(684, 10);
			this.inCalls.Name = "inCalls";
			this.inCalls.Size = new System.Drawing.Size(47, 17);
			this.inCalls.TabIndex = 5;
			this.inCalls.Text = "Calls";
			this.inCalls.UseVisualStyleBackColor = true;
			this.inCalls.CheckedChanged += new System.EventHandler(this.inCalls_CheckedChanged);
			// 
			// lblShow
			// 
			this.lblShow.AutoSize = true;
			this.lblShow.Location = new System.Drawing.Point(3, 1);
			this.lblShow.Name = "lblShow";
			this.lblShow.Size = new System.Drawing.Size(37, 13);
			this.lblShow.TabIndex = 6;
			this.lblShow.Text = "Show:";
			// 
			// showValue
			// 
			this.showValue.AutoSize = true;
			this.showValue.Location = new System.Drawing.Point(198, -1);
			this.showValue.Name = "showValue";
			this.showValue.Size = new System.Drawing.Size(86, 17);
			this.showValue.TabIndex = 7;
			this.showValue.Text = "Option Value";
			this.showValue.UseVisualStyleBackColor = true;
			this.showValue.CheckedChanged += new System.EventHandler(this.showValue_CheckedChanged);
			// 
			// showProfit
			// 
			this.showProfit.AutoSize = true;
			this.showProfit.Location = new System.Drawing.Point(290, -1);
			this.showProfit.Name = "showProfit";
			this.showProfit.Size = new System.Drawing.Size(49, 17);
			this.showProfit.TabIndex = 8;
			this.showProfit.Text = "Profit";
			this.showProfit.UseVisualStyleBackColor = true;
			this.showProfit.CheckedChanged += new System.EventHandler(this.showProfit_CheckedChanged);
			// 
			// showPercent
			// 
			this.showPercent.AutoSize = true;
			this.showPercent.Location = new System.Drawing.Point(345, -1);
			this.showPercent.Name = "showPercent";
			this.showPercent.Size = new System.Drawing.Size(80, 17);
			this.showPercent.TabIndex = 9;
			this.showPercent.Text = "Percentage";
			this.showPercent.UseVisualStyleBackColor = true;
			this.showPercent.CheckedChanged += new System.EventHandler(this.showPercent_CheckedChanged);
			// 
			// showPanel
			// 
			this.showPanel.Controls.Add(this.showPeGainPrLoss);
			this.showPanel.Controls.Add(this.lblShow);
			this.showPanel.Controls.Add(this.showPercent);
			this.showPanel.Controls.Add(this.showValue);
			this.showPanel.Controls.Add(this.showProfit);
			this.showPanel.Location = new System.Drawing.Point(3, 10);
			this.showPanel.Name = "showPanel";
			this.showPanel.Size = new System.Drawing.Size(429, 17);
			this.showPanel.TabIndex = 10;
			// 
			// showPeGainPrLoss
			// 
			this.showPeGainPrLoss.AutoSize = true;
			this.showPeGainPrLoss.Checked = true;
			this.showPeGainPrLoss.Location = new System.Drawing.Point(50, -1);
			this.showPeGainPrLoss.Name = "showPeGainPrLoss";
			this.showPeGainPrLoss.Size = new System.Drawing.Size(142, 17);
			this.showPeGainPrLoss.TabIndex = 10;
			this.showPeGainPrLoss.TabStop = true;
			this.showPeGainPrLoss.Text = "Percent Gain, Profit Loss";
			this.showPeGainPrLoss.UseVisualStyleBackColor = true;
			this.showPeGainPrLoss.CheckedChanged += new System.EventHandler(this.showPeGainPrLoss_CheckedChanged);
			// 
			// btnGraph
			// 
			this.btnGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGraph.Enabled = false;
			this.btnGraph.Location = new System.Drawing.Point(548, 6);
			this.btnGraph.Name = "btnGraph";
			this.btnGraph.Size = new System.Drawing.Size(94, 23);
			this.btnGraph.TabIndex = 12;
			this.btnGraph.Text = "Show PT Chart";
			this.btnGraph.UseVisualStyleBackColor = true;
			this.btnGraph.Click += new System.EventHandler(this.btnGraph_Click);
			// 
			// showCurrent
			// 
			this.showCurrent.AutoSize = true;
			this.showCurrent.Checked = true;
			this.showCurrent.CheckState = System.Windows.Forms.CheckState.Checked;
			this.showCurrent.Location = new System.Drawing.Point(438, 10);
			this.showCurrent.Name = "showCurrent";
			this.showCurrent.Size = new System.Drawing.Size(100, 17);
			this.showCurrent.TabIndex = 13;
			this.showCurrent.Text = "Show at Mouse";
			this.showCurrent.UseVisualStyleBackColor = true;
			this.showCurrent.Visible = false;
			this.showCurrent.CheckedChanged += new System.EventHandler(this.showCurrent_CheckedChanged);
			// 
			// dispOption
			// 
			this.dispOption.Location = new System.Drawing.Point(681, 12);
			this.dispOption.Name = "dispOption";
			this.dispOption.Size = new System.Drawing.Size(100, 15);
			this.dispOption.TabIndex = 14;
			this.dispOption.Text = "asdf";
			this.dispOption.Visible = false;
			// 
			// graph
			// 
			this.graph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.graph.BackColor = System.Drawing.Color.Black;
			this.graph.Chain = null;
			this.graph.ForeColor = System.Drawing.Color.Cyan;
			this.graph.GridColor = System.Drawing.Color.FromArgb(((int)(((byte)(75)))), ((int)(((byte)(75)))), ((int)(((byte)(75)))));
			this.graph.LabelColor = System.Drawing.Color.Black;
			this.graph.Location = new System.Drawing.Point(0, 45);
			this.graph.LossLineColor = System.Drawing.Color.Red;
			this.graph.Name = "graph";
			this.graph.Quotes = null;
			this.graph.SelectedOption = null;
			this.graph.ShowAtMouse = true;
			this.graph.ShowType = FENRATRA.Options.ShowTheorheticalType.PercentGainProfitLoss;
			this.graph.Size = new System.Drawing.Size(784, 371);
			this.graph.Stock = null;
			this.graph.StrikesOut = 5;
			this.graph.TabIndex = 11;
			this.graph.Visible = false;
			// 
			// returns
			// 
			this.returns.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.returns.FullRowSelect = true;
			this.returns.GridLines = true;
			this.returns.Location = new System.Drawing.Point(0, 35);
			this.returns.Name = "returns";
			this.returns.OwnerDraw = true;
			this.returns.Size = new System.Drawing.Size(784, 381);
			this.returns.Sortable = false;
			this.returns.TabIndex = 0;
			this.returns.UseCompatibleStateImageBehavior = false;
			this.returns.View = System.Windows.Forms.View.Details;
			this.returns.ItemActivate += new System.EventHandler(this.returns_ItemActivate);
			this.returns.SelectedIndexChanged += new System.EventHandler(this.returns_SelectedIndexChanged);
			// 
			// frmTheoReturnCalc
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(784, 416);
			this.Controls.Add(this.dispOption);
			this.Controls.Add(this.showCurrent);
			this.Controls.Add(this.btnGraph);
			this.Controls.Add(this.graph);
			this.Controls.Add(this.showPanel);
			this.Controls.Add(this.lblView);
			this.Controls.Add(this.inPuts);
			this.Controls.Add(this.inCalls);
			this.Controls.Add(this.returns);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(800, 100);
			this.Name = "frmTheoReturnCalc";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "What If?";
			this.Load += new System.EventHandler(this.frmTheoReturnCalc_Load);
			this.showPanel.ResumeLayout(false);
			this.showPanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private ExListView returns;
		private Label lblView;
		private RadioButton inPuts;
		private RadioButton inCalls;
		private Label lblShow;
		private RadioButton showValue;
		private RadioButton showProfit;
		private RadioButton showPercent;
		private Panel showPanel;
		private RadioButton showPeGainPrLoss;
		private PLGraph graph;
		private Button btnGraph;
		private CheckBox showCurrent;
		private Label dispOption;
	}
}
