/*
 * Describes a client's contact: the contact record, primary and results flags, and the
 * relationship text.
 */
using ClientManagementModule.Shared.Models.Contacts;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public interface IClientContact
    {
        Contact ContactData { get; set; }
        bool IsPrimary { get; set; }
        bool ReceivesResults { get; set; }
        string ContactRelationship { get; set; }
    }
}
