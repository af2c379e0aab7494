/*
 * Holds one page of results, the overall result count and a flag saying whether more pages exist.
 */
using System.Collections.Generic;

namespace LorvaTec.Shared.Data
{
    public class PagedData<T>
    {
        public PagedData()
        {
        }

        public PagedData(IEnumerable<T> results, int totalResults, bool moreResults)
            : this()
        {
            Results = results;
            TotalResults = totalResults;
            MoreResults = moreResults;
        }

        public int TotalResults { get; set; }

        public bool MoreResults { get; set; }

        /// <summary>
        /// Stays null when the parameterless constructor is used.
        /// </summary>
        public IEnumerable<T> Results { get; set; }
    }
}
