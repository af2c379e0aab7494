/*
 * Carries one page of records and the total record count.
 */
using System.Collections.Generic;

namespace FecpakG2DataSync.Sync
{
    public class PagedData<T> where T : class
    {
        public int TotalRecords { get; set; }

        public IEnumerable<T> Records { get; set; }
    }
}
