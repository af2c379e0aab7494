/*
 * Pairs an x-axis label with a sample count, as one point of a staff graph.
 */
using Newtonsoft.Json;

namespace NorvoVio.Models
{
    public class StaffGraphData
    {
        public string XAxis { get; set; }
        public int SampleCount { get; set; }
    }
}
