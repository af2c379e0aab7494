/*
 * Produces the current time, or the time a day, a week or a month ago, as wall-clock time in the
 * system's "New Zealand Standard Time" zone.
 */
using System;

namespace NorvoVio.Helpers
{
    public class DateTimeHelper
    {
        public static DateTime ReturnDateTimeNowNZST()
        {
            return ReturnDateTimeNZST(DateTime.Now);
        }

        public static DateTime ReturnDateTimeYesterdayNZST()
        {
            return ReturnDateTimeNZST(DateTime.Now.AddDays(-1));
        }

        public static DateTime ReturnDateTimeLastWeekNZST()
        {
            return ReturnDateTimeNZST(DateTime.Now.AddDays(-7));
        }

        public static DateTime ReturnDateTimeLastMonthNZST()
        {
            return ReturnDateTimeNZST(DateTime.Now.AddMonths(-1));
        }

        /// <summary>
        /// Unspecified-kind input is treated as local time by ToUniversalTime. The zone lookup
        /// throws if the system lacks that zone ID. AddMonths in the callers clamps the day, so 31
        /// March gives the end of February.
        /// </summary>
        public static DateTime ReturnDateTimeNZST(DateTime date)
        {
            TimeZoneInfo nzstTimeZone = TimeZoneInfo.FindSystemTimeZoneById("New Zealand Standard Time");
            return TimeZoneInfo.ConvertTimeFromUtc(date.ToUniversalTime(), nzstTimeZone);

        }
    }
}
