/*
 * Supplies contact data to the shared list-editing base: ReturnData reads all contacts from the
 * injected contact service, DoSaveItem hands an edited contact to its SaveChanges, and
 * ReturnNewData builds blank contacts for new rows.
 */
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.Shared.Validation.Contacts;
using ClientManagementModule.ViewModels.ItemViewModels;
using FecpakG2DataSync.Helpers.Attributes;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class ContactViewModel : ViewModelBaseExtended<Contact, ContactItemViewModel, ValidateContact>
    {
        [Inject]
        private IContactService ContactService;

        public ContactViewModel()
        {
            LoadDataAsync();
        }

        /// <summary>
        /// Adds no commands beyond those of the base class.
        /// </summary>
        protected override void SetupCommands()
        { }

        protected override async Task<Contact> DoSaveItem(Contact data)
        {
            return await ContactService.SaveChanges(data);
        }

        protected override async Task<IEnumerable<Contact>> ReturnData()
        {
            return await ContactService.ReturnContacts();
        }

        protected override Contact ReturnNewData()
        {
            Contact contact = new Contact();

            // A new contact gets an Id one below the lowest loaded Id, capped at -1: Ids 3 and 7
            // give min(2, -1) = -1, and Ids -3 and 5 give -4. With an empty list the Id is left
            // unset.
            if (DataList.Any())
            {
                int newNumber = DataList.Min(v => v.Data.Id) - 1;
                newNumber = System.Math.Min(newNumber, -1);
                contact.Id = newNumber;
            }

            return contact;
        }
    }
}
