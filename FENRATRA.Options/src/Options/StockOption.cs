/*
 * Describes one option contract by symbol, strike and call-or-put type, exposed to COM only
 * through IStockOption. InTheMoney and OutOfTheMoney classify it against the underlying's last
 * price, while CompareTo and Equals order and match options by strike alone.
 */
using System;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IStockOption))]
    [Guid("88623EF6-D343-4c1a-B182-A19DBF617362")]
    [ComVisible(true)]
    public class StockOption : IStockOption, IComparable<StockOption>, IEquatable<StockOption>
    {
        private String symbol;
        private float strike;
        private StockOptionType type;

        public StockOption()
        {
            //Empty
        }
        public StockOption(String symbol, float strike, StockOptionType type)
        {
            this.symbol = symbol;
            this.strike = strike;
            this.type = type;
        }

        public String Symbol
        {
            get { return symbol; }
            set { symbol = value; }
        }
        public float Strike
        {
            get { return strike; }
            set { strike = value; }
        }
        public StockOptionType Type
        {
            get { return type; }
            set { type = value; }
        }

        public bool InTheMoney(float last)
        {
            // Any type other than Call takes the put rule. A last price equal to the strike is not
            // in the money: a call at strike 50 returns false with last 50 and true with last 51.
            return Type == StockOptionType.Call
                ? Strike < last
                : Strike > last;
        }

        public bool OutOfTheMoney(float last)
        {
            // Plain negation, so an at-the-money option counts as out of the money.
            return !InTheMoney(last);
        }

        #region IComparable<StockOption> Members

        public int CompareTo(StockOption other)
        {
            // A null other sorts before this option. Otherwise strikes are compared directly, so
            // 45 against 50 gives -1.
            return other == null
                ? 1
                : Strike == other.Strike
                    ? 0
                    : Strike > other.strike
                        ? 1
                        : -1;
        }
        #endregion

        #region IEquatable<StockOption> Members

        public bool Equals(StockOption other)
        {
            // Two options with the same strike are equal here even when their symbols or types
            // differ.
            return CompareTo(other) == 0;
        }

        #endregion
    }
}
