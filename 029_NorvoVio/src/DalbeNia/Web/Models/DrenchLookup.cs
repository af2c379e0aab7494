/*
 * Plain data holder with no logic that links a drench name to several optional ids, an active flag
 * and an agent.
 */
namespace DalbeNia.Web.Models
{
    public class DrenchLookup
    {
        /// <summary>
        /// Every id except AgentID is nullable, so any of them may be absent.
        /// </summary>
        public int? DrenchID { get; set; }
        public int? DrenchSmartDrenchID { get; set; }
        public int? DrenchSmartSampleID { get; set; }
        public string DrenchName { get; set; }
        public int? ClientID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
