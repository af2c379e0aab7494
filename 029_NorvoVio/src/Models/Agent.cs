/*
 * Agent record on the validation base with an empty constructor. Each property starts at its type
 * default, such as null strings, 0 ints and false flags.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Agent : BaseValidate
    {
        public int AgentID { get; set; }
        public string Name { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string TreeKey { get; set; }
        public string ParentKey { get; set; }
        public bool SampleMarkupAllowed { get; set; }
        public int CountryID { get; set; }
        public bool UsingParentLookups { get; set; }

        public Agent()
        {
        }
    }
}
