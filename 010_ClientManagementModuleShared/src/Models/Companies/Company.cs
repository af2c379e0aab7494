/*
 * Minimal company record holding an id and a name, with validation errors carried through
 * BaseDataError.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Companies
{
    public class Company : BaseDataError, IDataClass
    {
        public Company()
        {
            
        }

        public int Id
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

    }
}
