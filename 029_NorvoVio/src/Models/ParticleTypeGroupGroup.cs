/*
 * A validatable named group with an ID and a required integer sort order.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ParticleTypeGroupGroup : BaseValidate
    {
        public int Id { get; set; }

        public string GroupName { get; set; }

        public int SortOrder { get; set; }
    }
}
