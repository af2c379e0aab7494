/*
 * Plain data holder for a product's id, name, sort order and two boolean flags.
 */
namespace DalbeNia.Web.Models
{
    public class ProductLookup
    {
        public int ProductID { get; set; }
        public string ProductName { get; set; }
        public bool IsDrenchSmart { get; set; }
        public bool IsBSR { get; set; }
        public int SortOrder { get; set; }
    }
}
