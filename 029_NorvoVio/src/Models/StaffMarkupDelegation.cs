/*
 * Links a staff member, agent and product with a sort order; unlike the other models here, it does
 * not derive from BaseValidate.
 */
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class StaffMarkupDelegation
    {
        public int Id { get; set; }
        public int StaffId { get; set; }
        public int AgentId { get; set; }
        public int ProductId { get; set; }
        public int SortOrder { get; set; }
    }
}
