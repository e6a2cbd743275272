/*
 * Groups the put and call collections for one expiry and keeps Expiration and DaysToExpire in
 * step. Setting either one recomputes the other against today's date, so the stored day count goes
 * stale as the calendar moves on. The indexer picks the puts or the calls by option type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FENRATRA.Options
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("566521D2-4FBA-4705-A075-9D691B5FE200")]
    [ComVisible(true)]
    public class StockOptionChain
    {
        private int daysToExpire;
        private DateTime expiration;
        private StockOptionCollection puts = new StockOptionCollection();
        private StockOptionCollection calls = new StockOptionCollection();

        public StockOptionChain()
        {
            //Empty
        }

        public StockOptionChain(int days)
        {
            // Goes through the Expiration setter, so DaysToExpire comes out equal to days even
            // though the stored time keeps the current time of day.
            Expiration = DateTime.Now.Add(new TimeSpan(days, 0, 0, 0));
        }

        public StockOptionChain(DateTime expiration)
        {
            Expiration = expiration;
        }

        public StockOptionCollection this[StockOptionType key]
        {
            get
            {
                // Both has no single collection, so it is rejected. Any other non-Call type maps
                // to Puts.
                if (key == StockOptionType.Both)
                {
                    throw new ArgumentException("Can not specify 'both' option types", "key");
                }
                else
                {
                    return key == StockOptionType.Call ? Calls : Puts;
                }
            }
        }

        public DateTime Expiration
        {
            get { return expiration; }
            set
            {
                expiration = value;
                // Only the date parts count, so an expiry later today gives 0 and a past date
                // gives a negative count. For example, tomorrow at 16:00 gives 1.
                daysToExpire = (int)value.Date.Subtract(DateTime.Today).TotalDays;
            }
        }

        public int DaysToExpire
        {
            get { return daysToExpire; }
            set
            {
                daysToExpire = value;
                // Midnight of the expiry day, so the same chain read again has the same
                // Expiration.
                expiration = DateTime.Today.AddDays(value);
            }
        }


        public StockOptionCollection Puts { get { return puts; } set { puts = value; } }
        public StockOptionCollection Calls { get { return calls; } set { calls = value; } }
    }

    class StockOptionChainCollection : List<StockOptionChain>
    {
    }

}
