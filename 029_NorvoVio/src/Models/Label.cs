using ValvaRex.Validation;

namespace NorvoVio.Models
{
    /// <summary>
    /// A result label renamed or hidden for one animal type (the lab side of the synced
    /// LabelLookup).
    /// </summary>
    public class Label : BaseValidate
    {
        public int LabelID { get; set; }
        public int AnimalTypeID { get; set; }
        public string OriginalLabelName { get; set; }
        public string AlternativeLabelName { get; set; }
        public bool Hide { get; set; }
    }
}
