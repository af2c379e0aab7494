/*
 * Settable record of a client type's name and its subscription and portal-access flags. It carries
 * validation errors through BaseDataError.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class ClientType : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public bool HasSubscription { get; set; }

        public bool CanAccessPortal { get; set; }
    }
}
