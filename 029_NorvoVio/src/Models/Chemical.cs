/*
 * Validatable chemical record holding only an id and a name.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Chemical : BaseValidate
    {
        public int ChemicalID { get; set; }
        public string ChemicalName { get; set; }
    }
}
