/*
 * Plain settings record for an agent, product and animal type, holding decision text and flags. It
 * does not derive from the validation base.
 */
namespace NorvoVio.Models
{
    public class DefaultDecisionSupport
    {
        public int Id { get; set; }
        public int AgentId { get; set; }
        public int ProductId { get; set; }
        public int AnimalTypeId { get; set; }
        public bool Active { get; set; }
        public bool Use1000Minds { get; set; }
        public string DecisionText { get; set; }
        public bool AutoSend { get; set; }
    }
}
