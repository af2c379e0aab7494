/*
 * Pairs a service type id with its name; a plain holder.
 */
namespace DalbeNia.Web.Models
{
    public class ServiceTypeLookup
    {
        public int ServiceTypeID { get; set; }
        public string ServiceName { get; set; }
    }
}
