namespace DalbeNia.Web.Models
{
    /// <summary>
    /// How many samples of one product wait for markup, per agent and by who created them.
    /// </summary>
    public class ProductSampleReadyForMarkupCount
    {
        public int ProductId { get; set; }
        public string ProductName { get; set; }
        public bool CreatedByClient { get; set; }
        public string AgentName { get; set; }
        public int SamplesCount { get; set; }
    }
}
