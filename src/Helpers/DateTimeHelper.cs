/*
 * Converts a nullable DateTime to Unix epoch seconds, or milliseconds, by relabeling its kind
 * (Local by default), shifting it to UTC and measuring from 1970.
 */
using System;

namespace obroza.Helpers
{
    public static class DateTimeHelper
    {
        private static readonly DateTime EpochDateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long? ConvertDateTimeToUnixTime(DateTime? date, bool isDatarequiredInMilliSeconds = false, DateTimeKind dateTimeKind = DateTimeKind.Local)
        {
            if (!date.HasValue)
                return null;

            var actualDate = DateTime.SpecifyKind(date.Value, dateTimeKind);
            long result = Convert.ToInt64((actualDate.ToUniversalTime() - EpochDateTime).TotalSeconds);

            // Seconds are rounded before scaling, so millisecond results are always multiples of
            // 1000; for example, 1.6 seconds gives 2000.
            return result * (isDatarequiredInMilliSeconds ? 1000 : 1);
        }
    }
}
