/*
 * A validatable sample type record with a name, agent, active flag, and flags for FEC or FSC use,
 * splitting, EPG or SPG use and larval culture.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class SampleType : BaseValidate
    {
        public int SampleTypeID { get; set; }

        public string SampleTypeName { get; set; }

        public bool Active { get; set; }

        public int AgentID { get; set; }

        public bool SplitToFECFSC { get; set; }

        public bool IsFEC { get; set; }

        public bool IsFSC { get; set; }

        public bool UsesEPG { get; set; }

        public bool UsesSPG { get; set; }

        public bool IsLarvalCulture { get; set; }
    }
}
