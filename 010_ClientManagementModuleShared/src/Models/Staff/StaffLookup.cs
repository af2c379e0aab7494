/*
 * Id-and-name pair for staff lists. The parameterless constructor leaves the nullable Id null.
 */
namespace ClientManagementModule.Shared.Models.Staff
{
    public class StaffLookup
    {
        public StaffLookup()
        {

        }

        public StaffLookup(int id, string staffName)
        {
            Id = id;
            StaffName = staffName;
        } 

        public int? Id { get; set; }

        public string StaffName { get; set; }
    }
}
