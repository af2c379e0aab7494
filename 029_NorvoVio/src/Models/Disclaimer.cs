/*
 * Validatable disclaimer text, stored in Disclaimer1, with an id and an Active flag.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Disclaimer : BaseValidate
    {
        public int DisclaimerID { get; set; }
        public string Disclaimer1 { get; set; }
        public bool Active { get; set; }
    }
}
