using ValvaRex.Validation;

namespace NorvoVio.Models
{
    /// <summary>
    /// A kind of event recorded against a mob, kept in the lab's lookup tables.
    /// </summary>
    public class MobEventType : BaseValidate
    {
        public int MobEventTypeId { get; set; }
        public string EventTypeName { get; set; }
    }
}
