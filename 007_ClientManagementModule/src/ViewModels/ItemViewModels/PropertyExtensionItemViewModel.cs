using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Linq.Expressions;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    /// <summary>
    /// Item view model for property extension.
    /// </summary>
    public class PropertyExtensionItemViewModel : ItemViewModelBase<Property>
    {
#pragma warning disable
        [Inject]
        IPropertyContactService propertyContactService;

        [Inject]
        IContactService contactService;
#pragma warning restore

        /// <summary>
        /// Initializes an instance of the <see cref="PropertyExtensionItemViewModel"/> class.
        /// <param name="data">Current <see cref="Property"/>.</param>
        /// </summary>
        public PropertyExtensionItemViewModel(Property data) : base(data)
        {
            // Started without being awaited; ContactName and ContactEmail fill in when it
            // completes.
            LoadContact();
        }
        /// <summary>
        /// Loads the primary contact for current property.
        /// </summary>
        private async void LoadContact()
        {
            // Nothing is loaded without an injected property contact service.
            if (propertyContactService != null)
            {
                var pclist = await propertyContactService.ReturnPropertyContacts(Data.Id);
                PropertyContact pc = null;
                // Stops at the first primary contact. If none is primary, the last one in the list
                // is used; an empty list leaves the contact fields unset.
                foreach (var p in pclist)
                {
                    pc = p;
                    if (pc.IsPrimary == true)
                        break;
                }
                if (pc != null)
                {
                    var contactId = pc.ContactId;
                    var contact = await contactService.ReturnContact(contactId);
                    ContactEmail = contact.Email;
                    ContactName = (contact.FirstName + " " + contact.LastName);
                }

            }
        }

        /// <summary>
        /// Event for selection change.
        /// </summary>
        public Action<PropertyExtensionItemViewModel> SelectionChange { get; set; }

        /// <summary>
        /// Gets/Sets the IsPrimary property which determines whether current property is primary.
        /// </summary>
        public bool IsPrimary
        {
            get { return Data.IsPrimary; }
            set
            {
                if (Data.IsPrimary != value)
                {
                    Data.IsPrimary = value;
                    // The callback runs before PropertyChanged is raised, and only when the value
                    // actually changes.
                    if (null != SelectionChange)
                        SelectionChange(this);
                    RaisePropertyChanged("IsPrimary");                    
                }
            }
        }
        /// <summary>
        /// Raises notifications for members this class adds before calling the base refresh.
        /// </summary>
        public void RefreshData()
        {
            RaisePropertyChanged(()=> IsPrimary);
            RaisePropertyChanged(() => ContactName);
            RaisePropertyChanged(() => ContactEmail);
            base.RefreshData();
        }

        /// <summary>
        /// After an undo, IsPrimary and the contact fields are re-announced so the view shows the
        /// restored values.
        /// </summary>
        public override void UndoChangesComplete()
        {
            RefreshData();
        }

        private string _ContactName;
        /// <summary>
        /// Gets or sets the contact name associated with the current property
        /// </summary>
        public string ContactName
        {
            get { return _ContactName; }
            set
            {
                if (value != _ContactName)
                {
                    _ContactName = value;
                    RaisePropertyChanged("ContactName");
                }
            }
        }
        private string _ContactEmail;
        /// <summary>
        /// Gets or sets the contact email associated with the current property
        /// </summary>
        public string ContactEmail
        {
            get { return _ContactEmail; }
            set
            {
                if (value != _ContactEmail)
                {
                    _ContactEmail = value;
                    RaisePropertyChanged("ContactEmail");
                }
            }
        }
    }
}
