using System;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extensions for the DateTime object
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Converts a C# Datetime to Unix Timestamp format
        /// </summary>
        /// <param name="dt">c# datetime</param>
        /// <returns>Unix format timestamp in milliseconds as long </returns>
        public static long ToUnixTimestamp(this DateTime dt)
        {
            // Local times are shifted to UTC first; the fraction below a millisecond is truncated.
            return (long)dt.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        /// <summary>
        /// Convert Mascot timestamp (seconds since 1970) to C# date time.
        /// </summary>
        public static DateTime FromMascotTimestamp(this long timestamp)
        {
            // One second is 10,000,000 ticks, so 86400 gives 1970-01-02 UTC; the product overflows
            // silently for very large inputs.
            var ticks = timestamp * 10000000;
            return new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc).AddTicks(ticks);
        }
    }
}
