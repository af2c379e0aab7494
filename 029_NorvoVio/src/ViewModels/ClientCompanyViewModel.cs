/*
 * Wraps one ClientCompany record for editing and keeps a separate snapshot of its original field
 * values, so HasChanges can tell whether anything was edited. The selected company is looked up in
 * the shared ClientViewModel's Companies list, either right away or once that list is announced
 * through PropertyChanged. Setting SelectedCompany starts an asynchronous download of that
 * company's active service types. The reply fills CompanyServiceTypes, puts a blank entry first,
 * and selects the entry whose ServiceTypeID matches the record's. Replies that arrive for a
 * company that is no longer selected are thrown away.
 */
using System.ComponentModel;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using System.Collections.Generic;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using RalreTra.Shared;
using NorvoVio.Models;
using NorvoVio.Helpers;

namespace NorvoVio.ViewModels
{
    public class ClientCompanyViewModel : ViewModelBase
    {
        #region Instance Vars

        private ClientCompany _clientCompany;
        private ClientCompany _OrigClientCompany;
        private Company _SelectedCompany;
        private List<ServiceTypeLookup> _companyServiceTypes;
        private ServiceTypeLookup _SelectedCompanyServiceType;

        #endregion

        #region Static Vars

        /// <summary>
        /// This field is shared by every instance and must be set before the ClientCompany
        /// constructor runs, because that constructor reads ClientVM.Companies without checking for
        /// null.
        /// </summary>
        public static ClientViewModel _ClientVM;
        public ClientViewModel ClientVM
        {
            get { return _ClientVM; }
        }

        #endregion

        #region Constructor

        public ClientCompanyViewModel()
        {
            ClientCompany = new ClientCompany();
            OrigClientCompany = new ClientCompany();
        }
        /// <summary>
        /// Chains to the parameterless constructor and then replaces both objects. The snapshot is
        /// a new object filled field by field, so assigning properties on ClientCompany leaves it
        /// unchanged.
        /// </summary>
        public ClientCompanyViewModel(ClientCompany clientCompany): this ()
        {
            ClientCompany = clientCompany;

            OrigClientCompany = new ClientCompany();
            OrigClientCompany.Active = clientCompany.Active;
            OrigClientCompany.ClientCompanyID = clientCompany.ClientCompanyID;
            OrigClientCompany.ClientID = clientCompany.ClientID;
            OrigClientCompany.CompanyID = clientCompany.CompanyID;
            OrigClientCompany.AgentID = clientCompany.AgentID;
            OrigClientCompany.ServiceTypeID = clientCompany.ServiceTypeID;

            // If the company list has not loaded yet, the constructor subscribes and lets
            // ClientVM_PropertyChanged make the selection once the list arrives.
            if (ClientVM.Companies != null)
            {
                var companies = ClientVM.Companies.Where(v => v.CompanyID == clientCompany.CompanyID);

                if (companies.Any())
                {
                    SelectedCompany = companies.First();
                }
            }
            else
            {
                ClientVM.PropertyChanged += ClientVM_PropertyChanged;
            }
        }
        /// <summary>
        /// Matches on the record's current CompanyID. It unsubscribes after the first Companies
        /// notification that carries a non-null list, even when no company matches, so later
        /// reloads of the list do not change the selection.
        /// </summary>
        void ClientVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Companies" && ClientVM.Companies != null)
            {
                var companies = ClientVM.Companies.Where(v => v.CompanyID == ClientCompany.CompanyID);

                if (companies.Any())
                {
                    SelectedCompany = companies.First();
                }

                ClientVM.PropertyChanged -= ClientVM_PropertyChanged;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Compares the construction-time snapshot with the live record.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigClientCompany, ClientCompany);
        }

