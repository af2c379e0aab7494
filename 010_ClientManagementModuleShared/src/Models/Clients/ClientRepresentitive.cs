/*
 * Link record tying a client-company id to a representative id, with a received-results flag.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class ClientRepresentitive : IDataClass
    {
        public int Id { get; set; }

        public int ClientCompanyId { get; set; }

        public int RepresentitveId { get; set; }

        public bool ReceivedResults { get; set; }
    }
}
