using ValvaRex.Validation;

namespace NorvoVio.Models
{
    /// <summary>
    /// Links a company to a product for an agent, with an Active flag.
    /// </summary>
    public class CompanyProduct : BaseValidate
    {
        public int CompanyProductID { get; set; }
        public int CompanyID { get; set; }
        public int ProductID { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
    }
}
