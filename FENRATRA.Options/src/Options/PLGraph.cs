/*
 * Draws a profit and loss chart for one selected stock option. The vertical axis runs from zero up
 * to the Ask of an outermost quoted option near it, and the horizontal axis runs over the days
 * left to expiration. Each data or appearance setter requests a repaint. OnPaint draws nothing of
 * its own until Stock, Quotes, SelectedOption and Chain are all set. ScalePrice turns a price into
 * a y position for the grid, the labels and the curves, and DrawMousePrice reverses that mapping
 * for the cursor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using FENRATRA.Utils;

namespace FENRATRA.Options
{
	internal class PLGraph : UserControl
	{
		private Color labelColor = Color.White;
		private Pen lossLinePen = new Pen(Color.Red);
		private Pen linePen = new Pen(Color.Cyan);
		private Pen gridPen = new Pen(Color.FromArgb(255, 75, 75, 75));
		/// <summary>
		/// Passed to SurroundingOptions along with the selected option's index in its chain, to
		/// pick which strikes are plotted.
		/// </summary>
		private int strikesOut = 5;
		private ShowTheorheticalType showType;
		private bool showAtMouse = false;
		private StockOptionQuotes quotes;
		private StockOption option;
		private Stock stock;
		private StockOptionChain chain;
		private System.ComponentModel.IContainer components;

		public PLGraph()
		{
			InitializeComponent();

			// ResizeRedraw repaints on every resize, because all positions are computed from the
			// current Width and Height.
			SetStyle(ControlStyles.ResizeRedraw, true);
			ForeColor = Color.Cyan;
			BackColor = Color.Black;
		}

		[System.ComponentModel.DefaultValue(false)]
		public bool ShowAtMouse
		{
			get { return showAtMouse; }
			set
			{
				showAtMouse = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility
			(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public Stock Stock
		{
			get { return stock; }
			set
			{
				stock = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility
			(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public StockOption SelectedOption
		{
			get { return option; }
			set
			{
				option = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility
			(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public StockOptionQuotes Quotes
		{
			get { return quotes; }
			set
			{
				quotes = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DefaultValue(5)]
		public int StrikesOut
		{
			get { return strikesOut; }
			set
			{
				strikesOut = value;
				Invalidate();
			}
		}

		[System.ComponentModel.DesignerSerializationVisibility
			(System.ComponentModel.DesignerSerializationVisibility.Hidden)]
		public StockOptionChain Chain
		{
			get { return chain; }
			set
			{
				chain = value;
				Invalidate();
			}
		}

		public Color LabelColor
		{
			get { return labelColor; }
			set
			{
				labelColor = value;
				Invalidate();
			}
		}

		public Color LossLineColor
		{
			get { return lossLinePen.Color; }
			set
			{
				// A new Pen is built with the old width kept, so only the color changes.
				lossLinePen = new Pen(value, lossLinePen.Width);
				Invalidate();
			}
		}

		public Color GridColor
		{
			get { return gridPen.Color; }
			set
			{
				gridPen = new Pen(value, gridPen.Width);
				Invalidate();
			}
		}

		public ShowTheorheticalType ShowType
		{
			get { return showType; }
			set
			{
				showType = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Hides the base Invalidate so that every setter skips the repaint request while
		/// GetAnyDisposingInHierarchy reports true.
		/// </summary>
		public new void Invalidate()
		{
			if (!this.GetAnyDisposingInHierarchy())
				base.Invalidate();
		}

		protected override void OnForeColorChanged(EventArgs e)
		{
			// The decay curves are drawn with linePen, so their color follows ForeColor.
			linePen = new Pen(ForeColor);
			base.OnForeColorChanged(e);
		}

		/// <summary>
		/// Maps price 0 to Height minus one font height and max to one font height from the top.
		/// For example, with Height 226, font height 13 and max 10, there are 20 px per unit and
		/// price 5 gives 113. With font set, text is raised by half a line to 106.5, so it sits
		/// centered on the line.
		/// </summary>
		protected float ScalePrice(double price, SizeF fontsize, double max, bool font)
		{
			var y = ((Height - (fontsize.Height * 2f)) / max);
			var calc = ((max - price) * y);
			if (font && calc > 0)
				calc -= (fontsize.Height / 2f);
			return (fontsize.Height + ((float)calc));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// Repaints on every move so the ShowAtMouse label follows the cursor.
			Invalidate();
			base.OnMouseMove(e);
		}

		private static string Format(double price)
		{
			return string.Format("{0}${1:N2}", price > 0 ? string.Empty : "-", Math.Abs(price));
		}

		protected string GetLabel(ShowTheorheticalType showType, double price)
		{
			// All figures are relative to the selected option's current Ask. For example, with an
			// Ask of 2, price 3 gives a profit of 1 and 50%, while price 1 gives -1 and -50%.
			var quote = quotes[SelectedOption];
			var profitLoss = price - quote.Ask;
			var percentProfitLossGain = ((profitLoss / quote.Ask) * 100);
			switch (showType)
			{
				case ShowTheorheticalType.PercentGainProfitLoss:
					// Losses are shown in dollars and gains as a percent.
					return GetLabel(percentProfitLossGain < 0 ? ShowTheorheticalType.Profit :
						ShowTheorheticalType.ProfitPercent, price);
				case ShowTheorheticalType.ProfitPercent:
					return string.Format("{0:N1}%", percentProfitLossGain);
				case ShowTheorheticalType.Profit:
					return Format(profitLoss);
				default:
					return Format(price);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (Stock == null || Quotes == null || SelectedOption == null || Chain == null)
			{
				base.OnPaint(e);
				return;
			}
			var g = e.Graphics;
			g.Clear(BackColor);

			var labelBrush = new SolidBrush(LabelColor);
			var current = stock.Last;

			// A chain that expires today (or has expired) still spans one day.
			var days = Math.Max(1, (int)(chain.Expiration.Date.Subtract(DateTime.Today).TotalDays));
			// The bold sample sets both side margins and the row height used across the chart.
			var yFontsize = g.MeasureString(" +100.00 ",
				new Font(Font, Font.Style | FontStyle.Bold));
			var surrounding = chain[option.Type].Values.SurroundingOptions
				(strikesOut, chain[option.Type].Values.IndexOf(option)).ToList();
			var xscale = ((Width - (yFontsize.Width * 2f)) / days);

			// Starts at the first entry for calls and at the last for puts. Its Ask sets max, the
			// top of the price scale.
			var firstStockOption = SelectedOption.Type == StockOptionType.Call ? 0 : surrounding.Count - 1;
			var firstOption = surrounding[firstStockOption];
			if (!quotes.Contains(firstOption))
			{
				var i = SelectedOption.Type == StockOptionType.Call ? 1 : -1;
				// Inward from either end: up the list for calls, down it for puts.
				while (!quotes.Contains(firstOption))
					firstOption = surrounding[firstStockOption + (i > 0 ? i++ : i--)];
			}
			var max = quotes[firstOption].Ask;
			DrawGrid(g, labelBrush, days, yFontsize, max, xscale);
			// Starting far off-screen makes sure the first strike label is drawn.
			var last = -100f;
			foreach (var s in surrounding)
			{
				if (quotes.Contains(s))
				{
					var brush = new SolidBrush(ForeColor);
					// This is the selected strike minus this strike. For example, with a selected
					// strike of 50, a 45 strike shows "+5.00" and the selected one shows "0".
					var i = option.Strike - s.Strike;
					var quote = quotes[s];
					var text = i.ToString("N2");
					if (i > 0)
						text = "+" + text;
					else if (i == 0)
						text = "0";
					var ypos = ScalePrice(quote.Bid, yFontsize, max, true);
					// A label that would fall within one line of the last drawn label is skipped,
					// so labels don't overlap.
					if (Math.Abs(ypos - last) > yFontsize.Height)
					{
						g.DrawString(text, Font, brush, 0, ypos);
						last = ypos;
					}
					if (s == option)
					{
						// The loss line marks the selected option's Ask, which is what buying it
						// costs. A boxed label goes in the right margin in the inverted color.
						var lossy = ScalePrice(quote.Ask, yFontsize, max, false);
						var loss = new PointF(yFontsize.Width, lossy);
						var paused = new PointF(Width - yFontsize.Width, lossy);
						g.DrawLine(lossLinePen, loss, paused);
						g.FillRectangle(new SolidBrush(lossLinePen.Color.Invert()),
							paused.X + 1, lossy - (yFontsize.Height / 2f), yFontsize.Width - 2, yFontsize.Height);
						g.DrawString(GetLabel(ShowType, quote.Ask), Font, new SolidBrush(lossLinePen.Color),
							new PointF(paused.X + 1, lossy - (yFontsize.Height / 2f)));
					}
					// One point per day, from 0 to days inclusive. Decay values below 0.00001 are
					// plotted as zero.
					var points = new PointF[days + 1];
					for (var i2 = 0; i2 <= days; i2++)
					{
						var xpos = yFontsize.Width + (i2 * xscale);
						var val = quotes[s].Decay(current, 0, i2, days);
						val = val < 0.00001 ? 0 : val;
						points[i2] = new PointF(xpos, ScalePrice(val, yFontsize, max, false));
					}
					g.DrawCurve(linePen, points);
				}
			}
			if (ShowAtMouse)
				DrawMousePrice(g, labelBrush, yFontsize, max);
			base.OnPaint(e);
		}

		private void DrawMousePrice(Graphics g, Brush labelBrush, SizeF yFontsize, float max)
		{
			var point = PointToClient(Cursor.Position);
			// This is the inverse of ScalePrice. With Height 226, font height 13 and max 10, a
			// cursor at y 113 gives 10 - 100 × 0.05 = 5. Prices below the plot are clamped to 0.
			var mouseprice = max - ((point.Y - yFontsize.Height) *
				(max / (Height - (yFontsize.Height * 2f))));
			mouseprice = mouseprice < 0 ? 0 : mouseprice;
			var text = GetLabel(ShowType, mouseprice);
			var textsize = g.MeasureString(text, Font);
			var ypos = ScalePrice(mouseprice, yFontsize, max, true);
			g.FillRectangle(labelBrush, (Width - yFontsize.Width) + 1, ypos, yFontsize.Width - 1,
				textsize.Height);
			g.DrawString(text, Font, new SolidBrush(LabelColor.Invert()),
				(Width - yFontsize.Width) + 1, ypos);
		}

		private void DrawGrid(Graphics g, Brush labelBrush, int time, SizeF yFontsize,
			float max, float xscale)
		{
			// Ten evenly spaced price lines, with the tenth at max, are each labeled in the right
			// margin.
			var priceInc = max / 10;
			for (var i = 1; i <= 10; i++)
			{
				var ypos = ScalePrice(i * priceInc, yFontsize, max, false);
				g.DrawLine(gridPen, yFontsize.Width, ypos, Width - yFontsize.Width, ypos);
				g.DrawString(GetLabel(ShowType, i * priceInc), Font, labelBrush,
					Width - yFontsize.Width, ypos - (yFontsize.Height / 2f));
			}
			var textsize = g.MeasureString(" " + time + " ", Font);
			var availableWidthInPixels = Width - (yFontsize.Width * 2);
			// The step is chosen so day labels fit. For example, 60 days, 300 px available and 20
			// px per label allow 15 labels, giving a step of 4 and lines at 0, 4, …, 60.
			var increment = Math.Max(1, (int)Math.Ceiling(time / (availableWidthInPixels / textsize.Width)));
			for (var i = 0; i <= time; i += increment)
			{
				var xpos = yFontsize.Width + (i * xscale);
				g.DrawLine(gridPen, xpos, 0, xpos, Height - yFontsize.Height);
				g.DrawString(i.ToString(), Font, labelBrush, xpos -
					(g.MeasureString(i.ToString(), Font).Width / 2f), Height - yFontsize.Height);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleDimensions = new SizeF(6F, 13F);
			AutoScaleMode = AutoScaleMode.Font;
			DoubleBuffered = true;
			Name = "PLGraph";
			ResumeLayout(false);
		}
	}
}
