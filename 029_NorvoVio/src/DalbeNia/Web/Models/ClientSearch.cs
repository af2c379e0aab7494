using System.Collections.Generic;

namespace DalbeNia.Web.Models
{
    /// <summary>
    /// One page of a client search: the clients found, how many match in all, and whether more
    /// pages follow. Same shape as StaffSearch.
    /// </summary>
    public class ClientSearch
    {
        public int TotalResults { get; set; }
        public bool MoreResults { get; set; }
        public IList<ClientInformation> Results { get; set; }
    }
}
