/*
 * Staff record holding a name and a client-manager flag.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Staff
{
    public class Staff : IDataClass
    {
        public int Id { get; set; }

        public string StaffName { get; set; }

        public bool IsClientManager { get; set; }
    }
}
