/*
 * Wraps a contact record in the base item view model without adding any members.
 */
using ClientManagementModule.Shared.Models.Contacts;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class ContactItemViewModel : ItemViewModelBase<Contact>
    {
        public ContactItemViewModel(Contact data)
            : base(data)
        {
        }
    }
}
