/*
 * Plain data holder pairing an individual's id and name with an optional gender id and a shared
 * flag.
 */
namespace DalbeNia.Web.Models
{
    public class IndividualLookup
    {
        public int IndividualID { get; set; }
        public string IndividualName { get; set; }
        public int? GenderId { get; set; }
        public bool IsShared { get; set; }
    }
}
