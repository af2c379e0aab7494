namespace DalbeNia.Web.Models
{
    /// <summary>
    /// What a client search asks api/Client/returnSearchClients for: the same values the client
    /// search screen sends as query parameters.
    /// </summary>
    public class ClientSearchCriteria
    {
        public string SearchString { get; set; }
        public int Skip { get; set; }
        public int Count { get; set; }
        public bool ShowSubAgents { get; set; }
        public bool ShowActiveOnly { get; set; }
        public int StaffId { get; set; }
        public int AgentId { get; set; }
    }
}
