/*
 * Generic wrapper for one page of results, with the overall match count and a flag for further
 * pages.
 */
using System.Collections.Generic;

namespace DalbeNia.Web.Models
{
    public class PagedData<T>
    {
        public PagedData()
        {
        }

        /// <summary>
        /// Stores the arguments as given, without checking the count against the results.
        /// </summary>
        public PagedData(IEnumerable<T> results, int totalResults, bool moreResults)
            : this()
        {
            Results = results;
            TotalResults = totalResults;
            MoreResults = moreResults;
        }

        public int TotalResults { get; set; }
        public bool MoreResults { get; set; }
        public IEnumerable<T> Results { get; set; }
    }


    }
