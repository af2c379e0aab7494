/*
 * Data holder naming a property, its optional identifier and its owning client.
 */
namespace DalbeNia.Web.Models
{
    public class PropertyInformation
    {
        public int? PropertyID { get; set; }
        public int ClientID { get; set; }
        public string PropertyName { get; set; }
    }
}
