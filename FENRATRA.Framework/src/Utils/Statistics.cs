using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRATRA.Utils {
    /// <summary>
    /// A collection of methods for calculating various statistical analysises.
    /// </summary>
    public class Statistics {
        /// <summary>
        /// Calculates the skewed normal distribution deviation
        /// and correlation for the specified values. The values
        /// need not be given in any specific order.
        /// </summary>
        /// <param name="mean">The mean of the values.</param>
        /// <param name="deviation">The SkewD of the values.</param>
        /// <param name="correlation">The skewed normal distribution 
        /// distance from the trend line.</param>
        /// <param name="values">The values to inspect.</param>
        public static void CalculateDeviationAndCorrelation(out double mean, out double deviation, out double correlation, IList<double> values) {
            // Sort the values by value.
            List<double> sorted = new List<double>(values);
            // The mean and deviation below are taken over the values in their given order; only
            // the correlation pass pairs expected quantiles with the sorted copy.
            sorted.Sort();

            // Calculate the mean.
            mean = 0;
            for (int i = 0; i < sorted.Count; i++) {
                mean += values[i];
            }
            // An empty list divides by zero here and the mean becomes NaN.
            mean /= sorted.Count;

            // Now at this point we should have the mean.
            // Calculate the deviation/SkewD
            deviation = 0;
            for (int i = 0; i < values.Count; i++) {
                deviation += Math.Pow(mean - values[i], 2.0);
            }
            // Divides by n - 1, the sample deviation; a single value divides by zero and the
            // deviation becomes NaN or infinity.
            deviation /= (values.Count - 1);
            deviation = Math.Sqrt(deviation);

            // Calculate the deviation over the skewed normal
            // distribution curve.
            double y = 0;
            double s1 = 0;
            double s2 = 0;

            // Each value gets the midpoint of its own probability slice, so 4 values use 0.125,
            // 0.375, 0.625 and 0.875 and never reach 0 or 1.
            double interval = 1.0 / (double)values.Count;
            double percent = interval / 2;

            for (int i = 0; i < sorted.Count; i++) {
                // Calcualte a Z-score based on the percentage
                double score = CalculateZValue(percent);
                // CalculateZValue returns the absolute score, so the sign below the median is
                // restored here.
                if (percent < 0.5) {
                    // Invert the value if percentage is less than 0.5
                    // because the equation requires it.
                    score = score * -1;
                }

                // Calculate the coordinates
                double Yvalue = deviation * score + mean;

                // These sums give a correlation through the origin between the expected normal
                // values and the sorted data; nothing subtracts the means first.
                y += Yvalue * sorted[i];
                s1 += Yvalue * Yvalue;
                s2 += sorted[i] * sorted[i];

                percent = percent + interval;
            }

            // A result near 1 means the sorted data follow a normal curve with this mean and
            // deviation.
            correlation = y / Math.Sqrt(s1 * s2);
        }

        /// <summary>
        /// Returns the standard normal cumulative probability of z from polynomial fits; past |z| =
        /// 6 it returns exactly 0 or 1.
        /// </summary>
        private static double poz(double z) {
            double y, x, w;

            if (z == 0.0) {
                x = 0.0;
            } else {
                y = 0.5 * Math.Abs(z);
                // Beyond this point the polynomial fit is not used and the probability is treated
                // as fully saturated.
                if (y > (3.0)) {
                    x = 1.0;
                } else if (y < 1.0) {
                    w = y * y;
                    x = ((((((((0.000124818987 * w
                               - 0.001075204047) * w + 0.005198775019) * w
                             - 0.019198292004) * w + 0.059054035642) * w
                           - 0.151968751364) * w + 0.319152932694) * w
                         - 0.531923007300) * w + 0.797884560593) * y * 2.0;
                } else {
                    y = y - 2.0;
                    x = (((((((((((((-0.000045255659 * y
                                     + 0.000152529290) * y - 0.000019538132) * y
                                   - 0.000676904986) * y + 0.001390604284) * y
                                 - 0.000794620820) * y - 0.002034254874) * y
                               + 0.006549791214) * y - 0.010557625006) * y
                             + 0.011630447319) * y - 0.009279453341) * y
                           + 0.005353579108) * y - 0.002141268741) * y
                         + 0.000535310849) * y + 0.999936657524;
                }
            }
            // x is the two-sided area, so it is folded into a one-sided probability by the sign of
            // z.
            return z > 0 ? (x + 1.0) * 0.5 : (1.0 - x) * 0.5;
        }

        /// <summary>
        /// A Z-score is a standardized way of looking at a value in a distribution.
        /// </summary>
        /// <param name="p">The value.</param>
        public static double CalculateZValue(double p) {
            // Bisects z on [-6, 6], the range where poz still varies.
            double minz = -6.0, maxz = 6.0, zval = 0.0;

            if (p < 0.0 || p > 1.0) {
                // Out-of-range input returns -1, which a caller cannot tell apart from a score,
                // since valid results are never negative.
                return (-1.0);
            }

            // Halves the interval until it is narrower than 1e-6, roughly 24 passes.
            while ((maxz - minz) > 0.000001) {
                double pval = poz(zval);
                if (pval > p) {
                    maxz = zval;
                } else {
                    minz = zval;
                }
                zval = (maxz + minz) * 0.5;
            }

            // Only the magnitude is returned, so 0.1 and 0.9 both give about 1.28; callers must
            // reapply the sign.
            return (Math.Abs(zval));
        }

        /// <summary>
        /// Gets the Y coordinate of an isolated skewed normal distribution 
        /// curve at the specified X value.
        /// </summary>
        /// <param name="x">The X value.</param>
        /// <param name="mean">The mean of the values.</param>
        /// <param name="deviation">The SkewD of the values.</param>
        /// <returns>A double giving the Y coordinate of the curve at the
        /// specified X value.</returns>
        public static double GetYCoordinateForDeviationAtX(double x, double mean, double deviation) {
            // This is the plain normal density; the result is infinite or NaN when the deviation
            // is 0.
            return 1.0 / (Math.Sqrt(2 * Math.PI) * deviation) * Math.Exp(-0.5 * ((x - mean) / deviation) * ((x - mean) / deviation));
        }

        /// <summary>
        /// Performs the iterations to get the best index inside the
        /// open or closed market.
        /// </summary>
        /// <param name="maxDaysBack">The maximum relative index past which
        /// to stop looking for the best start index.</param>
        /// <param name="minDaysBack">The minimum relative index at which
        /// to start looking for the best start index.</param>
        /// <param name="prices">The prices.</param>
        /// <returns>An int giving the best start index.</returns>
        public static int GetBestStartIndex(int minDaysBack, int maxDaysBack, StockPrice[] prices) {
            int best = -1;
            double lowest = 0;

            int max = maxDaysBack;
            int min = minDaysBack;

            // First sanity check the two boundaries.
            while (prices.Length - max <= 0) {
                max--;
            }

            while (prices.Length - min <= 0) {
                min--;
            }

            // Verify that min < max, if that's not met, flip.
            if (max < min) {
                int temp = max;
                max = min;
                min = temp;
            }

            // Returns the single possible start index instead of running the search.
            if (min == max) {
                // If there's an equal max and min, then don't bother looping, return.
                return prices.Length - min;
            }

            // Subtract max from the start, loop until we reach global start
            for (int i = prices.Length - max; i < prices.Length - min; i++) {
                // Index 0 is skipped, so every candidate window starts at 1 or later.
                while (i < 1) {
                    i++;
                }

                double center, width, alpha;

                GetSkewedDistributionCorrelationForPrices(prices, i, out center, out width, out alpha);

                // Keeps the start whose correlation is closest to 1; lowest begins at 0, so the
                // first candidate with any alpha between 0 and 2 is taken.
                if (Math.Abs(1 - alpha) < Math.Abs(1 - lowest)) {
                    lowest = alpha;
                    best = i;
                }
            }

            // No improving candidate was found, for example when every alpha was NaN, so the fall
            // back is the nearest allowed start.
            if (best == -1)
                best = prices.Length - min;

            return best;
        }

        /// <summary>
        /// Fits an exponential trend to closes from startIndex on, then measures how normally the
        /// residuals spread around it.
        /// </summary>
        private static void GetSkewedDistributionCorrelationForPrices(StockPrice[] prices, int startIndex, out double lowestLow, out double highestHigh, out double correlation) {
            List<double> y = new List<double>();
            double prTimesPo = 0;
            double ls = 0;
            double po = 0;
            double cPrTimesPo = 0;
            double pr2 = 0;
            double absoluteLow = double.MaxValue;
            double absoluteHigh = double.MinValue;
            highestHigh = double.MinValue;
            lowestLow = double.MaxValue;

            for (int i = startIndex; i < prices.Length; i++) {
                #region Range between Open and Close
                {
                    if (prices[i].Close < lowestLow)
                        lowestLow = prices[i].Close;
                    if (prices[i].Close > highestHigh)
                        highestHigh = prices[i].Close;
                }
                #endregion

                #region Absolute Low and High
                {
                    // A zero low is ignored as missing data.
                    if (prices[i].Low < absoluteLow && prices[i].Low != 0)
                        absoluteLow = prices[i].Low;
                    if (prices[i].High > absoluteHigh)
                        absoluteHigh = prices[i].High;
                    if (prices[i].Close < absoluteLow)
                        absoluteLow = prices[i].Close;
                    if (prices[i].Close > absoluteHigh)
                        absoluteHigh = prices[i].Close;
                }
                #endregion

                #region Exponential Regression
                {
                    // A close of 0 gives negative infinity and a negative close gives NaN, which
                    // then spreads through every sum.
                    double ipr = Math.Log(prices[i].Close);
                    // Position is shifted by one, and the same shift is used when the trend is
                    // rebuilt below.
                    double ipo = i - 1;

                    po += ipo;
                    pr2 += ipr;
                    cPrTimesPo += ipo * ipo;
                    prTimesPo += ipo * ipr;
                    ls += ipr * ipr;
                }
                #endregion
            }

            // Exponential Regression
            {

                // With a single price this is 0 and is replaced by 1, so the slope becomes 0 and
                // no division by zero happens.
                double dividor = (prices.Length - startIndex) * cPrTimesPo - po * po;
                if (dividor == 0)
                    dividor = 1;
                double ca = (cPrTimesPo * pr2 - po * prTimesPo) / dividor;
                double cb = ((prices.Length - startIndex) * prTimesPo - po * pr2) / dividor;
                double lr = ca + cb * (prices.Length - 1);
                double czr = Math.Exp(lr);

                double mean = 0;
                double pitick = 0;
                correlation = 0;

                for (int i = startIndex; i < prices.Length; i++) {
                    // The fitted trend value for day i; the residual is the actual close minus
                    // this value.
                    double y1 = Math.Exp(ca + cb * (i - 1));
                    y.Add(prices[i].Close - y1);
                }

                CalculateDeviationAndCorrelation(out mean, out pitick, out correlation, y);
            }
        }

        /// <summary>
        /// Represents one day of prices for a particular symbol.
        /// </summary>
        [Guid("C3C9C064-DF8E-4156-9F7C-AA459370230F"), ComVisible(true)]
        public struct StockPrice {
            /// <summary>
            /// The date as the host lays it out, an OLE Automation date (what a DateTime field
            /// marshals as); Mono marshals no DateTime field, so Date converts this one.
            /// </summary>
            [MarshalAs(UnmanagedType.R8)]
            public double OADate;
            public DateTime Date { get { return DateTime.FromOADate(OADate); } set { OADate = value.ToOADate(); } }
            [MarshalAs(UnmanagedType.R4)]
            public float Open;
            [MarshalAs(UnmanagedType.R4)]
            public float High;
            [MarshalAs(UnmanagedType.R4)]
            public float Low;
            [MarshalAs(UnmanagedType.R4)]
            public float Close;
            [MarshalAs(UnmanagedType.U8)]
            public ulong Volume;
            [MarshalAs(UnmanagedType.R4)]
            public float Split;
            [MarshalAs(UnmanagedType.I1)]
            public byte Bad;
            /// <summary>
            /// A BSTR, which Mono does not marshal inside a structure; CandlestickPattern reads it.
            /// </summary>
            public IntPtr CandlestickPatternBStr;
            public string CandlestickPattern { get { return CandlestickPatternBStr == IntPtr.Zero ? null : Marshal.PtrToStringBSTR(CandlestickPatternBStr); } }
            [MarshalAs(UnmanagedType.VariantBool)]
            public bool Buy;
            [MarshalAs(UnmanagedType.VariantBool)]
            public bool Sell;
        }
    }
}
