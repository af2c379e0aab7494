using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using FecpakG2DataSync.Helpers.Attributes;
using System.Threading.Tasks;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    /// <summary>
    /// Item view model for <see cref="PropertyContact"/> data.
    /// </summary>
    public class PropertyContactItemViewModel : ItemViewModelBase<PropertyContact>, IClientContact
    {
        /// <summary>
        /// Filled by the Inject attribute; LoadClientDataAsync needs it set.
        /// </summary>
        [Inject]
        IContactService ContactService;
        /// <summary>
        /// Initializes an instance of the <see cref="PropertyContactItemViewModel"/> class.
        /// <param name="data">Current <see cref="PropertyContact"/>.</param>
        /// </summary>
        public PropertyContactItemViewModel(PropertyContact data) : base(data)
        {

        }

        /// <summary>
        /// Loads Client data for current property contact.
        /// </summary>
        /// <returns>An instance of <see cref="Task"/>.</returns>
        public async Task LoadClientDataAsync()
        {
            ContactData = await ContactService.ReturnContact(Data.ContactId);
        }
        private Contact _ContactData;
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
        /// Gets a value indicating whether this <see cref="PropertyContactItemViewModel"/> is primary.
        /// </summary>
        public bool IsPrimary
        {
            // IsPrimary, ReceivesResults and ContactRelationship write straight through to the
            // underlying PropertyContact.
            get { return Data.IsPrimary; }
            set
            {
                Data.IsPrimary = value;
                RaisePropertyChanged("IsPrimary");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="PropertyContactItemViewModel"/> receives results.
        /// </summary>
        public bool ReceivesResults
        {
            get { return Data.ReceivesResults; }
            set
            {
                Data.ReceivesResults = value;
                RaisePropertyChanged("ReceivesResults");
            }
        }
        /// <summary>
        /// Gets the <see cref="ContactRelationship"/> copy of <see cref="PropertyContact.ContactRelationship"/>.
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
    }
}
