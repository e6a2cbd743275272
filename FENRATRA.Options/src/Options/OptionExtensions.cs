using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using FENRATRA.Options;

namespace FENRATRA.Options
{
    public static class OptionExtensions
    {
        public static StockOption ATM(this IEnumerable<StockOption> self, float last)
        {
            int throwOut;
            return ATM(self, last, out throwOut);
        }


        /// <summary>
        /// Assumes self is sorted by ascending Strike. On return, index is the zero-based position
        /// of the returned option. For strikes 10, 15, 20 and last 16, it returns 15 with index 1.
        /// For an empty sequence it returns null and leaves index at 1.
        /// </summary>
        public static StockOption ATM(this IEnumerable<StockOption> self, float last, out int index)
        {
            index = 1; //this is the most common index since calls are (index+x) and puts are (index -x). you can positively or negatively adjust the index by adding or subtracting from this default value

            //are there no options?
            IEnumerator<StockOption> enumerator = self.GetEnumerator();
            if (!enumerator.MoveNext()) return null; //IF you return nothing from this method be sure to check for nulls so the program doesnt "poop out"

            //Grab first one
            StockOption prev = enumerator.Current;

            //start looping
            while (enumerator.MoveNext())
            {
                // When this line runs, index equals the zero-based position of op, because it
                // starts at 1 for the second element and gains one per lower strike passed.
                StockOption op = enumerator.Current;

                //Equality ends it (hopefully doesnt happen very often, but if it does save us the trouble of all the floating point rounding math)
                if (last == op.Strike) return op;

                //Pre crossing over we track the previous option
                if (last > op.Strike)
                {
                    prev = op;
                    index++;
                    continue;
                }

                //At crossing point we decide which one our last (IE stock price) is closer to.
                if (last < op.Strike)
                {
                    //We just assume that "straight down the middle" is closer to this option. That is up to you to change/improve.
                    if (Math.Abs(last - op.Strike) <= last - prev.Strike) return op;
                    else
                    {
                        index--; //we need to decrease our index as we return the previous option rather than the "current" option
                        return prev;
                    }
                }
            }

            index--; //no strike is above the last, so the final option is the closest one
            return prev;
        }

        public static IEnumerable<StockOption> SurroundingOptions(this IList<StockOption> self, float last, int strikesOut)
        {
            int throwOut;
            ATM(self, last, out throwOut);
            return SurroundingOptions(self, strikesOut, throwOut);
        }

        /// <summary>
        /// This method does not yield, so ATM runs and atm is set at call time, not when the result
        /// is enumerated.
        /// </summary>
        public static IEnumerable<StockOption> SurroundingOptions(this IList<StockOption> self, float last, int strikesOut, out int atm)
        {
            ATM(self, last, out atm);
            return SurroundingOptions(self, strikesOut, atm);
        }

        /// <summary>
        /// The list is read only when enumerated. Center must be a valid index. The lower side is
        /// clipped at 0 and the upper side at Count, so fewer than strikesOut options may appear on
        /// either side.
        /// </summary>
        public static IEnumerable<StockOption> SurroundingOptions(this IList<StockOption> self, int strikesOut, int center)
        {
            int start = center - strikesOut;
            int first = (start > 0 ? start : 0); 
            for (int i = first; i < center; i++)
            {
                yield return self[i];
            }
            yield return self[center];
            for (int i = center + 1; (i <= center + strikesOut) && (i < self.Count); i++) //be conscious of your friends Indexer. He doesnt like to be messed with
            {
                yield return self[i];
            }
        }
    }
}
