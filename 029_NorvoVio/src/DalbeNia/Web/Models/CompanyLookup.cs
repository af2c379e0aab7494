/*
 * Pairs a company id with its name; a plain data holder with no logic.
 */
namespace DalbeNia.Web.Models
{
    public class CompanyLookup
    {
        public int CompanyID { get; set; }
        public string CompanyName { get; set; }
    }
}
