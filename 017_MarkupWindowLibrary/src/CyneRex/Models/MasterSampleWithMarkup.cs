/*
 * Pairs a master sample with a sequence of NorvoVio SampleMarkup points rather than
 * MasterSampleMarkup points.
 */
using System.Collections.Generic;

namespace CyneRex.Models
{
    public class MasterSampleWithMarkup
    {
        public IEnumerable<NorvoVio.Models.SampleMarkup> Markup { get; set; }
        public MasterSample Sample { get; set; }
    }
}
