/*
 * Generic id, text and active-flag item, with validation errors carried through BaseDataError.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class ItemSelectionItem : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public string Text { get; set; }

        public bool Active { get; set; }
    }
}
