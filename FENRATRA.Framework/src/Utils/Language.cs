/*
 * Formats text for display. It covers simple English plural and singular forms, title casing, word
 * wrapping, and identifier-to-label conversion. It also formats byte sizes with unit suffixes, and
 * durations as clock strings or spelled-out phrases. All methods are static and share no state
 * except the unit table. GetTime picks between the two duration formats, GetShortTime with a colon
 * separator and GetLongTime.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace FENRATRA.Utils
{
    public class Language
    {
        /// <summary>
        /// Suffixes indexed by the number of divisions by 1024. Values above 1024^5 bytes need a
        /// fifth division, which runs past the table and raises IndexOutOfRangeException.
        /// </summary>
        private static string[] sizes = { "B", "KB", "MB", "GB", "TB" };

        public enum TimeFormat
        {
            ShortTime,
            LongTime
        }

        #region Text Functions
        /// <summary>
        /// Attempts to return the plural version of a word in English.
        /// </summary>
        /// <param name="word">The word to be pluralized.</param>
        public static string Plural(string word)
        {
            string rValue = string.Empty;
            // A word ending in y without a preceding e gets "ies", so "city" becomes "cities" and
            // "key" becomes "keys". Empty strings and the one-letter word "y" raise
            // IndexOutOfRangeException.
            if(word[word.Length - 1] == 'y' && word[word.Length - 2] != 'e')
            {
                rValue = word.Substring(0, word.Length - 1) + "ies";
            }
            else
            {
                rValue = word + "s";
            }
            return rValue;
        }

        /// <summary>
        /// Returns the singular of a word
        /// </summary>
        /// <param name="word">a word in its plural form</param>
        public static string Singular(string word)
        {
            string rValue = string.Empty;
            // Needs at least three characters, or Substring throws. "cities" gives "city"; any
            // other word loses its last character, so "keys" gives "key".
            if (word.Substring(word.Length - 3) == "ies")
            {
                rValue = word.Substring(0, word.Length - 3) + "y";
            }
            else
            {
                rValue = word.Substring(0, word.Length - 1);
            }
            return rValue;
        }

        public static string ProperCasing(string words)
        {
            // Capitalises the first character, so empty input throws. Then every whitespace
            // followed by a lowercase letter is replaced throughout, turning "the big dog" into
            // "The Big Dog".
            words = char.ToUpper(words[0]) + words.Substring(1);

            MatchCollection mc = Regex.Matches(words, @"\s([a-z])", RegexOptions.Compiled);

            foreach (Match m in mc)
            {
                words = words.Replace(m.Groups[0].Value, m.Groups[0].Value[0] + char.ToUpper(m.Groups[1].Value[0]).ToString());
            }
            return words;
        }

        /// <summary>
        /// Returns a string formatted to number of bytes
        /// </summary>
        /// <param name="bytes">Size in bytes of a file</param>
        /// <returns>String in bytes with the appropriate naming convention or filesize</returns>
        public static string GetFilesize(double bytes)
        {
            string rValue = string.Empty;
            int currentSize = 0;

            // Divides while the value is above 1024, so exactly 1024 stays "1024.00B". For 1536
            // the loop runs once, giving 1.5 and index 1, and the padding below makes "1.50KB".
            while (bytes > 1024)
            {
                bytes = bytes / 1024;
                currentSize++;
            }

            rValue = Math.Round(bytes, 2).ToString();

            // Whole numbers get a "." so the padding loop can add two zeros, e.g. "2" becomes
            // "2.00".
            if (!rValue.Contains("."))
                rValue += ".";

            while (rValue.Length - rValue.LastIndexOf(".") < 3)
            {
                rValue += "0";
            }
            return rValue += sizes[currentSize];
        }

        public static string GetTime(int seconds, TimeFormat format)
        {
            return GetTime(Math.Round((double)seconds, 0), format);
        }

        public static string GetTime(double seconds, TimeFormat format)
        {
            switch (format)
            {
                case TimeFormat.LongTime:
                    return GetLongTime(seconds);
                // Any format value other than LongTime, including undefined ones, falls through to
                // the short form.
                default:
                case TimeFormat.ShortTime:
                    return GetShortTime(seconds);
            }
        }

        /// <summary>
        /// store counts the letters on the current line without spaces. A break is added only
        /// before a word once that count exceeds chars, so lines can run past the limit. With chars
        /// 5, "aa bb cc dd" gives "aa bb cc", a newline, then "dd".
        /// </summary>
        public static string WordWrap(string str, int chars)
        {
            StringBuilder sb = new StringBuilder();
            string[] words = str.Split(" ".ToCharArray()); int store = 0;
            for (int i = -1; ++i < words.Length;)
            {
                if (store > chars) { sb.Append(Environment.NewLine); store = 0; }
                if (store > 0) sb.Append(" ");
                store += words[i].Length;
                sb.Append(words[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Turns underscores into hyphens, drops a leading "n" and puts a space before each later
        /// uppercase letter, so "nMaxValue" becomes "Max Value". Empty input throws.
        /// </summary>
        public static string FormatVariable(string display)
        {
            display = display.Replace("_", "-");
            if (display[0] == 'n') display = display.Substring(1);
            StringBuilder sb = new StringBuilder();
            for (int i = -1; ++i < display.Length;)
            {
                if (i != 0 && char.IsUpper(display[i])) { sb.Append(" "); }
                sb.Append(display[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Removes spaces and turns hyphens back into underscores; a dropped leading "n" is not
        /// restored.
        /// </summary>
        public static string UnformatVariable(string @var)
        {
            return @var.Replace("-", "_").Replace(" ", "");
        }

        #endregion

        #region Time
        public static string GetShortTime(double seconds)
        {
            return GetShortTime(seconds, ":");
        }

        /// <summary>
        /// Returns a string formated to seconds
        /// </summary>
        /// <param name="seconds">size of seconds</param>
        /// <param name="seperator">what to denote the divider is</param>
        /// <returns>HH:mm:ss</returns>
        public static string GetShortTime(double seconds, string seperator)
        {
            string rValue = string.Empty;

            // Fractional seconds are rounded before the days, hours and minutes are taken out, so
            // 119.5 gives "00:02:00".
            seconds = Math.Round(seconds, 0);

            // A day field appears only for one day or more, while hours, minutes and seconds
            // always appear with two digits. 90061 gives "01:01:01:01" and 3725 gives "01:02:05".
            // Negative input skips every branch and gives "00:00:00".
            if (seconds >= 86400)
            {
                int days = (int)Math.Floor(seconds / 86400);
                seconds -= days * 86400;
                String store = days.ToString();
                if (store.Length == 1)
                    rValue += "0" + days + seperator;
                else
                    rValue += days + seperator;
            }

            if (seconds >= 3600)
            {
                int hours = (int)Math.Floor(seconds / 3600);
                seconds -= hours * 3600;
                String store = hours.ToString();
                if (store.Length == 1)
                    rValue += "0" + hours + seperator;
                else
                    rValue += hours + seperator;
            }
            else
            {
                rValue += "00" + seperator;
            }

            if (seconds >= 60)
            {
                int minutes = (int)Math.Floor(seconds / 60);
                seconds -= minutes * 60;
                String store = minutes.ToString();
                if (store.Length == 1)
                    rValue += "0" + minutes + seperator;
                else
                    rValue += minutes + seperator;
            }
            else
            {
                rValue += "00" + seperator;
            }

            if (seconds > 0)
            {
                // seconds is a whole number below 60 after the rounding above, so ToString gives
                // at most two digits here.
                String store = seconds.ToString();
                if (store.Length == 1)
                    rValue += "0" + store;
                else
                    rValue += store;
            }
            else
            {
                rValue += "00";
            }

            return rValue;
        }

        /// <summary>
        /// Returns a string denoting delta (change) in seconds.
        /// </summary>
        /// <param name="seconds">seconds of change in time</param>
        /// <returns>string denoting delta in seconds</returns>
        public static string GetLongTime(double seconds)
        {
            // Builds the phrase from the TimeSpan that Unix.GetTimeSpan returns for seconds.
            StringBuilder rValue = new StringBuilder();
            TimeSpan ts = Unix.GetTimeSpan(seconds);
            bool empty = true;

            // A unit is shown when it or any larger unit is non-zero, and seconds only when there
            // are no days. 1 day 2 h 3 min 4 s gives "1 days, 2 hours, and 3 minutes". 2 h 0 min 5
            // s gives "2 hours, 0 minutes, and 5 seconds". Zero gives "0 seconds".
            if (ts.Days > 0)
            {
                rValue.Append(ts.Days + " days");
                empty = false;
            }
            if (ts.Hours > 0 || ts.Days > 0)
            {
                if (!empty) { rValue.Append(", "); }
                else { empty = false; }
                rValue.Append(ts.Hours + " hours");
            }
            if (ts.Minutes > 0 || ts.Hours > 0 || ts.Days > 0)
            {
                if (!empty)
                {
                    rValue.Append(", ");
                    if (ts.Days > 0)
                    {
                        rValue.Append("and ");
                    }
                }
                else { empty = false; }
                rValue.Append(ts.Minutes + " minutes");
            }
            if (ts.Days == 0)
            {
                if (!empty) { rValue.Append(", and "); }
                else { empty = false; }
                rValue.Append(ts.Seconds + " seconds");
            }
            return rValue.ToString();
        }
        #endregion
    }
}
