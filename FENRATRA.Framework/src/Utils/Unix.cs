using System;

namespace FENRATRA.Utils {
    public static class Unix {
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
            // Subtracts the zone's offset on that date to get UTC seconds; a time of Kind Utc has
            // none.
            return (long)Math.Round((time.Subtract(epoch)-TimeZone.CurrentTimeZone.GetUtcOffset(time)).TotalSeconds, 0);
        }

        public static DateTime GetDateTime(this long time_t) {
            // Returns local time, with the zone's offset on that date added back.
            return TimeZone.CurrentTimeZone.ToLocalTime(epoch.AddSeconds(time_t));
        }

        public static TimeSpan GetTimeSpan(this long time_t) {
            // A span has no zone: the result is time_t seconds.
            return TimeSpan.FromSeconds(time_t);
        }

        public static TimeSpan GetTimeSpan(this double time_t) {
            return ((long)Math.Round(time_t, 0)).GetTimeSpan();
        }

        public static DateTime GetDateTime(this double time_t) {
            return TimeZone.CurrentTimeZone.ToLocalTime(epoch.AddSeconds(time_t));
        }
    }
}
