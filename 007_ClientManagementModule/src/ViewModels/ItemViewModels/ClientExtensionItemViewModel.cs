using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using System.Threading.Tasks;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    /// <summary>
    /// Item view model for client extension.
    /// </summary>
    public class ClientExtensionItemViewModel : ItemViewModelBase<Account>, IClientContact
    {
        IContactService ContactService;

        /// <summary>
        /// Initializes an instance of the <see cref="ClientExtensionItemViewModel"/> class.
        /// <param name="data">Current <see cref="Account"/>.</param>
        /// <param name="contactService">Instance of <see cref="IContactService"/>.</param>
        /// </summary>
        public ClientExtensionItemViewModel(Account data, IContactService contactService)
            : base(data)
        {
            ContactService = contactService;
            // The load is started without being awaited, so ContactData stays null until the
            // service answers.
            LoadPrimaryContactAsync();
        }

        /// <summary>
        /// Event fires when data is refreshed and re-updated.
        /// </summary>
        public override void DataUpdateComplete()
        {
            // Reloads the contact after a data refresh, since ContactId may have changed.
            LoadPrimaryContactAsync();
        }
        /// <summary>
        /// Gets the <see cref="Username"/> copy of <seealso cref="Account.Username"/>.
        /// </summary>
        public string Username
        {
            get { return Data.Username; }
        }
        public Contact _ContactData;
        /// <summary>
        /// Gets or sets the <see cref="ContactData"/> property.
        /// </summary>
        public Contact ContactData
        {
            get { return _ContactData; }
            set
            {
                _ContactData = value;
                RaisePropertyChanged("ContactData");
            }
        }
        /// <summary>
        /// Gets the <see cref="PrimaryContactId"/> property.
        /// </summary>
        public int PrimaryContactId
        {
            get { return Data.ContactId; }
            // Changing the id starts a new contact load instead of raising PropertyChanged here;
            // the ContactData setter then notifies the view.
            set
            {
                Data.ContactId = value;
                LoadPrimaryContactAsync();
            }
        }
        /// <summary>
        /// Gets the <see cref="ContactRelationship"/> copy of <seealso cref="Account.ContactRelationship"/>.
        /// </summary>
        public string ContactRelationship
        {
            get { return Data.ContactRelationship; }
            set
            {
                Data.ContactRelationship = value;
                RaisePropertyChanged("ContactRelationship");
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="ClientExtensionItemViewModel"/> is primary.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                // An account always reports itself primary and receiving results; assignments to
                // either property are ignored.
                return true;
            }
            set
            {
            }
        }
        /// <summary>
        /// Gets a value indicating whether this <see cref="ClientExtensionItemViewModel"/> can receive results.
        /// </summary>
        public bool ReceivesResults
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        /// <summary>
        /// Loads primary contact for property.
        /// </summary>
        private async Task LoadPrimaryContactAsync()
        {
            // With no contact service, nothing is loaded and ContactData keeps its value.
            if (ContactService == null)
                return;
            ContactData = await ContactService.ReturnContact(PrimaryContactId);
        }
    }
}
