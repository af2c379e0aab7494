using ClientManagementModule.Interfaces.Companies;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Shared.Models.Companies;
using ClientManagementModule.Shared.Models.Contacts;
using System.Linq.Expressions;
using System.Windows;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    /// <summary>
    /// Item view model for <see cref="Representitive"/> data.
    /// </summary>
    public class RepresentitiveItemViewModel : ItemViewModelBase<Representitive>
    {
#pragma warning disable
        /// <summary>
        /// These services are filled by the Inject attribute, not by the constructors shown, so
        /// they must be set before the background load uses them.
        /// </summary>
        [FecpakG2DataSync.Helpers.Attributes.Inject]
        private IContactService contactService;

        [FecpakG2DataSync.Helpers.Attributes.Inject]
        private ICompanyService companyService;
#pragma warning restore
        /// <summary>
        /// Initializes an instance of the <see cref="RepresentitiveItemViewModel"/> class.
        /// </summary>
        /// <param name="data">Current <see cref="Representitive"/>.</param>
        public RepresentitiveItemViewModel(Representitive data)
            : base(data)
        {
            LoadDataInBackground();
        }
        /// <summary>
        /// Initializes an instance of the <see cref="RepresentitiveItemViewModel"/> class.
        /// </summary>
        /// <param name="data">Current <see cref="Representitive"/>.</param>
        /// <param name="company">Company to associate representitive with.</param>
        public RepresentitiveItemViewModel(Representitive data, Company company)
            : base(data)
        {
            Company = company;
            LoadDataInBackground();
        }

        /// <summary>
        /// Loads contact and company data in the background.
        /// </summary>
        async public void LoadDataInBackground()
        {
            // Contact lookup is skipped when there is no data or the contact id is not positive.
            if (Data != null && Data.ContactId > 0)
                Contact = await contactService.ReturnContact(Data.ContactId);
            // A company passed to the constructor is kept and not fetched again.
            if (Company == null && Data != null)
                Company = await companyService.ReturnCompanyById(Data.CompanyId);
            // Visibility depends only on Data, and is raised once both lookups have finished.
            // Named by string so this load runs where the WPF Visibility type cannot be loaded.
            RaisePropertyChanged("Visibility");
        }

        private Company _Company;
        /// <summary>
        /// Gets and sets current representitive <see cref="Company"/>.
        /// </summary>
        public Company Company
        {
            get { return _Company; }
            set
            {
                if (value != _Company)
                {
                    _Company = value;
                    RaisePropertyChanged("Company");
                }
            }
        }
        private Contact _Contact;
        /// <summary>
        /// Gets and sets current representitive <see cref="Contact"/>.
        /// </summary>
        public Contact Contact
        {
            get { return _Contact; }
            set
            {
                if (value != _Contact)
                {
                    _Contact = value;
                    RaisePropertyChanged("Contact");
                    RaisePropertyChanged(() => FullName);
                }
            }
        }

        /// <summary>
        /// Gets full name associated with current representitive.
        /// </summary>
        public string FullName
        {
            // Null until the contact is loaded, so the UI shows nothing rather than a lone space.
            get { return Contact == null ? null : Contact.FirstName + " " + Contact.LastName; }
        }

        /// <summary>
        /// Gets visibility of representitive in the UI.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                if (Data != null)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }
        private bool _Results;

        /// <summary>
        /// Gets or sets whether to receive results for this representitive
        /// </summary>
        public bool Results
        {
            get { return _Results; }
            set
            {
                if (value != _Results)
                {
                    _Results = value;
                    RaisePropertyChanged("Results");
                }

            }
        }
    }
}
