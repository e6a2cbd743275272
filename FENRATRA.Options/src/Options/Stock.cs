/*
 * Holds one underlying's last, open, high and low prices and an up flag. Every price starts at
 * float.MinValue, which Empty returns as the "not set" marker. Fill uses that marker to merge one
 * snapshot into another, and Clone gives an independent copy carrying the symbol, the flag and all
 * four prices.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("6364DAB6-FC9D-44ee-B7C2-99ADF4D8D8D6")]
    [ComVisible(true)]
    public class Stock : ICloneable<Stock>, ICloneable
    {
        /// <summary>
        /// Starting at the same value Empty returns is what makes Fill treat a price as unset until
        /// something assigns it.
        /// </summary>
        private float open = float.MinValue;
        private float last = float.MinValue;
        private float high = float.MinValue;
        private float low = float.MinValue;
        /// <summary>
        /// Starts true. Clone copies it, but Fill never does.
        /// </summary>
        private bool up = true;

        public Stock()
        {
        }
        /// <summary>
        /// Used by Clone to carry the symbol into the copy.
        /// </summary>
        internal Stock(string symbol)
        {
            Symbol = symbol;
        }

        public float Empty
        {
            get { return float.MinValue; }
        }

        public string Symbol { get; set; }

        public bool Up
        {
            get { return up; }
            set { up = value; }
        }

        public float Last
        {
            get { return last; }
            set { last = value; }
        }

        public float Open
        {
            get { return open; }
            set { open = value; }
        }

        public float High
        {
            get { return high; }
            set { high = value; }
        }

        public float Low
        {
            get { return low; }
            set { low = value; }
        }

        /// <summary>
        /// Copies this stock's prices into any prices
        /// not defined in the stock given.
        /// </summary>
        /// <param name="newStock">Stock to fill</param>
        public void Fill(Stock newStock)
        {
            // A target price equal to the sentinel takes this stock's value, even when that value
            // is itself Empty. Prices already set on the target stay as they are, and Symbol and
            // Up are left alone.
            if (newStock.Last == Empty)
            {
                newStock.Last = Last;
            }
            if (newStock.Open == Empty)
            {
                newStock.Open = Open;
            }
            if (newStock.High == Empty)
            {
                newStock.High = High;
            }
            if (newStock.Low == Empty)
            {
                newStock.Low = Low;
            }
        }

        #region ICloneable<Stock> Members

        public Stock Clone()
        {
            return new Stock(Symbol)
            {
                Up = Up,
                Open = this.Open,
                Last = Last,
                High = High,
                Low = Low,
            };
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
