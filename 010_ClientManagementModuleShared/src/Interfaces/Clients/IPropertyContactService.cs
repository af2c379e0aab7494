using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Clients;

namespace ClientManagementModule.Interfaces.Clients
{
    /// <summary>
    /// The contacts of a property, listed and saved.
    /// </summary>
    public interface IPropertyContactService
    {
        Task<IEnumerable<PropertyContact>> ReturnPropertyContacts(int propertyId);

        Task<PropertyContact> SaveChanges(PropertyContact data);
    }
}
