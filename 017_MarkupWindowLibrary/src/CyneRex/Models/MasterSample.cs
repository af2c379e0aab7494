/*
 * Settable record for a master sample that links it to a batch and an original sample. Coccidia
 * and Tapeworm are nullable, so either one may be unset.
 */
namespace CyneRex.Models
{
    public class MasterSample
    {
        public int MasterID { get; set; }

        public bool ShouldBeRejected { get; set; }

        public int BatchID { get; set; }

        public int OriginalSampleID { get; set; }

        public bool Active { get; set; }

        public int SortOrder { get; set; }

        public int? Coccidia { get; set; }

        public int? Tapeworm { get; set; }
    }
}
