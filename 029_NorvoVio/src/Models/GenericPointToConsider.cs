/*
 * Agent-owned point text with a Title and an Active flag, on the validation base.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class GenericPointToConsider : BaseValidate
    {
        public int GenericPointToConsiderID { get; set; }
        public int AgentID { get; set; }
        public string GenericPoint { get; set; }
        public bool Active { get; set; }
        public string Title { get; set; }

    }
}
