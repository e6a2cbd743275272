/*
 * Files quotes by option type, then by strike in a strike-sorted list, so each type and strike
 * holds one quote. Add decides which quote survives a clash, while the option indexer and Contains
 * look up by an option's type and strike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [Guid("961C1594-CDC9-4982-BF30-851B84424EDA")]
    [ComDefaultInterface(typeof(IStockOptionQuotes))]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class StockOptionQuotes :
        Dictionary<StockOptionType, SortedList<float, StockOptionQuote>>,
        IStockOptionQuotes
    {
        public void Add(StockOptionQuote quote)
        {
            if (!ContainsKey(quote.Option.Type))
            {
                Add(quote.Option.Type,
                    new SortedList<float, StockOptionQuote>());
            }
            if (this[quote.Option.Type].ContainsKey(quote.Option.Strike))
            {
                // Replace a quote when the new ask is not lower
                if (quote.Ask >= this[quote.Option.Type][quote.Option.Strike].Ask)
                {
                    this[quote.Option.Type].Remove(quote.Option.Strike);
                }
                else
                {
                    return;
                }
            }
            this[quote.Option.Type].Add(quote.Option.Strike, quote);
        }
        public StockOptionQuote this[StockOption option]
        {
            get
            {
                // Throws if the type or strike is absent, which Contains checks first. The setter
                // needs the type's list to exist, then adds or overwrites without Add's ask rule.
                return this[option.Type][option.Strike];
            }
            set
            {
                this[option.Type][option.Strike] = value;
            }
        }
        public bool Contains(StockOption option)
        {
            return ContainsKey(option.Type) && this[option.Type].ContainsKey(option.Strike);
        }
    }
}
