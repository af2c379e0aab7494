/*
 * Holds two optional doubles, EPG and SPG; either may be null.
 */
namespace DalbeNia.Web.Models
{
    public class SampleEpgSpg
    {
        public double? EPG { get; set; }
        public double? SPG { get; set; }
    }
}
