/*
 * Join record pairing a drench id with a chemical id under its own ChemicalLinkID.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class DrenchChemicalLinking : BaseValidate
    {
        public int DrenchId { get; set; }
        public int ChemicalID { get; set; }
        public int ChemicalLinkID { get; set; }
    }
}
