/*
 * Breed for an animal type, owned by an agent. ClientID is nullable while AgentID is not. IsCommon
 * and SortOrder are plain settable values.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Breed : BaseValidate
    {
        public int BreedID { get; set; }
        public string BreedName { get; set; }
        public string BreedDescription { get; set; }
        public int AnimalTypeID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
        public int? ClientID { get; set; }
        public bool IsCommon { get; set; }
        public int SortOrder { get; set; }
    }
}
