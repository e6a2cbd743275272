/*
 * Builds a what-if grid for one option chain. Each row is a quoted call or put strike, and the
 * side columns show, for strike offsets around the at-the-money strike, a value, profit or
 * percentage computed from the quote at a shifted strike against the row's ask. Changing the
 * option type, display type or projection width goes through property setters that call Setup,
 * which clears the list and rebuilds its columns and then its rows while keeping the selected
 * option. SetupColumns must run before FillRows because it sets the atm field that row building
 * compares against. A single selected row can be swapped for the PLGraph chart and back.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FENRATRA.UX.Controls;

namespace FENRATRA.Options
{
	internal partial class frmTheoReturnCalc : Form
	{
		/// <summary>
		/// Number of strike columns on each side of the at-the-money strike, mirrored to
		/// graph.StrikesOut.
		/// </summary>
		int projectionWidth = 5;
		/// <summary>
		/// Row index to scroll to after a rebuild, or -1 when the at-the-money option got no row.
		/// </summary>
		int center;
		StockOption atm;
		/// <summary>
		/// Starts as Both, so the constructor's first radio selection always differs from it and
		/// triggers the first Setup.
		/// </summary>
		StockOptionType type = StockOptionType.Both;
		ShowTheorheticalType showtype;

		public frmTheoReturnCalc(StockOptionType type, Stock stock, StockOptionChain chain, StockOptionQuotes quotes)
		{
			InitializeComponent();

			// Stock must be assigned before the radio button below is checked, because checking it
			// fires its handler, which sets Type and runs Setup, and Setup returns early while
			// Stock is null. Any type other than Call checks the puts button.
			Chain = chain;
			Stock = stock.Clone();
			Quotes = quotes;

			(type == StockOptionType.Call ? inCalls : inPuts).Checked = true;
			
			Text = string.Format("{0} - {1} - {2} - What If?", Stock.Symbol, Stock.Last, Chain.Expiration.ToShortDateString());
		}

		public frmTheoReturnCalc(Stock stock, StockOptionChain chain, StockOptionQuotes quotes) :
			this(StockOptionType.Call, stock, chain, quotes) { }

		public Font DecayChartLabelFont
		{
			get { return graph.Font; }
			set { graph.Font = value; }
		}

		public Color DecayChartLabelColor
		{
			get { return graph.LabelColor; }
			set { graph.LabelColor = value; }
		}

		public Color DecayChartBackColor
		{
			get { return graph.BackColor; }
			set { graph.BackColor = value; }
		}

		public Color DecayChartLineColor
		{
			get { return graph.ForeColor; }
			set { graph.ForeColor = value; }
		}

		public Color DecayChartLossLineColor
		{
			get { return graph.LossLineColor; }
			set { graph.LossLineColor = value; }
		}

		public Color DecayChartGridColor
		{
			get { return graph.GridColor; }
			set { graph.GridColor = value; }
		}

		public Stock Stock { get; private set; }

		public StockOptionChain Chain { get; private set; }
		
		public StockOptionQuotes Quotes { get; private set; }

		public int ProjectionWidth
		{
			get { return projectionWidth; }
			set
			{
				// Setting the same width does nothing; a new width resizes the chart and rebuilds
				// the grid.
				if (value == projectionWidth)
					return;

				projectionWidth = value;
				graph.StrikesOut = value;

				Setup();
			}
		}

		protected StockOptionType Type
		{
			get { return type; }
			set
			{
				if (value == type)
					return;

				type = value;

				Setup();
			}
		}

		protected ShowTheorheticalType ShowType
		{
			get { return showtype; }
			set
			{
				if (value == showtype)
					return;

				showtype = value;
				graph.ShowType = value;

				Setup();
			}
		}

		protected StockOptionCollection Options
		{
			// Any Type other than Call, Both included, reads the puts.
			get { return (Type == StockOptionType.Call ? Chain.Calls : Chain.Puts); }
		}

		protected StockOption SelectedOption
		{
			get
			{
				// Null unless exactly one row is selected.
				if (returns.SelectedItems.Count != 1)
					return null;

				return returns.SelectedItems[0].Tag as StockOption;
			}
		}

		private void Setup()
		{
			if (Stock == null)
				return;

			// The selection is captured first because Clear drops both items and columns; the same
			// option is then found again by reference among the new rows.
			StockOption option = null;

			if (returns.SelectedItems.Count == 1)
				option = returns.SelectedItems[0].Tag as StockOption;

			returns.BeginUpdate();

			returns.SelectedItems.Clear();
			returns.Clear();
			
			SetupColumns();
			center = FillRows();

			if (option != null)
			{
				for (int i = 0; i < returns.Items.Count; i++)
				{
					StockOption o = returns.Items[i].Tag as StockOption;

					if (o == option)
					{
						returns.SelectedIndices.Add(i);
						break;
					}
				}
			}

			returns.EndUpdate();

			if (center != -1)
				returns.EnsureVisible(center);

		}

		private void SetupColumns()
		{
			int atmIndex;
			// With strikes 40, 45, 50, 55 and 60, an ATM at index 2 and width 5, the columns are
			// named -10, -5, the four fixed columns, then 5 and 10. Each name is the offset from
			// the ATM strike, and the header text is the formatted offset.
			atm = Options.Values.ATM(Stock.Last, out atmIndex);

			int first = atmIndex - ProjectionWidth;

			// Clamps so that fewer left-side columns appear near the low end of the chain.
			first = first < 0 ? 0 : first;

			float atmPrice = Options.Values[atmIndex].Strike;

			for (int i = first; i < atmIndex; i++)
			{
				float value = Options.Values[i].Strike - atmPrice;
				
				returns.Columns.Add(value.ToString(), Format(value));
			}

			returns.Columns.Add("expiration", "Expiration");
			returns.Columns.Add("bid", "Bid");
			returns.Columns.Add("strike", "Strike");
			returns.Columns.Add("ask", "Ask");

			// The right side is cut off at the end of the chain.
			for (int i = atmIndex + 1; (i <= atmIndex + ProjectionWidth) && (i < Options.Values.Count); i++)
			{
				float value = Options.Values[i].Strike - atmPrice;

				returns.Columns.Add(value.ToString(), Format(value));
			}
		}

		private int FillRows()
		{
			int atmIndex = -1;

			foreach(StockOption option in Options.Values)
			{
				StockOptionQuote quote;

				// Strikes with no quote for the current type get no row.
				if (!Quotes[Type].TryGetValue(option.Strike, out quote))
					continue;

				// This filter also keeps quote.Ask at least 0.05, so the percentage in
				// GetShowLabel never divides by zero.
				if ((quote.Ask < 0.05) || (quote.Bid < 0.05))
					continue;

				int index = returns.Items.Add(CreateLI(option, quote)).Index;

				if (option == atm)
					atmIndex = index;
			}

			// Moves the scroll target up to 7 rows past the ATM. With 20 rows and the ATM at index
			// 5, 14 rows remain, so center becomes 12.
			if ((atmIndex != -1) && (returns.Items.Count > atmIndex))
				atmIndex += Trim(returns.Items.Count - 1 - atmIndex, 7);

			return atmIndex;
		}

		static int Trim(int i, int max)
		{
			// Returns the smaller of i and max.
			if (i <= max)
				return i;

			return max;
		}
		
		private ListViewItem CreateLI(StockOption option, StockOptionQuote quote)
		{
			ListViewItem li = new ListViewItem();

			li.Tag = option;

			if (atm == option)
			{
				li.BackColor = Color.Silver;
				li.Font = new Font(li.Font, FontStyle.Bold);
			}

			// Columns are visited in order, so the first one becomes the item text through
			// AddOrLabel and the rest become subitems.
			foreach (ColumnHeader header in returns.Columns)
			{
				float strike;

				// Offset columns have numeric names; the fixed columns do not parse, so they fall
				// to the switch below.
				if (float.TryParse(header.Name, out strike))
				{
					// For a row at strike 55 under column "-5", the quote is looked up at strike
					// 60; when no quote exists there, "--" is shown.
					float diffStrike = (option.Strike - strike);

					StockOptionQuote diffQuote;

					if (Quotes[Type].TryGetValue(diffStrike, out diffQuote))
						AddOrLabel(option, li, header, GetShowLabel(ShowType, diffQuote, quote));
					else
						AddOrLabel(option, li, header, "--");
				}
				else
				{
					switch (header.Name)
					{
						case "expiration":
							double ending;

							// In the money, the loss is the ask less what quote.Ending returns at
							// the last price. Out of the money, the whole ask is shown as lost.
							if (option.InTheMoney(this.Stock.Last))
								ending = -(quote.Ask - quote.Ending(Stock.Last, 0));
							else
								ending = -quote.Ask;
							
							AddOrLabel(option, li, header, Format(ending));
							break;
						case "bid":
							AddOrLabel(option, li, header, quote.Bid.ToString("N2"));
							break;
						case "strike":
							AddOrLabel(option, li, header, option.Strike.ToString());
							break;
						case "ask":
							AddOrLabel(option, li, header, quote.Ask.ToString("N2"));
							break;

					}
				}
			}

			return li;
		}

		private void inPuts_CheckedChanged(object sender, EventArgs e)
		{
			if (inPuts.Checked)
				Type = StockOptionType.Put;
		}

		private void inCalls_CheckedChanged(object sender, EventArgs e)
		{
			if (inCalls.Checked)
				Type = StockOptionType.Call;
		}

		private void showValue_CheckedChanged(object sender, EventArgs e)
		{
			if (showValue.Checked)
				ShowType = ShowTheorheticalType.Value;
		}

		private void showProfit_CheckedChanged(object sender, EventArgs e)
		{
			if (showProfit.Checked)
				ShowType = ShowTheorheticalType.Profit;
		}

		private void showPercent_CheckedChanged(object sender, EventArgs e)
		{
			if (showPercent.Checked)
				ShowType = ShowTheorheticalType.ProfitPercent;
		}

		private void showPeGainPrLoss_CheckedChanged(object sender, EventArgs e)
		{
			if (showPeGainPrLoss.Checked)
				ShowType = ShowTheorheticalType.PercentGainProfitLoss;
		}

		static string Format(float price)
		{
			return Format((double)price);
		}

		static string Format(double price)
		{
			// The sign is written before the dollar sign, so -1.5 shows as "-$1.50".
			return string.Format("{0}${1:N2}", (price < 0) ? "-" : string.Empty, Math.Abs(price));
		}

		static string GetShowLabel(ShowTheorheticalType showType, StockOptionQuote diffQuote, StockOptionQuote quote)
		{
			// With a row ask of 2.00 and a bid of 3.00 at the shifted strike, profit is 1.00 and
			// the percentage is 50.0%.
			float price = diffQuote.Ask;
			float profit = (diffQuote.Bid - quote.Ask);
			float profitPercent = (profit / quote.Ask) * 100;

			switch (showType)
			{
				case ShowTheorheticalType.PercentGainProfitLoss:
					// Losses are shown in dollars and gains as a percentage: a shifted bid of 1.50
					// in the example above shows "-$0.50".
					return GetShowLabel((profitPercent < 0 ? ShowTheorheticalType.Profit : ShowTheorheticalType.ProfitPercent), diffQuote, quote);
				case ShowTheorheticalType.ProfitPercent:
					return string.Format("{0:N1}%", profitPercent);
				case ShowTheorheticalType.Profit:
					return Format(profit);
				default:
					return string.Format("{0:N2}", price);
			}
		}

		private void AddOrLabel(StockOption option, ListViewItem li, ColumnHeader header, string text)
		{
			// An empty item text marks the first column.
			if(!string.IsNullOrEmpty(li.Text))
			{
				ListViewItem.ListViewSubItem sub = new ListViewItem.ListViewSubItem(li, text);

				switch (header.Name)
				{
					case "expiration":
					case "bid":
					case "strike":
					case "ask":
						sub.BackColor = Color.LightGray;
						break;
				}

				// The ATM row's silver bold styling overrides the gray used for the fixed columns.
				if (option == atm)
				{
					sub.BackColor = Color.Silver;
					sub.Font = new Font(sub.Font, FontStyle.Bold);
				}

				li.SubItems.Add(sub);
			}
			else
			{
				li.Text = text;
			}
		}

		private void returns_ItemActivate(object sender, EventArgs e)
		{
			// As with the chart button, only a single row is charted.
			if (SelectedOption != null)
				ShowGraph(SelectedOption);
		}

		private void ShowGraph(StockOption option)
		{
			// The chart gets its own clone of the stock, while the chain and quotes are shared
			// with the grid.
			graph.Stock = Stock.Clone();
			graph.Chain = Chain;
			graph.Quotes = Quotes;
			graph.SelectedOption = option;

			dispOption.Text = string.Format("{0} {1}", option.Strike, option.Type);

			btnGraph.Text = "Close PT Chart";

			inCalls.Visible = false;
			inPuts.Visible = false;
			
			graph.Visible = true;
			returns.Visible = false;

			showCurrent.Visible = true;
			
			dispOption.Visible = true;
		}

		private void HideGraph()
		{
			btnGraph.Text = "Show PT Chart";

			inCalls.Visible = true;
			inPuts.Visible = true;

			returns.Visible = true;
			graph.Visible = false;

			showCurrent.Visible = false;

			dispOption.Visible = false;
		}

		private void btnGraph_Click(object sender, EventArgs e)
		{
			// The button is enabled only while exactly one row is selected, so SelectedOption is
			// set when the chart opens from here.
			if (graph.Visible)
			{
				HideGraph();
				
				return;
			}

			ShowGraph(SelectedOption);
		}

		private void frmTheoReturnCalc_Load(object sender, EventArgs e)
		{
			// Repeats the scroll done in Setup, using the center row computed during construction.
			if (center != -1)
				returns.EnsureVisible(center);
		}

		private void showCurrent_CheckedChanged(object sender, EventArgs e)
		{
			graph.ShowAtMouse = showCurrent.Checked;
		}

		private void returns_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Keeps the chart button in step with the single-selection rule in SelectedOption.
			btnGraph.Enabled = (returns.SelectedItems.Count == 1);
		}
	}
}
