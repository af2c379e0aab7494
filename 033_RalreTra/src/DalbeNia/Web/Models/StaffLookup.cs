/*
 * Staff lookup rows carrying agent and login details, plus a search result wrapping a page of
 * them.
 */
namespace DalbeNia.Web.Models
{
    public class StaffLookup
    {
        public int? StaffID { get; set; }
        public string StaffName { get; set; }
        public string AgentName { get; set; }
        public int AgentId { get; set; }
        public string StaffUsername { get; set; }
        public bool IsActive { get; set; }
        public string StaffEmail { get; set; }
    }

    /// <summary>
    /// Same shape as PagedData of StaffLookup, but holding its results as an IList.
    /// </summary>
    public class StaffSearch
    {
        public int TotalResults { get; set; }
        public bool MoreResults { get; set; }
        public System.Collections.Generic.IList<StaffLookup> Results { get; set; }
    }
}
