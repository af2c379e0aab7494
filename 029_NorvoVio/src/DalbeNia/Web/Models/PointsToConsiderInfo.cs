/*
 * Groups a lab id, client id and agent id into one plain object.
 */
namespace DalbeNia.Web.Models
{
    public class PointsToConsiderInfo
    {
        public int LabId { get; set; }
        public int ClientId { get; set; }
        public int AgentId { get; set; }
    }
}
