/*
 * Link record pairing a client product id with a service type id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class ClientService : IDataClass
    {
        public int Id { get; set; }

        public int ClientProductId { get; set; }

        public int ServiceTypeId { get; set; }
    }
}
