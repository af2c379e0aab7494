/*
 * Plain link record pairing a client id with a company id under its own Id.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class ClientCompany : IDataClass
    {
        public int Id { get; set; }

        public int ClientId { get; set; }

        public int CompanyId { get; set; }
    }
}
