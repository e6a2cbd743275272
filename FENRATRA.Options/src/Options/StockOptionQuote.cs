/*
 * Holds one option's market quote and Greeks as floats, each starting at float.MinValue, which
 * Empty returns as the unset marker. TimeValue checks that marker before subtracting, and Fill
 * uses it to merge one quote into another. Decay, Ending and K together model the option's value
 * sliding from today's bid toward its payoff at expiry after an assumed move in the underlying.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [Guid("6D887234-E644-405c-BBE5-6A86CE7495DF")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    public class StockOptionQuote
    {
        private StockOption option;
        private string symbol;
        private float bid = float.MinValue;
        private float ask = float.MinValue;
        private float volume = float.MinValue;
        private float openInterest = float.MinValue;
        private float theoVal = float.MinValue;
        private float impVolatility = float.MinValue;
        private float intrinsic = float.MinValue;
        private float vega = float.MinValue;
        private float delta = float.MinValue;
        private float rho = float.MinValue;
        private float theta = float.MinValue;
        private float gamma = float.MinValue;

        public StockOptionQuote()
        {
            //Empty
        }
        /// <summary>
        /// Option must be set, here or through the property, before Decay or Ending run, since both
        /// read its type and strike.
        /// </summary>
        public StockOptionQuote(StockOption option)
        {
            this.option = option;
        }

        public float Empty
        {
            get { return float.MinValue; }
        }

        public StockOption Option
        {
            get { return option; }
            set { option = value; }
        }

        public string Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }

        public float Bid
        {
            get { return bid; }
            set { bid = value; }
        }

        public float Ask
        {
            get { return ask; }
            set { ask = value; }
        }

        public float Volume
        {
            get { return volume; }
            set { volume = value; }
        }

        public float OpenInterest
        {
            get { return openInterest; }
            set { openInterest = value; }
        }

        public float TheoVal
        {
            get { return theoVal; }
            set { theoVal = value; }
        }

        public float ImpVolatility
        {
            get { return impVolatility; }
            set { impVolatility = value; }
        }

        public float Intrinsic
        {
            get { return intrinsic; }
            set { intrinsic = value; }
        }

        public float Vega
        {
            get { return vega; }
            set { vega = value; }
        }

        public float Delta
        {
            get { return delta; }
            set { delta = value; }
        }

        public float Rho
        {
            get { return rho; }
            set { rho = value; }
        }

        public float Theta
        {
            get { return theta; }
            set { theta = value; }
        }

        public float Gamma
        {
            get { return gamma; }
            set { gamma = value; }
        }

        public float TimeValue
        {
            get
            {
                // Needs both ask and intrinsic. For example, ask 2.50 and intrinsic 1.00 give
                // 1.50, and if either is unset the result is Empty.
                return ask != Empty && intrinsic != Empty
                    ? ask - intrinsic
                    : Empty;
            }
        }

        /// <summary>
        /// Copies this quote's properties into any properties
        /// not defined in the quote given.
        /// </summary>
        /// <param name="newQuote">Quote to fill</param>
        public void Fill(StockOptionQuote newQuote)
        {
            // Each field is copied only when the target's value is exactly the sentinel, so values
            // already set on the target win. Option and Symbol are never copied.
            if (newQuote.Bid == Empty)
            {
                newQuote.Bid = Bid;
            }
            if (newQuote.Ask == Empty)
            {
                newQuote.Ask = Ask;
            }
            if (newQuote.Volume == Empty)
            {
                newQuote.Volume = Volume;
            }
            if (newQuote.OpenInterest == Empty)
            {
                newQuote.OpenInterest = OpenInterest;
            }
            if (newQuote.TheoVal == Empty)
            {
                newQuote.TheoVal = TheoVal;
            }
            if (newQuote.ImpVolatility == Empty)
            {
                newQuote.ImpVolatility = ImpVolatility;
            }
            if (newQuote.Intrinsic == Empty)
            {
                newQuote.Intrinsic = Intrinsic;
            }
            if (newQuote.Vega == Empty)
            {
                newQuote.Vega = Vega;
            }
            if (newQuote.Delta == Empty)
            {
                newQuote.Delta = Delta;
            }
            if (newQuote.Rho == Empty)
            {
                newQuote.Rho = Rho;
            }
            if (newQuote.Theta == Empty)
            {
                newQuote.Theta = Theta;
            }
            if (newQuote.Gamma == Empty)
            {
                newQuote.Gamma = Gamma;
            }
        }

        internal double Decay(float stockLast, float movement, int day, int totalDays)
        {
            // K is given the bid, so exp(K * day) runs from 1 at day 0 to bid - ending + 1 at
            // totalDays, and the result slides from the bid down to the Ending payoff. With bid 3,
            // ending 1 and 10 days: day 0 gives 3, day 5 about 2.27, day 10 gives 1. Negative
            // results are floored at 0.
            double result = Bid -
                Math.Exp(K(Bid, Ending(stockLast, movement), totalDays) * day) + 1;
            return result > 0 ? result : 0;
        }

        internal double Ending(float stockLast, float move)
        {
            double result;
            // The move is added for calls and subtracted for puts, so a positive move means the
            // underlying rises in both cases. With strike 50, last 48 and move 5, a call gives 3
            // and a put gives 0.
            if (Option.Type == StockOptionType.Call)
            {
                result = stockLast + move - Option.Strike;
            }
            else if (Option.Type == StockOptionType.Put)
            {
                result = Option.Strike - move - stockLast;
            }
            else
            {
                // Types other than Call and Put, such as Both, have no payoff.
                throw new InvalidOperationException();
            }
            return result > 0 ? result : 0;
        }

        protected static double K(float ask, double ending, int totalDays)
        {
            // Chosen so that exp(K * totalDays) equals ask - ending + 1, which lets Decay land
            // exactly on the ending value on the last day.
            return Math.Log(ask - ending + 1) / totalDays;
        }
    }
}
