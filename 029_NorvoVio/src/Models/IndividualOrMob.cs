/*
 * A validatable pair of an ID and a name for one individual or mob entry.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class IndividualOrMob : BaseValidate
    {
        public int IndividualOrMobId { get; set; }

        public string IndividualOrMobName { get; set; }
    }
}