        /// <summary>
        /// A null company clears the list at once. Otherwise the company is passed as UserState so
        /// the completion handler can spot a stale reply.
        /// </summary>
        private void LoadCompanyServiceTypes()
        {
            if (SelectedCompany == null)
            {
                CompanyServiceTypes = null;
                return;
            }

            WebClient companyServiceTypes_wc = WebFactory.ReturnWebClient();
            companyServiceTypes_wc.DownloadStringCompleted += companyServiceTypes_wc_DownloadStringCompleted;
            companyServiceTypes_wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveServiceTypesByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()), SelectedCompany);
        }
        /// <summary>
        /// Detaches itself first, because each WebClient is used for a single request.
        /// </summary>
        private void companyServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient webClient = (WebClient)sender;
            webClient.DownloadStringCompleted -= companyServiceTypes_wc_DownloadStringCompleted;

            // For example, selecting company A and then B before A's reply returns gives UserState
            // A, which is not equal to B, so A's list is dropped.
            if (!Equals(e.UserState, SelectedCompany))
            {
                // A reply for a company that is no longer selected is ignored.
            }
            else if (e.Error == null)
            {
                var selectedServiceType = ClientCompany.ServiceTypeID;

                CompanyServiceTypes = JsonConvert.DeserializeObject<List<ServiceTypeLookup>>(e.Result);
                // If the JSON body is null, the list stays null and the selected service type is
                // left as it was.
                if (CompanyServiceTypes != null)
                {
                    // Puts a blank entry at index 0. If ServiceTypeID is 7 and the reply holds
                    // types 3 and 5, the list becomes [blank, 3, 5] and the blank entry is
                    // selected.
                    CompanyServiceTypes.Insert(0, new ServiceTypeLookup());

                    var selectedService = CompanyServiceTypes.Where(v => v.ServiceTypeID == selectedServiceType);
                    if (selectedService.Any())
                    {
                        SelectedCompanyServiceType = selectedService.First();
                    }
                    else
                    {
                        SelectedCompanyServiceType = CompanyServiceTypes.First();
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Reached on every path, including stale replies and errors, so each client is
            // disposed exactly once.
            webClient.Dispose();
        }

        #endregion

        #region Properties

        public ClientCompany ClientCompany
        {
            get
            {
                return _clientCompany;
            }
            set
            {
                // Assigning a value equal to the current one does nothing and raises no
                // notification. The other setters follow the same pattern.
                if (Equals(value, ClientCompany)) return;
                _clientCompany = value;

                RaisePropertyChanged(() => ClientCompany);
            }
        }
        public ClientCompany OrigClientCompany
        {
            get
            {
                return _OrigClientCompany;
            }
            set
            {
                if (Equals(value, OrigClientCompany)) return;
                _OrigClientCompany = value;

                RaisePropertyChanged(() => OrigClientCompany);
            }
        }
        public Company SelectedCompany
        {
            get
            {
                return _SelectedCompany;
            }
            set
            {
                if (Equals(value, SelectedCompany)) return;
                _SelectedCompany = value;

                RaisePropertyChanged(() => SelectedCompany);

                // Each actual change of company, including a change to null, reloads or clears the
                // service type list.
                LoadCompanyServiceTypes();
            }
        }
        public List<ServiceTypeLookup> CompanyServiceTypes
        {
            get
            {
                return _companyServiceTypes;
            }
            set
            {
                if (Equals(value, CompanyServiceTypes)) return;
                _companyServiceTypes = value;

                RaisePropertyChanged(() => CompanyServiceTypes);
            }
        }
        public ServiceTypeLookup SelectedCompanyServiceType
        {
            get
            {
                return _SelectedCompanyServiceType;
            }
            set
            {
                if (Equals(value, SelectedCompanyServiceType)) return;
                _SelectedCompanyServiceType = value;

                RaisePropertyChanged(() => SelectedCompanyServiceType);
            }
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Removes the handler in case the Companies notification never arrived, so the shared
        /// ClientViewModel does not keep this instance subscribed.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (ClientVM != null)
                {
                    ClientVM.PropertyChanged -= ClientVM_PropertyChanged;
                }
            }
        }

        #endregion
    }
}
