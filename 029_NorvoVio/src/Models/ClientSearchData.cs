/*
 * Chart point holding a text X-axis label and a nullable sample count.
 */
namespace NorvoVio.Models
{
    public class ClientSearchData
    {
        public string XAxis { get; set; }
        public double? SampleCount { get; set; }
    }
}
