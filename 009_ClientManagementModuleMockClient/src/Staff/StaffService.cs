/*
 * Holds four staff members in a per-instance list and derives the client-manager lookup from it.
 */
using ClientManagementModule.Interfaces.Staff;
using ClientManagementModule.Shared.Models.Staff;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientManagementModule.MockClientService.Staff
{
    public class StaffService : IStaffService
    {
        private List<Shared.Models.Staff.Staff> dataStore;

        public StaffService()
        {
            dataStore = new List<Shared.Models.Staff.Staff>(){
                new Shared.Models.Staff.Staff{ Id = 1, StaffName = "Steve Staff", IsClientManager = true },
                new Shared.Models.Staff.Staff { Id = 2, StaffName = "Harry Staff", IsClientManager = false },
                new Shared.Models.Staff.Staff { Id = 3, StaffName = "Graham Staff", IsClientManager = false },
                new Shared.Models.Staff.Staff { Id = 4, StaffName = "Joe Staff", IsClientManager = true }
            };
        }

        public async Task<IEnumerable<Shared.Models.Staff.Staff>> ReturnStaff()
        {
            // Returns the stored list itself rather than copies, completing synchronously since
            // nothing is awaited.
            return dataStore;

        }

        public async Task<IEnumerable<StaffLookup>> ReturnClientManagerStaff()
        {
            var staff = await ReturnStaff();

            // Keeps only staff flagged IsClientManager and reduces each to a StaffLookup of Id and
            // name; with the seed this yields the entries for Id 1 and 4, in list order. The query
            // is deferred, so it reads the list when enumerated.
            return from v in staff where v.IsClientManager select new StaffLookup(v.Id, v.StaffName);
        }


        public async Task<Shared.Models.Staff.Staff> SaveChanges(Shared.Models.Staff.Staff data)
        {
            throw new NotImplementedException();
        }
    }
}
