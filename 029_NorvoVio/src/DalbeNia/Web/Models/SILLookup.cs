/*
 * Pairs an optional SIL id with its number text; a plain holder.
 */
namespace DalbeNia.Web.Models
{
    public class SILLookup
    {
        public int? SILID { get; set; }
        public string SILNumber { get; set; }
    }
}
