/*
 * Pairs a mob id and name; IndividualOnly is nullable, so it can be unset.
 */
namespace DalbeNia.Web.Models
{
    public class MobLookup
    {
        public int MobID { get; set; }
        public string MobName { get; set; }
        public bool? IndividualOnly { get; set; }
    }
}
