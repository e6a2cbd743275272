using System;

namespace FENRATRA.Utils {
    public static class Unix {
        /// <summary>
        /// The offset is read once at load time, so a later daylight-saving change is not picked
        /// up.
        /// </summary>
        static TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);

        static DateTime epoch = new DateTime(1970, 1, 1);
        public static DateTime Epoch { get { return epoch; } }

        public static long Now {
            get {
                return DateTime.Now.GetTimeT();
            }
        }

        public static long Today {
            get {
                return DateTime.Today.GetTimeT();
            }
        }

        public static long Tommorow {
            get {
                return DateTime.Today.AddDays(1).GetTimeT();
            }
        }

        public static long GetTimeT(this DateTime time) {
            // Treats the time as local and subtracts the offset to get UTC seconds; the Kind of
            // the DateTime is ignored.
            return (long)Math.Round((time.Subtract(epoch)-offset).TotalSeconds, 0);
        }

        public static DateTime GetDateTime(this long time_t) {
            // Returns local time by adding the same fixed offset back.
            return epoch.AddSeconds(time_t + offset.TotalSeconds);
        }

        public static TimeSpan GetTimeSpan(this long time_t) {
            // The offset cancels out, so the result is time_t seconds.
            return time_t.GetDateTime().Subtract(((long)0).GetDateTime());
        }

        public static TimeSpan GetTimeSpan(this double time_t) {
            return ((long)Math.Round(time_t, 0)).GetTimeSpan();
        }

        public static DateTime GetDateTime(this double time_t) {
            return epoch.AddSeconds(time_t + offset.TotalSeconds);
        }
    }
}
