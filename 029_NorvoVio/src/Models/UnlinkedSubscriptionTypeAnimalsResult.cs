/*
 * Pairs an animal name with an optional animal type id as one result row.
 */
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class UnlinkedSubscriptionTypeAnimalsResult
    {
        public string AnimalName { get; set; }
        public int? AnimalTypeID { get; set; }
    }
}
