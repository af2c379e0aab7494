using FecpakG2DataSync.Helpers;
using System.Linq.Expressions;
using System.Text;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    /// <summary>
    /// Item view model for client contact
    /// </summary>
    public class ClientContactItemViewModel : PropertyChangedBase
    {
        private IClientContact _ClientContact;
        private string _ContactGroup;
        private bool _IsClientPrimary;
        private bool _IsPropertyPrimary;

        /// <summary>
        /// Initializes an instance of the <see cref="ClientContactItemViewModel"/> class.
        /// <param name="data">Current <see cref="IClientContact"/>.</param>
        /// <param name="contactGroup">Current contact group.</param>
        /// </summary>
        public ClientContactItemViewModel(IClientContact data, string contactGroup)
        {
            ClientContact = data;
            ContactGroup = contactGroup;
        }
        /// <summary>
        /// Initializes an instance of the <see cref="ClientContactItemViewModel"/> class.
        /// <param name="data">Current <see cref="IClientContact"/>.</param>
        /// <param name="isClientPrimary">Indicates whether current representitive is a primary contact.</param>
        /// </summary>
        public ClientContactItemViewModel(IClientContact data, bool isClientPrimary)
            : this(data, null)
        {
            IsClientPrimary = isClientPrimary;
        }
        /// <summary>
        /// Gets or sets the <see cref="IClientContact"/> property.
        /// </summary>
        public IClientContact ClientContact
        {
            get { return _ClientContact; }
            set
            {
                _ClientContact = value;
                RaisePropertyChanged("ClientContact");
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="ContactGroup"/> property.
        /// </summary>
        public string ContactGroup
        {
            get { return _ContactGroup; }
            set
            {
                _ContactGroup = value;
                RaisePropertyChanged("ContactGroup");
                RaisePropertyChanged(() => ContactGroupComplete);
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="IsClientPrimary"/> property.
        /// </summary>
        public bool IsClientPrimary
        {
            get { return _IsClientPrimary; }
            set
            {
                _IsClientPrimary = value;
                RaisePropertyChanged("IsClientPrimary");
                RaisePropertyChanged(() => ContactGroupComplete);
            }
        }
        /// <summary>
        /// Gets or sets the <see cref="IsPropertyPrimary"/> property.
        /// </summary>
        public bool IsPropertyPrimary
        {
            get { return _IsPropertyPrimary; }
            set
            {
                _IsPropertyPrimary = value;
                RaisePropertyChanged("IsPropertyPrimary");
                RaisePropertyChanged(() => ContactGroupComplete);
            }
        }

        /// <summary>
        /// Gets the <see cref="ContactGroupComplete"/> field.
        /// </summary>
        public string ContactGroupComplete
        {
            get
            {
                // A client primary contact always shows "Primary Contact" and ignores the property
                // flag and group. Otherwise the text is a property prefix followed by the group,
                // e.g. "Primary Property: Sales". A blank group leaves just the prefix.
                if (!IsClientPrimary)
                {
                    var builder = new StringBuilder();
                    if (!IsPropertyPrimary)
                        builder.Append("Property: ");
                    else
                        builder.Append("Primary Property: ");
                    if (!string.IsNullOrWhiteSpace(ContactGroup))
                        builder.Append(ContactGroup);
                    return builder.ToString();
                }
                return "Primary Contact";
            }
        }

    }
}
