/*
 * A named date range with fixed from and to dates, plus a FromDateFunction delegate that nothing
 * in this class invokes.
 */
using System;

namespace NorvoVio.Models
{
    public class SearchDateRange
    {
        public int SearchDateRangeID { get; set; }
        public string SearchDateRangeName { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public Func<DateTime, DateTime> FromDateFunction { get; set; }
    }
}
