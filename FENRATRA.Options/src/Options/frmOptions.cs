/*
 * Shows live option quotes for one symbol in a tabbed list, one tab per expiration. SetSymbol
 * starts a background Updater thread that loads the chains and stock, builds the tabs, then polls
 * the provider at its Frequency and pushes quotes to the UI thread through Invoke. ShowChain
 * rebuilds the whole list for the selected tab and Calls/Puts choice, while Update and UpdateQuote
 * patch existing rows by option symbol. The shared flags listening, pause and closing coordinate
 * the updater, list reloads and closing. UpdateStock finds the strike nearest the last price,
 * highlights that row, and the updater scrolls it into view.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using FENRATRA.UX;
using FENRATRA.UX.Controls;
using Newtonsoft.Json;

namespace FENRATRA.Options
{
	internal partial class frmOptions : Form
	{
		private StockOptionType    type = StockOptionType.Call;

		/// <summary>
		/// Must already be logged in; the constructor throws otherwise, and the updater logs in
		/// again with the last credentials when a session times out.
		/// </summary>
		private readonly IOptionProvider provider;
		private                  string  symbol;
		private                  Stock   stock;
		/// <summary>
		/// Set by the updater thread; selected indexes both this list and the tabs, whose pages are
		/// built in the same order.
		/// </summary>
		private List<StockOptionChain> chains;
		private          int     selected;
		/// <summary>
		/// Read by both threads: clearing it makes the updater loop and Update stop, and SetSymbol
		/// and closing then join the thread.
		/// </summary>
		private volatile bool    listening;
		/// <summary>
		/// True while the UI thread rebuilds the list or applies a quote; Update skips a whole
		/// batch and other code waits until it clears.
		/// </summary>
		private volatile bool    pause;
		private          Thread  queryThread;
		/// <summary>
		/// Errors since the start or the last Retry; it is not reset after a successful poll.
		/// </summary>
		private          int     tries;
		/// <summary>
		/// Once true, FormClosing lets the close go through instead of first stopping the updater.
		/// </summary>
		private          bool    closing;

		public frmOptions(IOptionProvider provider, string symbol)
		{
			this.provider = provider;
			if (!this.provider.LoggedIn)
				throw new InvalidOperationException("Provider must be logged in previous to loading frmOptions.");
			this.symbol = symbol;

			InitializeComponent();
			inSymbol.Text = symbol;
		}

		/// <summary>
		/// Both overloads start loading before the modal loop begins, with the wait cursor shown
		/// until the tabs are built.
		/// </summary>
		public DialogResult ShowDialog()
		{
			UseWaitCursor = true;
			SetSymbol(symbol);

			base.ShowDialog();
			return DialogResult;
		}

		public DialogResult ShowDialog(IWin32Window window)
		{
			UseWaitCursor = true;
			SetSymbol(symbol);
			base.ShowDialog(window);
			return DialogResult;
		}

		/// <summary>
		/// InvokeRequired is false on the UI thread and also while the form has no handle, so the
		/// call re-queues itself to the thread pool until it runs off the UI thread after the
		/// handle exists; the blocking Join then never runs on the UI thread.
		/// </summary>
		public void SetSymbol(object newSym)
		{
			string sym = newSym.ToString();

			if (!InvokeRequired)
			{
				ThreadPool.QueueUserWorkItem(SetSymbol, sym);
				return;
			}

			BeginInvoke(new MethodInvoker(() => dispSymbol.Text = string.Empty));
			symbol          = sym;
			listening       = false;
			// Stops the previous updater before replacing it, so only one thread polls and writes
			// chains and stock.
			if (queryThread != null)
				queryThread.Join();

			listening   = true;
			queryThread = new Thread(Updater)
						  { Name = "Options Updater", IsBackground = true };
			queryThread.Start(symbol);
		}

		private StockOptionChain Chain { get { return chains[selected]; } }

		private int lastHighlighted = -1;

		/// <summary>
		/// Rebuilds one tab per chain, titled with the expiration month and days left; for example
		/// an expiration 45 days from today reads "(45)". The list is then filled for tab 0.
		/// </summary>
		private void ShowTabs()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(ShowTabs));
				return;
			}

			UseWaitCursor = true;
			tabs.SuspendLayout();
			tabs.TabPages.Clear();
			selected = 0;
			for (int i = 0; i < chains.Count; i++)
				tabs.TabPages.Add(chains[i].Expiration.ToString("MMM yy") + " (" + Math.Round(chains[i].Expiration.Subtract(DateTime.Today).TotalDays) + ")");

			tabs.ResumeLayout(false);
			tabs.PerformLayout();
			UseWaitCursor = false;
			ShowChain();
		}

		private void tabs_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (tabs.SelectedIndex == -1)
				return;

			UseWaitCursor     = true;
			tabs.UseWaitCursor = true;
			list.Focus();
			ShowChain();
			tabs.UseWaitCursor = false;
			UseWaitCursor = false;
		}

		private void ShowChain()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(ShowChain));
				return;
			}

			// Waits, pumping messages, up to 10 seconds for another reload or quote update to
			// finish; after that it proceeds anyway.
			if (pause)
			{
				Stopwatch ticker = new Stopwatch();
				ticker.Start();
				while (pause && ticker.Elapsed.TotalSeconds < 10)
					Application.DoEvents();
			}
			// The type shown is captured so a Calls/Puts switch made while DoEvents runs is caught
			// by the check after the finally block.
			StockOptionType shown = type;
			pause         = true;
			lastHighlighted = -1;
			selected        = tabs.SelectedIndex;
			UseWaitCursor = true;
			list.BeginUpdate();
			list.Items.Clear();
			try
			{
				Application.DoEvents();
				StockOptionQuotes quotes = provider.GetQuotes(chains[selected], false, type);
				int               i      = -1;
				ListViewItem[]    items  = new ListViewItem[quotes[shown].Values.Count];

				foreach (StockOptionQuote quote in quotes[shown].Values)
				{
					Application.DoEvents();
					UpdateRow(items[++i] = new ListViewItem(), quote);
					Application.DoEvents();
				}
				list.Items.AddRange(items);

				// Refreshes the stock before UpdateStock uses its last price to pick the
				// highlighted row.
				Stock s = provider.GetStock(stock);
				// Empty marks a figure the answer left out: Fill keeps the one known before.
				if (s != null)
				{
					Application.DoEvents();
					stock.Fill(s);
					stock.Last = s.Last;
					stock.Open = s.Open;
					stock.Low  = s.Low;
					stock.High = s.High;
				}

				UpdateStock();
			}
			catch (CommunicationException cex)
			{
				BC4Helper.ShowProviderError("Real-time options", cex);
				Close();
			}
			catch (JsonReaderException jsrex)
			{
				BC4Helper.ShowProviderError("Real-time options", jsrex);
				Close();
			}
			finally
			{
				Application.DoEvents();
				list.EndUpdate();
				UseWaitCursor = false;
				pause         = false;
			}
			// Calls or Puts chosen while the list filled are shown now.
			if (shown != type)
				ShowChain();
		}

		/// <summary>
		/// Sets closing before the close so FormClosing does not cancel it and wait for the
		/// updater.
		/// </summary>
		private void ProviderError(CommunicationException cex)
		{
			closing   = true;
			listening = false;
			Invoke(new MethodInvoker(() =>
			{
				BC4Helper.ShowProviderError("Real-time options", cex);
				Close();
			}));
		}

		/// <summary>
		/// Runs on the "Options Updater" thread. A session timeout triggers a login and retry; the
		/// fifth timeout, or any other communication error, shows the error and closes the form.
		/// </summary>
		private void Updater(object state)
		{
			string sym      = (string)state;
			int    attempts = 0;
			bool   success;

			do
			{
				success = true;
				try
				{
					chains = provider.GetChains(sym);

					// A null result closes the form with a message instead of building tabs.
					if (chains == null)
					{
						closing   = true;
						listening = false;
						Invoke(new MethodInvoker(() =>
						{
							Prompt.Show("Options are not available for this symbol.", "Real-time options", PromptStandardButtons.OK, PromptStandardIcon.Error, this);
							Close();
						}));
						return;
					}

					stock = provider.GetStock(sym);
				}
				catch (SessionTimeoutException cex)
				{
					if (++attempts == 5)
					{
						ProviderError(cex);
						return;
					}

					try
					{
						success = false;
						provider.Login(provider.LastUsername, provider.LastPassword);
					}
					catch (CommunicationException cex2)
					{
						ProviderError(cex2);
						return;
					}
				}
				catch (CommunicationException cex)
				{
					ProviderError(cex);
					return;
				}
			} while (!success);

			ShowTabs();
			// The chain last centered; when the tab changes, the new chain differs and the list is
			// centered again.
			StockOptionChain old        = Chain;
			bool             firstQuery = true;

			while (listening)
			{
				try
				{
					StockOptionQuotes quotes = provider.GetQuotes(chains[selected], true);

					if (!listening)
						break;

					// Update does nothing while pause is set, so a batch that arrives during a
					// reload is dropped and the next poll fills in.
					if (quotes.Count > 0)
						Update(quotes);
					Stock s = provider.GetStock(stock);
					if (s != null)
					{
						stock.Fill(s);
						stock.Last = s.Last;
						stock.High = s.High;
						stock.Low  = s.Low;
						stock.Open = s.Open;
					}

					int centerIndex = UpdateStock();
					if (firstQuery || old != Chain)
					{
						while (pause) Thread.Sleep(1);

						this.Invoke(new MethodInvoker(() =>
						{
							btnTheoRetCalc.Enabled = true;
							inCalls.Enabled        = true;
							inPuts.Enabled         = true;
							if (centerIndex > 0)
							{
								// Scrolls up to 5 rows past the highlighted one so it sits with
								// rows below it: with 30 rows and center 10, 30 - 1 - 10 = 19 is
								// trimmed to 5 and row 15 is made visible.
								if (list.Items.Count > centerIndex)
									centerIndex += Trim(list.Items.Count - 1 - centerIndex, 5);
								list.EnsureVisible(centerIndex);
							}
						}));
						firstQuery = false;
						old        = Chain;
					}

					if (!listening)
						break;
					Thread.Sleep(provider.Frequency);
				}
				catch (WebException)
				{
					// Error returns false only after the user declines to retry, having cleared
					// listening, so the loop then ends.
					if (Error())
						continue;
				}
				catch (CommunicationException)
				{
					if (Error())
						continue;
				}
			}
		}

		private int Trim(int i, int max) { return (i <= max) ? i : max; }

		/// <summary>
		/// The first five errors return true so polling simply continues; the sixth and later ask
		/// the user, and Retry resets the count.
		/// </summary>
		private bool Error()
		{
			tries++;
			if (tries > 5)
			{
				IntPtr handle = (IntPtr)Invoke(new GetHandleDelegate(() => Handle));
				Prompt prompt = new Prompt("Realtime options", "Communication error", handle)
								{
									Content         = "There was an error communicating with Think Or Swim. Check your internet connection and try again in a couple minutes.",
									UseCommandLinks = false,
									StandardButtons = PromptStandardButtons.Retry | PromptStandardButtons.Cancel,
									MainIcon        = PromptStandardIcon.Error
								};
				if (prompt.Show().StandardButton == PromptStandardButton.Retry)
				{
					tries = 0;
					return true;
				}

				// The updater stops for good, so a later close goes straight through.
				closing   = true;
				listening = false;
			}
			else
				return true;

			return false;
		}

		private delegate float GetStrikeDelegate(int index);
		private delegate int GetCount();
		private delegate IntPtr GetHandleDelegate();
		private delegate void HighlightDelegate(int index);

		/// <summary>
		/// Walks the strike column (subitem 5) while strikes are positive and finds the row nearest
		/// the last price. With strikes 10, 15, 20 and price 16: 10 and 15 are below, then at 20
		/// the gap below is 1 and the gap above is 4, so row 1 is highlighted and 1 is returned. If
		/// no row is chosen the result is the row count where the walk stopped.
		/// </summary>
		private int UpdateStock()
		{
			if (stock == null)
				return -1;

			GetStrikeDelegate strike = index => float.Parse(list.Items[index].SubItems[5].Text);
			int               max    = (int)Invoke(new GetCount(() => list.Items.Count));
			float             price  = stock.Last;
			float             last   = 0;
			float             next;
			int               i;

			for (i = -1; listening && (++i) < max && (next = (float)Invoke(strike, i)) > 0;)
			{
				if (price == next)
				{
					Highlight(i);
					break;
				}
				if (price > next)
				{
					last = next;
					continue;
				}

				if (price < next)
				{
					float l = price - last;
					float n = price - next;
					if (Math.Abs(n) < l)
					{
						Highlight(i);
						break;
					}

					if (Math.Abs(n) > l)
					{
						Highlight(--i);
						break;
					}
				}
			}

			// The title shows prices only once an opening price is known.
			if (stock.Open != stock.Empty)
				Invoke(new Action<string>(t => Text = t), string.Format("{0} - Open: {1}   High: {2}   Low: {3}   Last: {4}", stock.Symbol, stock.Open.ToString("N2"), stock.High.ToString("N2"), stock.Low.ToString("N2"), stock.Last.ToString("N2")));
			return i;
		}

		/// <summary>
		/// Bolds and shades every cell of the new row; replacing the old row's subitems with fresh
		/// ones drops their bold font and back color.
		/// </summary>
		private void Highlight(int index)
		{
			if (index == lastHighlighted)
				return;
			if (InvokeRequired)
			{
				Invoke(new HighlightDelegate(Highlight), index);
				return;
			}

			ListViewItem item = list.Items[index];
			for (int i = 0; i < list.Items[index].SubItems.Count; i++)
			{
				item.SubItems[i].Font      = new Font(item.SubItems[i].Font, FontStyle.Bold);
				item.SubItems[i].BackColor = Color.LightGray;

				if (lastHighlighted != -1)
				{
					ListViewItem old = list.Items[lastHighlighted];
					old.SubItems[i] = new ListViewItem.ListViewSubItem(old, old.SubItems[i].Text);
				}
			}
			lastHighlighted = index;
		}

		private delegate void SetTextDelegate(string text);
		private delegate void UpdateSubitemDelegate(int index, string value);

		/// <summary>
		/// Patches the row keyed by the option symbol; quotes for symbols not in the list are
		/// ignored.
		/// </summary>
		private void UpdateQuote(StockOptionQuote quote)
		{
			if (InvokeRequired)
			{
				Invoke(new delegateUpdateQuote(UpdateQuote), quote);
				return;
			}

			pause = true;
			if (list.Items.ContainsKey(quote.Symbol))
			{
				((StockOptionQuote)list.Items[quote.Symbol].Tag).Fill(quote);
				UpdateRow(list.Items[quote.Symbol], quote);
			}
			pause = false;
		}

		/// <summary>
		/// Columns are by index: 0 TheoV, 1 Bid, 2 Ask, 3 Vol, 4 OpenInt, 5 Strike, 6 IntrV, 7
		/// TimeV, 8 Annual, 9 to 13 Greeks, 14 ImpVol. A field equal to Empty is missing in this
		/// quote.
		/// </summary>
		private void UpdateRow(ListViewItem li, StockOptionQuote quote)
		{
			UpdateSubitemDelegate update;
			li.Name = quote.Symbol;
			li.Tag  = quote;

			// A new item has only its Text subitem, so the first fill appends each column at its
			// index, with "?" in any column skipped before it. Later passes write by index instead.
			if (li.SubItems.Count <= 1)
				update = (i, v) =>
				{
					while (li.SubItems.Count < i)
						li.SubItems.Add("?");
					li.SubItems.Add(v);
				};
			else
				update = (i, v) =>
				{
					// A "?" never overwrites a value already shown, so partial updates keep
					// earlier figures.
					if (v == "?" && li.SubItems[i].Text != string.Empty)
						return;
					li.SubItems[i].Text = v;
				};

			if (quote.TheoVal != quote.Empty)
				li.Text = Math.Round(quote.TheoVal, 2).ToString("N2").ToString();
			else if (li.Text == string.Empty)
				li.Text = "?";

			if (quote.Bid != quote.Empty)
				update(1, quote.Bid.ToString("N2"));
			if (quote.Ask != quote.Empty)
				update(2, quote.Ask.ToString("N2"));
			if (quote.Volume != quote.Empty)
				update(3, quote.Volume.ToString("N0"));
			else
				update(3, "?");
			if (quote.OpenInterest != quote.Empty)
				update(4, quote.OpenInterest.ToString());
			else
				update(4, "?");
			update(5, quote.Option.Strike.ToString());

			// The strike column is always shaded so it stands out from the quote columns.
			li.SubItems[5].BackColor = Color.LightGray;

			if (quote.Intrinsic != quote.Empty)
				update(6, Math.Round(quote.Intrinsic, 2).ToString("N2"));
			else
				update(6, "?");
			if (quote.TimeValue != quote.Empty)
			{
				update(7, Math.Round(quote.TimeValue, 2).ToString("N2"));

				if (stock.Last != stock.Empty)
					update(8, Math.Round(CalculateAnnual(Chain.Expiration.Subtract(DateTime.Today).TotalDays, quote.TimeValue, stock.Last), 2).ToString("N2"));
			}
			else
			{
				update(7, "?");
				update(8, "?");
			}

			if (quote.Delta != quote.Empty)
				update(9, quote.Delta.ToString());
			else
				update(9, "?");
			if (quote.Gamma != quote.Empty)
				update(10, quote.Gamma.ToString());
			else
				update(10, "?");
			if (quote.Theta != quote.Empty)
				update(11, quote.Theta.ToString());
			else
				update(11, "?");
			if (quote.Rho != quote.Empty)
				update(12, quote.Rho.ToString());
			else
				update(12, "?");
			if (quote.Vega != quote.Empty)
				update(13, quote.Vega.ToString());
			else
				update(13, "?");
			if (quote.ImpVolatility != quote.Empty)
				update(14, (Math.Round(quote.ImpVolatility, 2)) + "%");
			else
				update(14, "?");
		}

		/// <summary>
		/// Annualised percent of time value over the stock price: 30 days, time value 1.5 and last
		/// 50 give 365 / 30 * 0.03 * 100 = 36.5. Zero days counts as one to avoid dividing by zero.
		/// </summary>
		private double CalculateAnnual(double days, float timeValue, float last)
		{
			days = days == 0
				   ? 1
				   : days;
			return 365 / days * (timeValue / last) * 100;
		}

		private delegate void delegateUpdateQuote(StockOptionQuote quote);

		private void Update(StockOptionQuotes quotes)
		{
			if (pause)
				return;

			// Stops mid-batch when listening is cleared so SetSymbol and closing are not held up.
			foreach (StockOptionQuote quote in quotes[type].Values)
			{
				Invoke(new delegateUpdateQuote(this.UpdateQuote), quote);
				if (!listening)
					return;
			}
		}

		/// <summary>
		/// The first close is cancelled and a pool thread stops the updater, waits for any reload,
		/// joins it, sets closing and closes again, which then passes.
		/// </summary>
		private void frmOptions_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (closing)
				return;

			e.Cancel = true;
			ThreadPool.QueueUserWorkItem(s =>
			{
				if (!listening)
					return;
				listening = false;
				while (pause) Thread.Sleep(1);
				if (queryThread != null)
					queryThread.Join();

				closing = true;
				Invoke(new MethodInvoker(Close));
			});
		}

		private void inPuts_CheckedChanged(object sender, EventArgs e)
		{
			// Both radio buttons raise CheckedChanged on a switch. Only the one being checked
			// reloads the list; while the list is filling, ShowChain reloads it when done.
			if (inPuts.Checked)
			{
				list.Items.Clear();
				type = StockOptionType.Put;
				if (!pause)
					Invoke(new MethodInvoker(ShowChain));
			}
		}

		private void inCalls_CheckedChanged(object sender, EventArgs e)
		{
			if (inCalls.Checked)
			{
				list.Items.Clear();
				type = StockOptionType.Call;
				if (!pause)
					Invoke(new MethodInvoker(ShowChain));
			}
		}

		/// <summary>
		/// Fetches fresh quotes for the selected chain and opens the what-if calculator with the
		/// current type and stock.
		/// </summary>
		private void btnTheoRetCalc_Click(object sender, EventArgs e)
		{
			try
			{
				StockOptionQuotes quotes = provider.GetQuotes(chains[selected]);
				frmTheoReturnCalc frm = new frmTheoReturnCalc(type, stock, chains[selected], quotes);

				frm.DecayChartBackColor    = BC4Helper.LogChartBackgroundColor;
				frm.DecayChartLineColor     = BC4Helper.DecayLineColor;
				frm.DecayChartLossLineColor = BC4Helper.LossLineColor;
				frm.DecayChartLabelColor    = BC4Helper.ChartTextColor;
				frm.DecayChartGridColor     = BC4Helper.GridColor;

				frm.ShowDialog(this);
			}
			catch (CommunicationException cex)
			{
				BC4Helper.ShowProviderError("What if", cex);
				return;
			}
		}

		private void changeSymbolButton_Click(object sender, EventArgs e)
		{
			// The symbol is loaded only if the active stock change is accepted.
			if (BC4Helper.ChangeActiveStock(inSymbol.Text))
				SetSymbol(inSymbol.Text);
		}

		private void inSymbol_TextChanged(object sender, EventArgs e)
		{
			changeSymbolButton.Enabled = inSymbol.Text.Trim() != string.Empty;
		}

		private void list_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (list.SelectedItems.Count < 1)
			{
				dispSymbol.Text = string.Empty;
				return;
			}
			StockOptionQuote q = list.SelectedItems[0].Tag as StockOptionQuote;
			if (q == null)
			{
				dispSymbol.Text = string.Empty;
				return;
			}

			// The root symbol is the text before the first digit or whitespace, so "AB 5" gives
			// "AB"; it is rebuilt with the selected expiration, type and strike.
			int symPos;
			for (symPos = 0; symPos < q.Symbol.Length; symPos++)
			{
				char c = q.Symbol[symPos];
				if (char.IsNumber(c) || char.IsWhiteSpace(c))
					break;
			}
			string         sym = q.Symbol.Substring(0, symPos);
			dispSymbol.Text = BC4Helper.GetOptionSymbol(sym, chains[selected].Expiration, type, q.Option.Strike);
		}

		/// <summary>
		/// Ctrl+C copies the selected row's option symbol, or clears the clipboard when nothing is
		/// selected.
		/// </summary>
		private void list_KeyDown(object sender, KeyEventArgs e)
		{
			if (!e.Control || e.KeyCode != Keys.C)
				return;

			if (list.SelectedItems.Count < 1)
			{
				Clipboard.Clear();
				return;
			}
			StockOptionQuote q = list.SelectedItems[0].Tag as StockOptionQuote;
			if (q == null)
			{
				Clipboard.Clear();
				return;
			}

			Clipboard.SetText(q.Symbol);
		}
	}
}
