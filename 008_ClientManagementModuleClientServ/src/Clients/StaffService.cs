/*
 * Serves only the client-manager staff lookup over HTTP. The other IStaffService members throw
 * NotSupportedException, so callers must not use this class for full staff lists or saves.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Staff;
using ClientManagementModule.Shared.Models.Staff;
using LorvaTec.Shared;

namespace ClientManagementModule.ClientService.Clients
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly.
    /// </summary>
    class StaffService : BaseClientService, IStaffService
    {
        public async Task<IEnumerable<StaffLookup>> ReturnClientManagerStaff()
        {
            return
                await
                    RunDownloadRequest<IEnumerable<StaffLookup>>(
                        MethodHelpers.GetCurrentMethod(nameof(ReturnClientManagerStaff)));
        }

        public Task<IEnumerable<Staff>> ReturnStaff()
        {
            throw new NotSupportedException();
        }

        public Task<Staff> SaveChanges(Staff data)
        {
            throw new NotSupportedException();
        }
    }
}
