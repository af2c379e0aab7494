/*
 * Country record with an English short name, the ISO31661Alpha2Code value, a nullable SortOrder
 * and an Active flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Country : BaseValidate
    {
        public int CountryID { get; set; }
        public string EnglishShortName { get; set; }
        public string ISO31661Alpha2Code { get; set; }
        public int? SortOrder { get; set; }
        public bool Active { get; set; }
    }
}
