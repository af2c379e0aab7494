/*
 * Bundles one sample with its markup collection, an optional audit flag and an optional final
 * markup ID.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class SampleWithMarkup
    {
        public IEnumerable<SampleMarkup> Markup { get; set; }
        public Sample Sample { get; set; }
        public bool? IsAudit { get; set; }
        public int? FinalMarkupId { get; set; }
    }
}
