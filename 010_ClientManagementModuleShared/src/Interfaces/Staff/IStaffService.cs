using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Staff;

namespace ClientManagementModule.Interfaces.Staff
{
    /// <summary>
    /// Staff, and the staff who can manage clients.
    /// </summary>
    public interface IStaffService
    {
        Task<IEnumerable<Shared.Models.Staff.Staff>> ReturnStaff();

        Task<IEnumerable<StaffLookup>> ReturnClientManagerStaff();

        Task<Shared.Models.Staff.Staff> SaveChanges(Shared.Models.Staff.Staff data);
    }
}
