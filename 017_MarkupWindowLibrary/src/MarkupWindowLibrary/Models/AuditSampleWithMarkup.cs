/*
 * Data holder pairing a SampleWithMarkup with an audit id and its AuditAction.
 */
using NorvoVio.Models;
using DalbeNia.Web.Models;

namespace MarkupWindowLibrary.Models
{
    public class AuditSampleWithMarkup
    {
        public SampleWithMarkup SampleWithMarkup { get; set; }
        public int AuditId { get; set; }
        public AuditAction AuditAction { get; set; }
    }
}
