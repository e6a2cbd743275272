/*
 * Reads chain and quote JSON into plain classes through Newtonsoft.Json property mappings, then
 * turns a quote into the library's Stock or StockOptionQuote. TosChain holds the underlying and
 * its series, and each series lists strikes with the call and put symbol strings side by side.
 * TosQuote keeps every numeric field as a raw JArray. Its implicit operators read only element
 * zero of each array through TryGetFloat or TryGetLong, and they copy a field only when that
 * element parses.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FENRATRA.Options.ThinkOrSwim
{
    /// <summary>
    /// Each JsonProperty maps a JSON key to a C# name. A key missing from the JSON leaves its
    /// property at the default, so Series can be null.
    /// </summary>
    class TosChain
    {
        [JsonProperty(PropertyName = "underlying")]
        public String Underlying { get; set; }

        [JsonProperty(PropertyName = "baseType")]
        public String BaseType { get; set; }

        [JsonProperty(PropertyName = "optionSeries")]
        public TosChainSeries[] Series { get; set; }

        [JsonProperty(PropertyName = "error")]
        public String Error { get; set; }
    }


    /// <summary>
    /// One expiry of the chain. Each entry in Pairs couples the call and the put at one strike.
    /// </summary>
    class TosChainSeries
    {
        [JsonProperty(PropertyName = "daysToExpire")]
        public int DaysToExpire { get; set; }

        [JsonProperty(PropertyName = "strikeCount")]
        public int StrikeCount { get; set; }

        /// <summary>
        /// Declared as int, unlike Strike, which is a float and can hold a fractional strike such
        /// as 12.5.
        /// </summary>
        [JsonProperty(PropertyName = "midStrike")]
        public int MidStrike { get; set; }

        [JsonProperty(PropertyName = "optionPairs")]
        public TosOptionPair[] Pairs { get; set; }

    }


    class TosOptionPair
    {
        [JsonProperty(PropertyName = "callOpra")]
        public string CallOpra { get; set; }

        [JsonProperty(PropertyName = "putOpra")]
        public string PutOpra { get; set; }

        [JsonProperty(PropertyName = "strike")]
        public float Strike { get; set; }
    }

    /// <summary>
    /// Wrapper for the "quotelist" array, so a response body can be deserialized straight into
    /// TosQuote objects.
    /// </summary>
    class TosQuoteList
    {
        [JsonProperty(PropertyName = "quotelist")]
        public TosQuote[] Quotes { get; set; }
    }

    /// <summary>
    /// The numeric fields stay as JArray so that the operators below can choose how to parse them.
    /// The raw text may carry a trailing letter or thousands separators.
    /// </summary>
    class TosQuote
    {
        [JsonProperty(PropertyName = "field_Volume")]
        public JArray Volume { get; set; }
        [JsonProperty(PropertyName = "field_BidX")]
        public JArray BidX { get; set; }
        [JsonProperty(PropertyName = "field_AskX")]
        public JArray AskX { get; set; }
        [JsonProperty(PropertyName = "field_LastX")]
        public JArray LastX { get; set; }
        [JsonProperty(PropertyName = "field_Open")]
        public JArray Open { get; set; }
        [JsonProperty(PropertyName = "field_Delta")]
        public JArray Delta { get; set; }
        [JsonProperty(PropertyName = "field_Gamma")]
        public JArray Gamma { get; set; }
        [JsonProperty(PropertyName = "field_Vega")]
        public JArray Vega { get; set; }
        [JsonProperty(PropertyName = "field_Rho")]
        public JArray Rho { get; set; }
        [JsonProperty(PropertyName = "field_Theta")]
        public JArray Theta { get; set; }
        [JsonProperty(PropertyName = "field_TheoPrice")]
        public JArray TheoPrice { get; set; }
        [JsonProperty(PropertyName = "field_OpenInterest")]
        public JArray OpenInterest { get; set; }
        [JsonProperty(PropertyName = "field_ImpVolatility")]
        public JArray ImpVolatility { get; set; }
        [JsonProperty(PropertyName = "field_Intrinsic")]
        public JArray Intrinsic { get; set; }
        [JsonProperty(PropertyName = "field_HighPrice")]
        public JArray High { get; set; }
        [JsonProperty(PropertyName = "field_LowPrice")]
        public JArray Low { get; set; }
        [JsonProperty(PropertyName = "field_NetChg")]
        public JArray NetChg { get; set; }
        [JsonProperty(PropertyName = "field_Size")]
        public JArray Size { get; set; }
        [JsonProperty(PropertyName = "symbol")]
        public String Symbol { get; set; }

        /// <summary>
        /// Fields the feed leaves out stay at Stock's float.MinValue sentinel, which lets Fill
        /// merge partial updates.
        /// </summary>
        public static implicit operator Stock(TosQuote quote)
        {
            // Constructor is internal
            Stock result = new Stock(quote.Symbol);
            result.Symbol = quote.Symbol;
            float temp;
            // Each field follows the same pattern: it is assigned only when the parse succeeds. A
            // null, empty or unparsable array leaves the value that the Stock constructor gave it.
            if (TryGetFloat(quote.LastX, out temp))
            {
                result.Last = temp;
            }
            if (TryGetFloat(quote.Open, out temp))
            {
                result.Open = temp;
            }
            if (TryGetFloat(quote.High, out temp))
            {
                result.High = temp;
            }
            if (TryGetFloat(quote.Low, out temp))
            {
                result.Low = temp;
            }
            return result;
        }

        /// <summary>
        /// Option is left null here; StockOptionQuotes.Add reads quote.Option, so it must be set
        /// before the quote is added.
        /// </summary>
        public static implicit operator StockOptionQuote(TosQuote quote)
        {
            StockOptionQuote result = new StockOptionQuote();
            result.Symbol = quote.Symbol;
            float temp;
            // Bid and Ask are read from the BidX and AskX fields, not from any other keys.
            if (TryGetFloat(quote.BidX, out temp))
            {
                result.Bid = temp;
            }
            if (TryGetFloat(quote.AskX, out temp))
            {
                result.Ask = temp;
            }
            long volume;
            // Volume is parsed as an integer count, then widened to float.
            if (TryGetLong(quote.Volume, out volume))
            {
                // The long widens implicitly to float. A float holds whole numbers exactly only up
                // to 16,777,216, so 16,777,217 is stored as 16,777,216.
                result.Volume = volume;
            }
            if (TryGetFloat(quote.ImpVolatility, out temp))
            {
                result.ImpVolatility = temp;
            }
            if (TryGetFloat(quote.Intrinsic, out temp))
            {
                result.Intrinsic = temp;
            }
            if (TryGetFloat(quote.Vega, out temp))
            {
                result.Vega = temp;
            }
            if (TryGetFloat(quote.Delta, out temp))
            {
                result.Delta = temp;
            }
            if (TryGetFloat(quote.Rho, out temp))
            {
                result.Rho = temp;
            }
            if (TryGetFloat(quote.Theta, out temp))
            {
                result.Theta = temp;
            }
            if (TryGetFloat(quote.Gamma, out temp))
            {
                result.Gamma = temp;
            }
            if (TryGetFloat(quote.OpenInterest, out temp))
            {
                result.OpenInterest = temp;
            }
            if (TryGetFloat(quote.TheoPrice, out temp))
            {
                // The feed's TheoPrice field is stored in TheoVal.
                result.TheoVal = temp;
            }
            if (TryGetFloat(quote.ImpVolatility, out temp))
            {
                result.ImpVolatility = temp;
            }
            return result;
        }
        /// <summary>
        /// Only the first array element is read. A missing or empty array returns false.
        /// </summary>
        private static bool TryGetLong(JArray array, out long value)
        {
            // The long.MinValue start survives only through the early return. Int64.TryParse sets
            // value to 0 when it fails. No decimal point is allowed, so "12.0" returns false, and
            // the callers then skip the assignment.
            value = long.MinValue;
            if (array == null || array.Count == 0)
            {
                return false;
            }
            // Invariant culture with thousands separators allowed, so "1,234" parses as 1234
            // whatever the machine locale is.
            return Int64.TryParse(array[0].Value<String>(),
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowLeadingSign |
                System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out value);
        }
        /// <summary>
        /// On failure, value stays at or returns to a value the callers skip, so the target keeps
        /// its sentinel.
        /// </summary>
        private static bool TryGetFloat(JArray array, out float value)
        {
            // As in TryGetLong, float.TryParse resets value to 0 when it fails. Either way the
            // false result makes the callers skip the assignment.
            value = float.MinValue;
            if (array == null || array.Count == 0)
            {
                return false;
            }
            // A JSON null element gives a null string, which has no value.
            string input = array[0].Value<String>();
            if (input == null)
            {
                return false;
            }
            // A single trailing non-digit, such as a suffix letter, is cut before parsing. Only
            // one character is removed.
            if (input.Length > 0 && !Char.IsDigit(input[input.Length - 1]))
            {
                // For example, "1.25x" becomes "1.25", and NumberStyles.Float then parses it as
                // 1.25. A lone "x" becomes "", and the parse fails. "1.5e3" ends in a digit, so
                // nothing is cut, and it parses as 1500.
                input = input.Substring(0, input.Length - 1);
            }
            // Invariant culture like TryGetLong, so the feed's dot decimal is read whatever the
            // machine locale is.
            return float.TryParse(input.Trim(),
                System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands,
                System.Globalization.NumberFormatInfo.InvariantInfo,
                out value);
        }
    }
}
