/*
 * Settable record of a stock condition id, a numeric code and a name, built on BaseValidate.
 */
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class StockCondition : BaseValidate
    {
        public int StockConditionId { get; set; }
        public int ConditionCode { get; set; }
        public string ConditionName { get; set; }
    }
}
