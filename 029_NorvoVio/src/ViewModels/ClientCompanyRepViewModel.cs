/*
 * Edits one link between a client and a company representative, tracking changes against a
 * separate baseline copy. It reads the company list from a ClientViewModel held in a public static
 * field. The copy constructor reads that field's Companies directly, so the field must be set
 * before that constructor runs. The copy constructor selects the matching company, either at once
 * or, if the companies are not yet loaded, when the client view model announces Companies.
 * Selecting a company downloads its active representatives and selects the one whose RepID matches
 * the record; otherwise it picks the first one and writes that RepID into the record.
 */
namespace NorvoVio.ViewModels
{
    #region Using Directives
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Net;
    using NorvoVio.Models;
    using NorvoVio.Helpers;
    using RalreTra.Shared;
    using ObvoTia.Helpers;
    using RalreTra.ViewModels;
    #endregion

    public class ClientCompanyRepViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Static, so every instance shares the same client view model. It is assigned outside this
        /// class.
        /// </summary>
        public static ClientViewModel _ClientVM;
        
        #endregion

        #region Properties

        #region Property => Client

        public ClientViewModel ClientVM
        {
            get { return _ClientVM; }
        }
        #endregion


        #endregion
        
        #region Constructor

        public ClientCompanyRepViewModel()
        {
            // Both records start as new empty objects, so a fresh instance compares two blank
            // records in HasChanges.
            ClientCompanyRep = new Models.ClientCompanyRep();
            OrigClientCompanyRep = new Models.ClientCompanyRep();

            SetupCommands();

            LoadLookups();
        }

        /// <summary>
        /// Runs the parameterless constructor first, then replaces its record with the caller's
        /// object, which is then edited in place.
        /// </summary>
        public ClientCompanyRepViewModel(Models.ClientCompanyRep clientCompanyRep)
            : this() //this is the constructor above
        {
            ClientCompanyRep = clientCompanyRep;

            // The baseline is a separate object holding copies of the six key values, so edits to
            // the passed record do not change it.
            OrigClientCompanyRep = new Models.ClientCompanyRep();
            OrigClientCompanyRep.Active = clientCompanyRep.Active;
            OrigClientCompanyRep.ClientCompanyRepID = clientCompanyRep.ClientCompanyRepID;
            OrigClientCompanyRep.ClientID = clientCompanyRep.ClientID;
            OrigClientCompanyRep.CompanyID = clientCompanyRep.CompanyID;            
            OrigClientCompanyRep.AgentID = clientCompanyRep.AgentID;
            OrigClientCompanyRep.RepID = clientCompanyRep.RepID;

            // For example, with CompanyID 7 and the companies already loaded, company 7 is
            // selected now, which also starts its representative download. While Companies is
            // still null, the selection waits for the Companies notification.
            if (ClientVM.Companies != null)
            {
                var loadSelectedCompany = ClientVM.Companies.Where(v => v.CompanyID == clientCompanyRep.CompanyID);

                if (loadSelectedCompany.Any())
                {
                    SelectedCompany = loadSelectedCompany.First();
                }
            }
            else
            {
                ClientVM.PropertyChanged += ClientVM_PropertyChanged;
            }
        }

