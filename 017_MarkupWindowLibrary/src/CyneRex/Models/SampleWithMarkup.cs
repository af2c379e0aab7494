/*
 * Pairs a training sample with a sequence of trainee markup points.
 */
using System.Collections.Generic;

namespace CyneRex.Models
{
    public class SampleWithMarkup
    {
        public IEnumerable<TraineeSampleMarkup> Markup { get; set; }

        public TrainingSample Sample { get; set; }
    }
}
