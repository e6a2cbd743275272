/*
 * Fits a straight line to the log of closing prices over a range of trailing windows, lists each
 * window's residual correlation, and keeps the window whose correlation is closest to 1. It then
 * turns the put and call asks of the chosen expiration into strike distributions weighted by
 * price. RefreshViewingArea does all of this computing and stores the results in fields. The Paint
 * handler only reads those fields, so the graph always shows the last refresh. The expiration
 * combo box must be filled before the first refresh, because the refresh parses its selected item
 * as a date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FENRATRA.UX.Controls;
using FENRATRA.Utils;
using FENRATRA.Options.ThinkOrSwim;

namespace FENRATRA.Options
{
	public partial class frmPriceDistributionVsOptionPrices : Form
	{
		#region Private members

		/// <summary>
		/// The code treats the end of this array as the most recent bars: every window runs from a
		/// start index to the last element.
		/// </summary>
		private Statistics.StockPrice[] _prices = null;
		private TOSOptions _options = null;
		private string _symbol = null;
		private double _callMean, _callDeviation, _callCorrelation, _callATMStrikePrice;
		/// <summary>
		/// Starts at Double.MaxValue so that the first strike gap found replaces it. The refresh
		/// later widens it so the graph's grid lines stay readable.
		/// </summary>
		private double _putMean, _putDeviation, _putCorrelation, _putATMStrikePrice, _strikeIncrement = Double.MaxValue;
		/// <summary>
		/// The _best fields describe the winning window. They are set together in one branch, so
		/// the Paint handler sees a consistent set.
		/// </summary>
		private DateTime _bestStartDate;
		private double _bestCorrelation;
		private double _bestMean;
		private double _bestDeviation;
		private double _bestIntercept;
		private double _bestSlope;
		private double _bestSigma;
		private int _bestStartIndex;
		/// <summary>
		/// Holds the trend price itself (the exponential of the fitted log value), not the log
		/// midline.
		/// </summary>
		private double _bestLastMid;
		/// <summary>
		/// Price bounds of the graph's x axis and the first strike to draw a grid line at. They are
		/// set at the end of a successful refresh.
		/// </summary>
		private double _priceRangeLow, _priceRangeHigh, _priceLast, _strikeStart;
		#endregion
		#region Initialization

		/// <summary>
		/// Fills the combo box first because RefreshViewingArea reads
		/// comboBoxOptionChain.SelectedItem. Swapping these calls would leave it with no selection.
		/// </summary>
		internal frmPriceDistributionVsOptionPrices(string symbol, Statistics.StockPrice[] Prices, TOSOptions options)
		{
			_prices = Prices;
			_symbol = symbol;
			_options = options;
			InitializeComponent();
			InitOptionChainSelection();
			RefreshViewingArea();
		}

		#endregion
		#region Private member functions

		/// <summary>
		/// Adds one entry per chain's expiration string and selects the first. If GetChains returns
		/// no chains, setting SelectedIndex to 0 throws.
		/// </summary>
		private void InitOptionChainSelection()
		{
			StockOptionChainCollection coll = _options.GetChains(_symbol);
			comboBoxOptionChain.BeginUpdate();
			comboBoxOptionChain.Items.Clear();
			foreach (StockOptionChain c in coll)
				comboBoxOptionChain.Items.Add( c.Expiration.ToString() );
			comboBoxOptionChain.SelectedIndex = 0;
			comboBoxOptionChain.EndUpdate();
		}

		/// <summary>
		/// First scores trailing windows of closes and records the best one. Then it reduces the
		/// selected chain's put and call quotes to distributions and sets the graph's price range
		/// and grid spacing.
		/// </summary>
		private void RefreshViewingArea()
		{
			try
			{
				int bestStartIndex = -1;
				double greatestPrice, smallestPrice;
				double minStrike = Double.MaxValue, maxStrike = Double.MinValue;
				greatestPrice = smallestPrice = 0;
				_bestCorrelation = 0;
				this.exListViewResults.SuspendLayout();
				this.exListViewResults.Items.Clear();
				// Example: with 250 prices, max days 100 and min days 35, start runs from 150 to
				// 214. That gives windows of 100 bars down to 36 bars.
				int start = _prices.Length - int.Parse(this.maskedTextBoxMaxDays.Text);
				for ( ; start < _prices.Length - int.Parse(this.maskedTextBoxMinDays.Text); start++)
				{
					// Raises start to at least 1 so index 0 never enters a window. This also
					// covers a max-days value larger than the price history.
					while (start < 1)
						start++;
					// Vars to calculate price deviation and correlation, as well as
					// to calculate the price distribution.
					double sumOfX = 0, sumOfY = 0, sumOfXSquared = 0, sumOfXY = 0, sumOfYSquared = 0;
					// Initialized to the opposite extremes so the first bar in the window sets
					// each one.
					double greatestHigh, smallestLow, greatestClose, smallestClose;
					greatestHigh = greatestClose = Double.MinValue;
					smallestLow = smallestClose = Double.MaxValue;
					List<double> errArr = new List<double>();
					for (int i = start; i < _prices.Length; i++)
					{
						if (_prices[i].Close < smallestClose)
							smallestClose = _prices[i].Close;
						if (_prices[i].Close > greatestClose)
							greatestClose = _prices[i].Close;
						// If the low is 0, then it was a holiday, so drop it out
						if (_prices[i].Low < smallestLow && _prices[i].Low != 0)
							smallestLow = (double)_prices[i].Low;
						if (_prices[i].High > greatestHigh)
							greatestHigh = (double)_prices[i].High;
						if (_prices[i].Close < smallestLow)
							smallestLow = (double)_prices[i].Close;
						if (_prices[i].Close > greatestHigh)
							greatestHigh = (double)_prices[i].Close;
						// Least-squares sums for regressing ln(close) on x = i−1, so each window's
						// trend is exponential in price.
						double y = Math.Log( (double)_prices[i].Close);
						double x = (double)(i-1);
						sumOfX += x;
						sumOfY += y;
						sumOfXSquared += x * x;
						sumOfXY += x * y;
						sumOfYSquared += y * y;
					}
					// denom is n·Σx² − (Σx)², where n is the window length. It is zero only for a
					// one-bar window, which is forced to 1 to avoid dividing by zero.
					double denom = ((_prices.Length - start) * (sumOfXSquared) - (sumOfX * sumOfX));
					if (denom == 0) denom = 1.0;
					// Example: closes of e^0 and e^1 at x = 0 and 1 give Σx=1, Σy=1, Σx²=1, Σxy=1
					// and denom=1. That yields intercept 0 and slope 1.
					double intercept = (sumOfXSquared * sumOfY -
											sumOfX * sumOfXY)
										/	denom;
					double slope = ((_prices.Length - start) * sumOfXY -
											sumOfX * sumOfY)
										/	denom;
					// Residual standard error of the log fit, sqrt(|Σy² − bΣxy − aΣy| / n). Abs
					// keeps rounding from producing a negative root argument. In the example above
					// the sum is 0, so sigma is 0.
					double sigma = Math.Sqrt(Math.Abs(
							   sumOfYSquared -
							   slope * sumOfXY -
							   intercept * sumOfY)/(_prices.Length-start));
					// Evaluated at x = Length−1. That is one step past the last bar, whose x is
					// Length−2.
					double lastMid = intercept + slope * (_prices.Length-1);
					double lastClose = Math.Exp( lastMid );
										
					// Residuals are measured in price, as each close minus the exponential of its
					// fitted log value.
					for (int i = start; i < _prices.Length; i ++)
					{
						double expMid = Math.Exp( intercept + slope * (i-1) );
						errArr.Add( _prices[i].Close - expMid );
					}
					
					// Go ahead and calculate the result here
					double tempMean, tempDeviation, tempCorrelation;
					Statistics.CalculateDeviationAndCorrelation(out tempMean, out tempDeviation,
						out tempCorrelation, errArr);
					// One row per window, showing the window's first date and its residual
					// correlation.
					ListViewItem item = new ListViewItem( new string[]
						{ _prices[start].Date.ToString("MM/dd/yyyy") , tempCorrelation.ToString() } );
					this.exListViewResults.Items.Add(item);
					// _bestCorrelation is reset to 0 before the loop, so only correlations
					// strictly between 0 and 2 can win. On a tie the earlier, longer window stays.
					// Example: 0.9 replaces 0.8.
					if (Math.Abs(1.0-tempCorrelation) < Math.Abs(1.0-_bestCorrelation))
					{
						_bestCorrelation = tempCorrelation;
						_bestMean = tempMean;
						_bestDeviation = tempDeviation;
						bestStartIndex = start;
						greatestPrice = greatestClose;
						smallestPrice = smallestClose;
						_bestStartDate = _prices[bestStartIndex].Date;
						_bestIntercept = intercept;
						_bestSlope = slope;
						_bestSigma = sigma;
						this._bestStartIndex = start;
						_bestLastMid = lastClose;
					}

				}
				this.exListViewResults.ResumeLayout();

				// Now work out what all the option chain stuff is worth. Start with Puts
				Stock stock = _options.GetStock( _symbol );
				// The expiration is recovered by parsing the combo box text. A string that does
				// not parse throws FormatException, which is caught below.
				StockOptionChain chain = _options.GetChain(
					DateTime.Parse( comboBoxOptionChain.SelectedItem.ToString() ), _symbol );
				StockOptionQuotes quotes = _options.GetQuotes( chain );
				// Reset on each refresh so a spacing widened for the last graph does not carry
				// over.
				_strikeIncrement = Double.MaxValue;
				double atm = 0;
				int atmIndex = 0;
				double prevStrike = 0;
				// With keys in ascending order, this settles on the highest strike below the last
				// price unless a strike at or above it is closer. Example: last price 52 with
				// strikes 50 and 52.5 picks 52.5 (0.5 away rather than 2). If every strike is at
				// or above the last price, atm stays 0, so index 0 is kept.
				for (int ii = 0; ii < quotes[StockOptionType.Put].Keys.Count; ii++)
				{
					double cur = quotes[StockOptionType.Put].Keys[ii];
					if (cur < minStrike)
						minStrike = cur;
					if (cur > maxStrike)
						maxStrike = cur;
					if (cur < stock.Last)
					{
						atm = Math.Abs(cur-stock.Last);
						_putATMStrikePrice = cur;
						atmIndex = ii;
					}
					else
						if (Math.Abs(stock.Last-cur) < atm)
					{
						_putATMStrikePrice = cur;
						atmIndex = ii;
					}
					// The first comparison is against prevStrike 0, so the lowest strike itself
					// counts as a gap. After that it takes the smallest gap between neighbors.
					if (Math.Abs(prevStrike-cur) < _strikeIncrement)
						 _strikeIncrement = Math.Abs(prevStrike-cur);
					prevStrike = cur;
				}
				List<double> putPrices = new List<double>();
				List<double> putStrikes = new List<double>();
				putStrikes.Add((double)quotes[StockOptionType.Put].Keys[atmIndex]);
				// A put with strike below the last price uses its raw ask. Otherwise the intrinsic
				// part, strike minus last, is subtracted.
				if (stock.Last > _putATMStrikePrice)
					putPrices.Add((double)quotes[StockOptionType.Put][quotes[StockOptionType.Put].Keys[atmIndex]].Ask);
				else
					putPrices.Add(quotes[StockOptionType.Put][quotes[StockOptionType.Put].Keys[atmIndex]].Ask - (_putATMStrikePrice-stock.Last));
				double prevAsk = putPrices[0];
				double prevAskV = putPrices[0];
				int upCount=0, downCount=0;
				// Walks outward from the ATM strike one step per pass on each side. Higher strikes
				// have intrinsic value removed; lower strikes use the raw ask. A strike is kept
				// only if its value moved by at least 0.05 from its neighbor. Each side stops
				// after three misses or at the end of the list. breakCount counts the sides that
				// cannot go on in this pass, so the loop ends when both are done.
				for (int ii=1; ; ii++)
				{
					int breakCount = 0;
					if ( (atmIndex + ii) < quotes[StockOptionType.Put].Keys.Count && upCount < 3 )
					{
						double tempAsk = quotes[StockOptionType.Put][quotes[StockOptionType.Put].Keys[atmIndex+ii]].Ask - (quotes[StockOptionType.Put].Keys[atmIndex+ii]-stock.Last);
						if (tempAsk != prevAsk && Math.Abs(tempAsk-prevAsk) >= 0.05)
						{
							putStrikes.Add((double)quotes[StockOptionType.Put].Keys[atmIndex+ii]);
							putPrices.Add( tempAsk );
						}
						else
							upCount++;
						// Updated even when the strike was skipped, so the next comparison is to
						// the adjacent strike, not to the last one kept.
						prevAsk = tempAsk;
					}
					else
					{
						upCount++;
						breakCount++;
					}
					if ( (atmIndex-ii) >= 0 && downCount < 3 )
					{
						double tempAsk = quotes[StockOptionType.Put][quotes[StockOptionType.Put].Keys[atmIndex-ii]].Ask;
						if (tempAsk != prevAskV && Math.Abs(tempAsk-prevAskV) >= 0.05)
						{
							putStrikes.Add((double)quotes[StockOptionType.Put].Keys[atmIndex-ii]);
							putPrices.Add( tempAsk );
						}
						else
							downCount++;
						prevAskV = tempAsk;
					}
					else
					{
						downCount++;
						breakCount++;
					}
					if (breakCount >= 2)
						break;
				}
				// Each strike is repeated ceil(price × 100) times, so cheaper strikes weigh less.
				// Example: an ask of 0.50 adds 50 copies. A zero or negative value adds none.
				List<double> putOPDist = new List<double>();
				for (int ii=0; ii < putStrikes.Count; ii++)
					for (int j=0; j < ( putPrices[ii] * 100d ); j++)
						putOPDist.Add( putStrikes[ii] );
				// The mean is therefore the price-weighted average strike, and the deviation is
				// the spread around it.
				Statistics.CalculateDeviationAndCorrelation(out _putMean, out _putDeviation, out _putCorrelation,
					putOPDist);
				List<double> callPrices = new List<double>();
				List<double> callStrikes = new List<double>();
				double prevStrikeV = 0;
				double atmV = 0;
				int callAtmIndex = 0;
				// Same ATM search as for puts, on the call keys. It also widens minStrike and
				// maxStrike and can shrink _strikeIncrement further.
				for (int ii = 0; ii < quotes[StockOptionType.Call].Keys.Count; ii++)
				{
					double cur = quotes[StockOptionType.Call].Keys[ii];
					if (cur < minStrike)
						minStrike = cur;
					if (cur > maxStrike)
						maxStrike = cur;
					if (cur < stock.Last)
					{
						atmV = Math.Abs(cur-stock.Last);
						_callATMStrikePrice = cur;
						callAtmIndex = ii;
					}
					else
						if (Math.Abs(stock.Last-cur) < atmV)
					{
						_callATMStrikePrice = cur;
						callAtmIndex = ii;
					}
					if (Math.Abs(prevStrikeV-cur) < _strikeIncrement)
						 _strikeIncrement = Math.Abs(prevStrikeV-cur);
					prevStrikeV = cur;
				}
				callStrikes.Add((double)quotes[StockOptionType.Call].Keys[callAtmIndex]);
				// Mirror of the put case: a call with strike above the last price uses its raw
				// ask. Otherwise last minus strike is subtracted.
				if (stock.Last < _callATMStrikePrice)
					callPrices.Add((double)quotes[StockOptionType.Call][quotes[StockOptionType.Call].Keys[callAtmIndex]].Ask);
				else
					callPrices.Add(quotes[StockOptionType.Call][quotes[StockOptionType.Call].Keys[callAtmIndex]].Ask - (stock.Last-_callATMStrikePrice));
				prevAsk = callPrices[0];
				prevAskV = callPrices[0];
				upCount=0;
				downCount=0;
				// Same outward walk as for puts, with directions swapped. Lower strikes are in the
				// money and have intrinsic value removed; higher strikes use the raw ask.
				for (int ii=1; ; ii++)
				{
					int breakCount = 0;
					if ( (callAtmIndex - ii) >= 0 && upCount < 3 )
					{
						double tempAsk = quotes[StockOptionType.Call][quotes[StockOptionType.Call].Keys[callAtmIndex-ii]].Ask - (stock.Last - quotes[StockOptionType.Call].Keys[callAtmIndex-ii]);
						if (tempAsk != prevAsk && Math.Abs(tempAsk-prevAsk) >= 0.05)
						{
							callStrikes.Add((double)quotes[StockOptionType.Call].Keys[callAtmIndex-ii]);
							callPrices.Add( tempAsk );
						}
						else
							upCount++;
						prevAsk = tempAsk;
					}
					else
					{
						upCount++;
						breakCount++;
					}
					if ( (callAtmIndex + ii) < quotes[StockOptionType.Call].Keys.Count && downCount < 3 )
					{
						double tempAsk = quotes[StockOptionType.Call][quotes[StockOptionType.Call].Keys[callAtmIndex+ii]].Ask;
						if (tempAsk != prevAskV && Math.Abs(tempAsk-prevAskV) >= 0.05)
						{
							callStrikes.Add((double)quotes[StockOptionType.Call].Keys[callAtmIndex+ii]);
							callPrices.Add( tempAsk );
						}
						else
							downCount++;
						prevAskV = tempAsk;
					}
					else
					{
						downCount++;
						breakCount++;
					}
					if (breakCount >= 2)
						break;
				}
				// Weighted the same way as the put distribution.
				List<double> callOPDist = new List<double>();
				for (int ii=0; ii < callStrikes.Count; ii++)
					for (int j=0; j < ( callPrices[ii] * 100d ); j++)
						callOPDist.Add( callStrikes[ii] );
				Statistics.CalculateDeviationAndCorrelation(out _callMean, out _callDeviation, out _callCorrelation,
					callOPDist);

				// Now calculate the price range for the graph stuff
				_priceLast = stock.Last;
				// The range covers both the best window's closes and every strike in either chain.
				double low = smallestPrice, high = greatestPrice;
				if (minStrike < low)
					low = minStrike;
				if (maxStrike > high)
					high = maxStrike;
				_strikeStart = minStrike;
				// Pads each side by 15% of the span. Example: 40 to 60 becomes 37 to 63.
				double adj = (high - low) * 0.15d;
				_priceRangeLow = low - adj;
				_priceRangeHigh = high + adj;
				// Limits the vertical grid to about width/25 lines by multiplying the base
				// spacing. Example: with width 723 the limit is 28. A range from strike 40 to 63
				// at 0.5 gives 46 lines, so at i=2 the spacing becomes 1 and there are 23 lines.
				if ((_priceRangeHigh-_strikeStart)/_strikeIncrement > pictureBoxGraph.Width/25)
				{
					double inc = _strikeIncrement;
					int lineCount = (int)((_priceRangeHigh-_strikeStart) / _strikeIncrement);
					for (int i=1; i < 25 && lineCount > pictureBoxGraph.Width/25; i ++)
					{
						inc = _strikeIncrement * i;
						lineCount = (int)((_priceRangeHigh-_strikeStart) / inc);
					}
					_strikeIncrement = inc;
				}
			}
			catch (CommunicationException)
			{
			}
			catch (FormatException)
			{
			}
			// The graph is repainted even after a communication failure or a day box that is not
			// a number, using whatever fields were set before it.
			this.pictureBoxGraph.Invalidate();
			return;
		}

		#endregion
		#region Helpers

		/// <summary>
		/// min = 0.32n − 4 is clamped to 4..12, and max = 0.64n − 8 is clamped to 8..24, with
		/// truncation before clamping. Example: n=20 gives 2 and 4, which rise to 4 and 8. n=50
		/// gives 12 and 24.
		/// </summary>
		private static void CalculateMinMaxBars(out int min, out int max, int priceCount)
		{
			min = (int)(0.32d * (double)priceCount - 4d);
			max = (int)(0.64d * (double)priceCount - 8d);
			if (min < 4)
				min = 4;
			if (min > 12)
				min = 12;
			if (max < 8)
				max = 8;
			if (max > 24)
				max = 24;
		}

		#endregion
		#region Event Handlers

		/// <summary>
		/// Reruns the whole computation, including rebuilding the results list and rereading the
		/// chosen expiration.
		/// </summary>
		private void buttonRefresh_Click(object sender, EventArgs e)
		{
			RefreshViewingArea();
		}

		private void pictureBoxGraph_Paint(object sender, PaintEventArgs e)
		{
			e.Graphics.Clear( Color.Black );
			// Nothing to draw until a refresh has set the price range.
			if (this._priceRangeHigh <= this._priceRangeLow)
				return;
			// Have to determine highest so we can scale to fit...
			double nm, op, call;
			double prevNM, prevOP, prevCall;
			nm = op = call = 0f;
			prevNM = prevOP = prevCall = 0f;
			double scale = 0;
			// Takes the tallest of the three curves at its own mean, then doubles it. The highest
			// peak then rises half the picture height above the baseline at 80% height.
			scale = Statistics.GetYCoordinateForDeviationAtX(_bestMean, _bestMean, _bestDeviation);
			double temp = Statistics.GetYCoordinateForDeviationAtX(_putMean, _putMean, _putDeviation);
			if (temp > scale) scale = temp;
			temp = Statistics.GetYCoordinateForDeviationAtX(_callMean, _callMean, _callDeviation);
			if (temp > scale) scale = temp;
			scale *= 2d;

			double intervals = this._priceRangeHigh - this._priceRangeLow;
			// Steps through the price range about ten times per pixel of width.
			double iterAmount = intervals / ((double)this.pictureBoxGraph.Width * 10);
			Font f = new Font( FontFamily.GenericSerif, 8.0f );
			if (this._priceRangeLow > 0.0)
				e.Graphics.DrawString( this._priceRangeLow.ToString(), f, Brushes.White,
					0, this.pictureBoxGraph.Height * 0.8f );
			// Prices map to x linearly as (price − low) / range × width, so grid lines sit at
			// strike multiples starting at the lowest strike.
			for (double i=this._strikeStart; i <= this._priceRangeHigh; i+=this._strikeIncrement)
			{
				e.Graphics.DrawLine( Pens.Gray, (float)(((i-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width), 0,
					(float)(((i-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width), (float)this.pictureBoxGraph.Height );
				e.Graphics.DrawString( i.ToString(), f, Brushes.White,
					(float)(((i-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width),
					(float)(this.pictureBoxGraph.Height * 0.8) );
			}
			// Baseline at 80% of the height. The strike labels sit on it and the curves rise from
			// it.
			e.Graphics.DrawLine( Pens.Gray, 0, (float)(this.pictureBoxGraph.Height*0.8), this.pictureBoxGraph.Width,
				(float)(this.pictureBoxGraph.Height*0.8) );
			// Draw extra Y axis position line ( x = 0 )
			e.Graphics.DrawLine( Pens.Gray, (float)(((0.0d-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width),
				0, (float)(((0.0d-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width),
				(float)this.pictureBoxGraph.Height );
			// Marks where price 0 falls on the x axis. With a positive range low, this is off the
			// left edge.
			e.Graphics.DrawString( "0,0", f, Brushes.White,
				(float)(((0.0d-this._priceRangeLow)/intervals)*(double)this.pictureBoxGraph.Width),
				(float)(this.pictureBoxGraph.Height*0.8) );
			double lineHeight = f.GetHeight(e.Graphics);
			// The residual mean is shown relative to the trend price, so adding _bestLastMid turns
			// it back into a price.
			e.Graphics.DrawString( "Price Mean: " + (this._bestMean+this._bestLastMid).ToString(), f, Brushes.White, 0, 0 );
			e.Graphics.DrawString( "Price Deviation: " + this._bestDeviation.ToString(), f, Brushes.White, 0, (float)(lineHeight * 1.25) );
			e.Graphics.DrawString( "Price Correlation: " + this._bestCorrelation.ToString(), f, Brushes.White, 0, (float)(lineHeight * 2.50) );
			e.Graphics.DrawString( "Start Date: " + this._bestStartDate.ToString("MM/dd/yyyy"), f, Brushes.White, 0, (float)(lineHeight * 3.75) );
			e.Graphics.DrawString( "Last Price: " + this._priceLast.ToString(), f, Brushes.White, 0, (float)(lineHeight * 5.00) );
			e.Graphics.DrawString( "Call Mean: " + this._callMean.ToString(), f, Brushes.Green, 200, 0 );
			e.Graphics.DrawString( "Call Deviation: " + this._callDeviation.ToString(), f, Brushes.Green, 200, (float)(lineHeight * 1.25) );
			e.Graphics.DrawString( "Call Correlation: " + this._callCorrelation.ToString(), f, Brushes.Green, 200, (float)(lineHeight * 2.50) );
			e.Graphics.DrawString( "Put Mean: " + this._putMean.ToString(), f, Brushes.Red, 400, 0 );
			e.Graphics.DrawString( "Put Deviation: " + this._putDeviation.ToString(), f, Brushes.Red, 400, (float)(lineHeight * 1.25) );
			e.Graphics.DrawString( "Put Correlation: " + this._putCorrelation.ToString(), f, Brushes.Red, 400, (float)(lineHeight * 2.50) );
			for (double i=this._priceRangeLow;
				i<=this._priceRangeHigh;
				i+=iterAmount)
			{
				// The price curve is shifted by the trend price, so the residual distribution is
				// centered where the trend projects. The option curves are already in strike
				// units.
				nm = Statistics.GetYCoordinateForDeviationAtX(i- this._bestLastMid,
					this._bestMean, this._bestDeviation);
				op = Statistics.GetYCoordinateForDeviationAtX(i,
					this._putMean, this._putDeviation);
				call = Statistics.GetYCoordinateForDeviationAtX(i,
					this._callMean, this._callDeviation);
				// The first sample only seeds the previous values, because a segment needs two
				// points.
				if (i > this._priceRangeLow)
				{
					// X = iterations as percentage of width, Y = size of column
					e.Graphics.DrawLine( Pens.White, (float)(((i-iterAmount-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(prevNM/scale*(double)this.pictureBoxGraph.Height)),
						(float)(((i-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(nm/scale*(double)this.pictureBoxGraph.Height)) );
					e.Graphics.DrawLine( Pens.Red, (float)(((i-iterAmount-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(prevOP/scale*(double)this.pictureBoxGraph.Height)),
						(float)(((i-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(op/scale*(double)this.pictureBoxGraph.Height)) );
					e.Graphics.DrawLine( Pens.Green, (float)(((i-iterAmount-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(prevCall/scale*(double)this.pictureBoxGraph.Height)),
						(float)(((i-this._priceRangeLow)/intervals) * (double)this.pictureBoxGraph.Width),
						(float)((this.pictureBoxGraph.Height*0.8)-(call/scale*(double)this.pictureBoxGraph.Height)) );
				}
				prevNM = nm;
				prevOP = op;
				prevCall = call;
			}
		}

		/// <summary>
		/// The layout depends on the current width and height, so a resize repaints. The grid
		/// spacing is only recomputed by a refresh.
		/// </summary>
		private void pictureBoxGraph_Resize(object sender, EventArgs e)
		{
			this.pictureBoxGraph.Invalidate();
		}

		#endregion
		#region Designer

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label labelMinHistBars;
		private System.Windows.Forms.Label labelMaxHistBars;
		private System.Windows.Forms.CheckBox checkBoxCalculateMinMaxHistBars;
		private System.Windows.Forms.MaskedTextBox maskedTextBoxMinHistBars;
		private System.Windows.Forms.MaskedTextBox maskedTextBoxMaxHistBars;
		private System.Windows.Forms.Label labelMinimumDays;
		private System.Windows.Forms.Label labelMaximumDays;
		/// <summary>
		/// Both day boxes are read with int.Parse on each refresh. Text that does not parse throws
		/// FormatException, and the refresh catches it.
		/// </summary>
		private System.Windows.Forms.MaskedTextBox maskedTextBoxMinDays;
		private System.Windows.Forms.MaskedTextBox maskedTextBoxMaxDays;
		private System.Windows.Forms.Button buttonRefresh;
		private ExListView exListViewResults;
		private ColumnHeader columnHeaderStartDate;
		private ColumnHeader columnHeaderCorrelation;
		private Label labelOptionChain;
		/// <summary>
		/// Holds expiration strings that the refresh parses back into dates to find the chain.
		/// </summary>
		private ComboBox comboBoxOptionChain;
		private PictureBox pictureBoxGraph;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose( bool disposing )
		{
			// components is only disposed when it was created and disposal comes from Dispose
			// rather than a finalizer.
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelMinHistBars = new System.Windows.Forms.Label();
			this.labelMaxHistBars = new System.Windows.Forms.Label();
			this.checkBoxCalculateMinMaxHistBars = new System.Windows.Forms.CheckBox();
			this.maskedTextBoxMinHistBars = new System.Windows.Forms.MaskedTextBox();
			this.maskedTextBoxMaxHistBars = new System.Windows.Forms.MaskedTextBox();
			this.labelMinimumDays = new System.Windows.Forms.Label();
			this.labelMaximumDays = new System.Windows.Forms.Label();
			this.maskedTextBoxMinDays = new System.Windows.Forms.MaskedTextBox();
			this.maskedTextBoxMaxDays = new System.Windows.Forms.MaskedTextBox();
			this.buttonRefresh = new System.Windows.Forms.Button();
			this.exListViewResults = new FENRATRA.UX.Controls.ExListView();
			this.columnHeaderStartDate = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderCorrelation = new System.Windows.Forms.ColumnHeader();
			this.labelOptionChain = new System.Windows.Forms.Label();
			this.comboBoxOptionChain = new System.Windows.Forms.ComboBox();
			this.pictureBoxGraph = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxGraph)).BeginInit();
			this.SuspendLayout();
			// 
			// labelMinHistBars
			// 
			this.labelMinHistBars.AutoSize = true;
			this.labelMinHistBars.Enabled = false;
			this.labelMinHistBars.Location = new System.Drawing.Point(12, 38);
			this.labelMinHistBars.Name = "labelMinHistBars";
			this.labelMinHistBars.Size = new System.Drawing.Size(147, 13);
			this.labelMinHistBars.TabIndex = 0;
			this.labelMinHistBars.Text = "Minimum # of Histogram Bars:";
			// 
			// labelMaxHistBars
			// 
			this.labelMaxHistBars.AutoSize = true;
			this.labelMaxHistBars.Enabled = false;
			this.labelMaxHistBars.Location = new System.Drawing.Point(12, 64);
			this.labelMaxHistBars.Name = "labelMaxHistBars";
			this.labelMaxHistBars.Size = new System.Drawing.Size(150, 13);
			this.labelMaxHistBars.TabIndex = 1;
			this.labelMaxHistBars.Text = "Maximum # of Histogram Bars:";
			// 
			// checkBoxCalculateMinMaxHistBars
			// 
			this.checkBoxCalculateMinMaxHistBars.AutoSize = true;
			this.checkBoxCalculateMinMaxHistBars.Checked = true;
			this.checkBoxCalculateMinMaxHistBars.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxCalculateMinMaxHistBars.Location = new System.Drawing.Point(12, 12);
			this.checkBoxCalculateMinMaxHistBars.Name = "checkBoxCalculateMinMaxHistBars";
			this.checkBoxCalculateMinMaxHistBars.Size = new System.Drawing.Size(196, 17);
			this.checkBoxCalculateMinMaxHistBars.TabIndex = 2;
			this.checkBoxCalculateMinMaxHistBars.Text = "Calculate Number of Histogram Bars";
			this.checkBoxCalculateMinMaxHistBars.UseVisualStyleBackColor = true;
			// 
			// maskedTextBoxMinHistBars
			// 
			this.maskedTextBoxMinHistBars.Enabled = false;
			this.maskedTextBoxMinHistBars.Location = new System.Drawing.Point(171, 35);
			this.maskedTextBoxMinHistBars.Mask = "0000";
			this.maskedTextBoxMinHistBars.Name = "maskedTextBoxMinHistBars";
			this.maskedTextBoxMinHistBars.Size = new System.Drawing.Size(44, 20);
			this.maskedTextBoxMinHistBars.TabIndex = 3;
			// 
			// maskedTextBoxMaxHistBars
			// 
			this.maskedTextBoxMaxHistBars.Enabled = false;
			this.maskedTextBoxMaxHistBars.Location = new System.Drawing.Point(171, 61);
			this.maskedTextBoxMaxHistBars.Mask = "0000";
			this.maskedTextBoxMaxHistBars.Name = "maskedTextBoxMaxHistBars";
			this.maskedTextBoxMaxHistBars.Size = new System.Drawing.Size(44, 20);
			this.maskedTextBoxMaxHistBars.TabIndex = 4;
			// 
			// labelMinimumDays
			// 
			this.labelMinimumDays.AutoSize = true;
			this.labelMinimumDays.Location = new System.Drawing.Point(12, 90);
			this.labelMinimumDays.Name = "labelMinimumDays";
			this.labelMinimumDays.Size = new System.Drawing.Size(134, 13);
			this.labelMinimumDays.TabIndex = 6;
			this.labelMinimumDays.Text = "Minimum # of Days to Use:";
			// 
			// labelMaximumDays
			// 
			this.labelMaximumDays.AutoSize = true;
			this.labelMaximumDays.Location = new System.Drawing.Point(12, 116);
			this.labelMaximumDays.Name = "labelMaximumDays";
			this.labelMaximumDays.Size = new System.Drawing.Size(137, 13);
			this.labelMaximumDays.TabIndex = 7;
			this.labelMaximumDays.Text = "Maximum # of Days to Use:";
			// 
			// maskedTextBoxMinDays
			// 
			this.maskedTextBoxMinDays.Location = new System.Drawing.Point(155, 87);
			this.maskedTextBoxMinDays.Mask = "0000";
			this.maskedTextBoxMinDays.Name = "maskedTextBoxMinDays";
			this.maskedTextBoxMinDays.Size = new System.Drawing.Size(60, 20);
			this.maskedTextBoxMinDays.TabIndex = 8;
			this.maskedTextBoxMinDays.Text = "35";
			// 
			// maskedTextBoxMaxDays
			// 
			this.maskedTextBoxMaxDays.Location = new System.Drawing.Point(155, 113);
			this.maskedTextBoxMaxDays.Mask = "0000";
			this.maskedTextBoxMaxDays.Name = "maskedTextBoxMaxDays";
			this.maskedTextBoxMaxDays.Size = new System.Drawing.Size(60, 20);
			this.maskedTextBoxMaxDays.TabIndex = 9;
			this.maskedTextBoxMaxDays.Text = "100";
			// 
			// buttonRefresh
			// 
			this.buttonRefresh.Location = new System.Drawing.Point(15, 166);
			this.buttonRefresh.Name = "buttonRefresh";
			this.buttonRefresh.Size = new System.Drawing.Size(200, 33);
			this.buttonRefresh.TabIndex = 10;
			this.buttonRefresh.Text = "Refresh";
			this.buttonRefresh.UseVisualStyleBackColor = true;
			this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
			// 
			// exListViewResults
			// 
			this.exListViewResults.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left));
			this.exListViewResults.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderStartDate,
            this.columnHeaderCorrelation});
			this.exListViewResults.Location = new System.Drawing.Point(12, 205);
			this.exListViewResults.Name = "exListViewResults";
			this.exListViewResults.OwnerDraw = true;
			this.exListViewResults.Size = new System.Drawing.Size(203, 389);
			this.exListViewResults.Sortable = true;
			this.exListViewResults.TabIndex = 11;
			this.exListViewResults.UseCompatibleStateImageBehavior = false;
			this.exListViewResults.View = System.Windows.Forms.View.Details;
			// 
			// columnHeaderStartDate
			// 
			this.columnHeaderStartDate.Text = "Start Date";
			this.columnHeaderStartDate.Width = 76;
			// 
			// columnHeaderCorrelation
			// 
			this.columnHeaderCorrelation.Text = "Correlation";
			this.columnHeaderCorrelation.Width = 100;
			// 
			// labelOptionChain
			// 
			this.labelOptionChain.AutoSize = true;
			this.labelOptionChain.Location = new System.Drawing.Point(12, 142);
			this.labelOptionChain.Name = "labelOptionChain";
			this.labelOptionChain.Size = new System.Drawing.Size(71, 13);
			this.labelOptionChain.TabIndex = 12;
			this.labelOptionChain.Text = "Option Chain:";
			// 
			// comboBoxOptionChain
			// 
			this.comboBoxOptionChain.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxOptionChain.FormattingEnabled = true;
			this.comboBoxOptionChain.Location = new System.Drawing.Point(89, 139);
			this.comboBoxOptionChain.Name = "comboBoxOptionChain";
			this.comboBoxOptionChain.Size = new System.Drawing.Size(126, 21);
			this.comboBoxOptionChain.TabIndex = 13;
			// 
			// pictureBoxGraph
			// 
			this.pictureBoxGraph.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pictureBoxGraph.Location = new System.Drawing.Point(221, 12);
			this.pictureBoxGraph.Name = "pictureBoxGraph";
			this.pictureBoxGraph.Size = new System.Drawing.Size(723, 582);
			this.pictureBoxGraph.TabIndex = 14;
			this.pictureBoxGraph.TabStop = false;
			this.pictureBoxGraph.Resize += new System.EventHandler(this.pictureBoxGraph_Resize);
			this.pictureBoxGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxGraph_Paint);
			// 
			// frmPriceDistributionVsOptionPrices
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(956, 606);
			this.Controls.Add(this.pictureBoxGraph);
			this.Controls.Add(this.comboBoxOptionChain);
			this.Controls.Add(this.labelOptionChain);
			this.Controls.Add(this.exListViewResults);
			this.Controls.Add(this.buttonRefresh);
			this.Controls.Add(this.maskedTextBoxMaxDays);
			this.Controls.Add(this.maskedTextBoxMinDays);
			this.Controls.Add(this.labelMaximumDays);
			this.Controls.Add(this.labelMinimumDays);
			this.Controls.Add(this.maskedTextBoxMaxHistBars);
			this.Controls.Add(this.maskedTextBoxMinHistBars);
			this.Controls.Add(this.checkBoxCalculateMinMaxHistBars);
			this.Controls.Add(this.labelMaxHistBars);
			this.Controls.Add(this.labelMinHistBars);
			this.Name = "frmPriceDistributionVsOptionPrices";
			this.Text = "frmPriceDistributionVsOptionPrices";
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxGraph)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
				#endregion
		#endregion
	}
}