        /// <summary>
        /// Acts only on the Companies notification, and only once that list is non-null. It then
        /// unsubscribes even if no company matched, so later reloads do not change the selection.
        /// </summary>
        private void ClientVM_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Companies")
            {
                if (ClientVM.Companies != null)
                {
                    var loadSelectedCompany = ClientVM.Companies.Where(v => v.CompanyID == ClientCompanyRep.CompanyID);

                    if (loadSelectedCompany.Any())
                    {
                        SelectedCompany = loadSelectedCompany.First();
                    }
                    ClientVM.PropertyChanged -= ClientVM_PropertyChanged;
                }
            }
        }

        #endregion

        #region Check for Changes

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges<Models.ClientCompanyRep>(this.OrigClientCompanyRep, this.ClientCompanyRep);
        }

        #endregion

				

        #region Load Methoeds

        /// <summary>
        /// Empty, though the constructor still calls it.
        /// </summary>
        private void LoadLookups()
        {
        }

        #endregion

        #region Commands

        private void SetupCommands()
        {
            this.RemoveCommand = new RelayCommand(() => RemoveCommandExecute());
        }

        #region Property ==> RemoveCommand

        private RelayCommand _RemoveCommand;

        public RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }

        private bool RemoveCommandCanExecute()
        {
            // True only when a company is selected.
            if (SelectedCompany == null) return false;
            return true;
        }

        private void RemoveCommandExecute()
        {
            RemoveCommandCanExecute();
        }
        #endregion

		
        private void LoadCompanyReps()
        {
            // Clearing the company also clears the representative list and choice, with no
            // request.
            if (SelectedCompany == null)
            {
                this.CompanyReps = null;
                this.SelectedCompanyRep = null;
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += CompanyReps_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveRepresentativesByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()));
           
        }


        private void CompanyReps_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= CompanyReps_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // RepID is read before the list is replaced, so the match below uses the record's
                // value at the time the reply arrived.
                int repId = ClientCompanyRep.RepID;
                CompanyReps = JsonConvert.DeserializeObject<RepresentativeCollection>(e.Result);
                if (CompanyReps != null)
                {
                    // Suppose the record has RepID 12. If rep 12 is in the list, it is selected.
                    // If not, the first rep, say 5, is selected and the record's RepID becomes 5,
                    // which HasChanges then sees against a baseline holding 12.
                    var matchingReps = CompanyReps.Where(v => v.RepID == repId);

                    if (matchingReps.Any())
                    {
                        SelectedCompanyRep = matchingReps.First();
                    }
                    else if (CompanyReps.Any())
                    {
                        SelectedCompanyRep = CompanyReps.First();
                        ClientCompanyRep.RepID = SelectedCompanyRep.RepID;
                    }
                    else
                    {
                        // An empty list clears the choice but leaves the record's RepID unchanged.
                        SelectedCompanyRep = null;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

        }

        #endregion

        #region Properties

        #region Property ==> ClientCompanyRep

        private Models.ClientCompanyRep _ClientCompanyRep;

        public Models.ClientCompanyRep ClientCompanyRep
        {
            get { return _ClientCompanyRep; }
            set
            {
                if (!object.Equals(value, ClientCompanyRep))
                {
                    _ClientCompanyRep = value;
                    RaisePropertyChanged(() => ClientCompanyRep);
                }
            }
        }
        #endregion

        #region Property ==> OrigClientCompanyRep

        /// <summary>
        /// Client Company Representative record - this is a special record that isn't actually stored
        /// in the parent ClientViewModel, this is used to manage if the edit window has actually changed
        /// any data before closing the window.  If so, ask the user if they want to save.
        /// </summary>
        private Models.ClientCompanyRep _OrigClientCompanyRep;

        public Models.ClientCompanyRep OrigClientCompanyRep
        {
            get { return _OrigClientCompanyRep; }
            set
            {
                if (!object.Equals(value, OrigClientCompanyRep))
                {
                    _OrigClientCompanyRep = value;
                    RaisePropertyChanged(() => OrigClientCompanyRep);
                }
            }
        }
        #endregion

        #region Property ==> SelectedCompany

        private Company _SelectedCompany;

        public Company SelectedCompany
        {
            get { return _SelectedCompany; }
            set
            {
                // Each real change of company starts a new download; assigning the same company
                // again does not.
                if (!object.Equals(value, SelectedCompany))
                {
                    _SelectedCompany = value;
                    RaisePropertyChanged(() => SelectedCompany);
                    LoadCompanyReps();
                }
            }
        }
        #endregion

        #region Property ==> CompanyReps

        private RepresentativeCollection _companyReps;

        public RepresentativeCollection CompanyReps
        {
            get { return _companyReps; }
            set
            {
                if (!object.Equals(value, CompanyReps))
                {
                    _companyReps = value;
                    RaisePropertyChanged(() => CompanyReps);
                }
            }
        }
        #endregion
        #region Property ==> SelectedCompanyRep

        private Representative _selectedCompanyRep;

        /// <summary>
        /// Choosing a representative here does not write RepID into the record; only the automatic
        /// fallback in the download handler does.
        /// </summary>
        public Representative SelectedCompanyRep
        {
            get { return _selectedCompanyRep; }
            set
            {
                if (!object.Equals(value, SelectedCompanyRep))
                {
                    _selectedCompanyRep = value;
                    RaisePropertyChanged(() => SelectedCompanyRep);
                }
            }
        }
        #endregion

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the Companies handler in case that list never arrived, then disposes
                // the command.
                if (ClientVM != null)
                {
                    ClientVM.PropertyChanged -= ClientVM_PropertyChanged;
                }
                RemoveCommand.Dispose();
            }
        }

        #endregion

    }
}
