namespace DalbeNia.Web.Models
{
    /// <summary>
    /// Who and what a sample's recommendations belong to (api/Recommendation/RecommendationInformation).
    /// </summary>
    public class RecommendationInformation
    {
        public int ClientId { get; set; }
        public string ClientName { get; set; }
        public int LabId { get; set; }
        public int SampleId { get; set; }
    }
}
