/*
 * Links an audit ID to a sample ID as a plain record.
 */
namespace DalbeNia.Web.Models
{
    public class AuditDetail
    {
        public int AuditId { get; set; }
        public int SampleId { get; set; }
    }
}
