/*
 * Edits one company record at a time for the agent given to the constructor, using a
 * lookup-maintenance web API through WebClient calls whose completion handlers update the view
 * model. The constructor starts loading the agent's company list. Choosing SelectedCompany fetches
 * that record into Company, the bound copy, and into OrigCompany, a separate snapshot that
 * HasChanges compares against. An update posts Company, and on success the snapshot, the list
 * entry and the selection are refreshed from the server's reply. IsSaving blocks a second save
 * while one is running, and _closeSave carries a close request from CloseSave to the upload
 * completion, which raises CloseView.
 */
namespace NorvoVio.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using RalreTra.ViewModels;
    using System.Net;
    using ObvoTia.Helpers;
    using Newtonsoft.Json;
    using RalreTra.Shared;
    using MarkupWindowLibrary;
    using NorvoVio.Models;
    using Helpers;
    using RalreTra.Controls;

    public class CompanyViewModel : ViewModelBase
    {
        /// <summary>
        /// Fixed at construction; it filters the company list request and is passed to the add
        /// window.
        /// </summary>
        private int AgentID;
        /// <summary>
        /// Backing for IsSaving: set true before an upload starts and false first thing in its
        /// completion handler.
        /// </summary>
        private bool _IsSaving;

        public CompanyViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            // The list request is asynchronous, so Companies is still null when the constructor
            // returns and is filled later by the download handler.
            LoadLookups();
        }

        private void SetupCommands()
        {
            this.UpdateCommand = new RelayCommand(UpdateCommandExecute);
            this.AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
        }

        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                if (value != this.IsSaving)
                {
                    _IsSaving = value;
                    this.RaisePropertyChanged(() => this.IsSaving);
                }
            }
        }

        /// <summary>
        /// Set by CloseSave so that a successful update raises CloseView; the update completion
        /// clears it on every outcome.
        /// </summary>
        private bool _closeSave = false;

        #region Commands

        #region AddNewWindowCommand

        private RelayCommand _AddNewWindowCommand;

        public RelayCommand AddNewWindowCommand
        {
            get
            {
                return _AddNewWindowCommand;
            }
            set
            {
                _AddNewWindowCommand = value;
                this.RaisePropertyChanged(() => this.AddNewWindowCommand);
            }
        }

        private void AddNewWindowCommandExecute()
        {
            NorvoVio.TableMaintenanceWindows.AddCompanyWindow AddCompanyWindow = new NorvoVio.TableMaintenanceWindows.AddCompanyWindow(AgentID);
            // The dialog is modal, so the list reload below runs only after it closes and picks up
            // any company added there.
            AddCompanyWindow.ShowDialog();
            LoadCompanies();
        }

        #endregion

        /// <summary>
        /// Returns true when the view may close now: there are no changes, or the user chose No. It
        /// returns false while a save is running, after Yes starts an update (the view then closes
        /// through CloseView once the save succeeds), and for any other prompt result.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            _closeSave = true;
            if (!HasChanges())
                return true;

            MessageBoxResult result =
            SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
                return true;
            else if (result == MessageBoxResult.Yes)
            {
                // Only a company with an ID above zero is saved here. Returning false keeps the
                // view open until the upload completion sees _closeSave and raises CloseView.
                if (Company.CompanyID > 0)
                {
                    UpdateCompany();
                    return false;
                }
            }
            // Reached on Cancel, or on Yes for a company whose ID is zero or less; the close
            // request is dropped and nothing is saved.
            _closeSave = false;
            return false;
        }

        /// <summary>
        /// ChangeTrackingHelper compares the untouched snapshot with the edited copy.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigCompany, Company);
        }

        #region UpdateCommand

        private RelayCommand _UpdateCommand;

        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                _UpdateCommand = value;
                this.RaisePropertyChanged(() => this.UpdateCommand);
            }
        }

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// The command is built without a can-execute delegate, so the check happens here and a
        /// click with no changes shows a message instead of posting.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
                UpdateCompany();
            else
                MessageBox.Show("Changes not detected.");
        }

        #endregion

        #endregion

        #region properties

        #region LookupTables

        #region Load

        private void LoadLookups()
        {
            LoadCompanies();
        }

        private void LoadCompanies()
        {
            // Both copies are cleared first, so no record is bound until a selection loads one
            // again.
            OrigCompany = null;
            Company = null;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Companies_DownloadStringCompleted;
            // The agent ID goes into the query string; for example, agent 42 requests
            // api/lookupmaintenance/Companies/?AgentID=42.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Companies/?AgentID=" + AgentID.ToString()));
        }

        void wc_Companies_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Every request uses a new client, so each handler unsubscribes and disposes the
            // client that raised it. On error the list is left as it was and the error goes to
            // WebErrorHelper.
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Companies_DownloadStringCompleted;
            if (e.Error == null)
                Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private void LoadCompany()
        {
            // A null selection starts no request and leaves Company as it was.
            if (SelectedCompany == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Companies_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Company/?CompanyID=" + SelectedCompany.CompanyID.ToString()));
        }

        void Companies_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Companies_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The reply is deserialized twice so Company and OrigCompany are separate objects;
                // edits to Company then leave the snapshot intact for HasChanges. The snapshot is
                // set first, so anything reacting to the Company change already finds the matching
                // snapshot.
                Company ret = JsonConvert.DeserializeObject<Company>(e.Result);
                OrigCompany = JsonConvert.DeserializeObject<Company>(e.Result);
                Company = ret;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        #endregion

        private CompanyCollection _Companies;

        public CompanyCollection Companies
        {
            get
            {
                return _Companies;
            }
            set
            {
                if (!object.Equals(value, Companies))
                {
                    _Companies = value;
                    this.RaisePropertyChanged(() => this.Companies);
                }
            }
        }

        /// <summary>
        /// True once a record has loaded; the Company setter raises this notification as well.
        /// </summary>
        public bool CompanySelected
        {
            get
            {
                return Company != null;
            }
        }

        private Company _Company;

        public Company Company
        {
            get
            {
                return _Company;
            }
            set
            {
                if (!object.Equals(value, Company))
                {
                    _Company = value;
                    this.RaisePropertyChanged(() => this.Company);
                    this.RaisePropertyChanged(() => this.CompanySelected);
                }
            }
        }

        private Company _origCompany;

        public Company OrigCompany
        {
            get
            {
                return _origCompany;
            }
            set
            {
                if (!object.Equals(value, OrigCompany))
                {
                    _origCompany = value;
                    this.RaisePropertyChanged(() => this.OrigCompany);
                }
            }
        }

        /// <summary>
        /// Holds the company the user tried to switch to when they chose to save first; the update
        /// completion applies it and then clears it.
        /// </summary>
        private Company newCompanySelection;
        private Company _selectedCompany;

        public Company SelectedCompany
        {
            get
            {
                return _selectedCompany;
            }
            set
            {
                if (!object.Equals(value, SelectedCompany))
                {
                    // The switch happens at once when nothing was selected or the current record
                    // has no changes. Otherwise the user is asked: No discards the edits and
                    // switches, Yes stores the target and saves first, and Cancel puts the old
                    // selection back. Any other result leaves the selection as it is.
                    if (SelectedCompany == null || !this.HasChanges())
                    {
                        _selectedCompany = value;
                        RaisePropertyChanged(() => this.SelectedCompany);
                        LoadCompany();
                    }
                    else
                    {
                        MessageBoxResult result =
                        SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _selectedCompany = value;
                            RaisePropertyChanged(() => this.SelectedCompany);
                            LoadCompany();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newCompanySelection = value;
                            UpdateCompany();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectCompany();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises a change to null and then restores the previous selection in RunWorkerCompleted
        /// after a 125 ms sleep on a background thread. This gives a bound selector two real
        /// changes to react to, so it shows the old item again.
        /// </summary>
        private void ReselectCompany()
        {
            Company currCompany = SelectedCompany;
            _selectedCompany = null;
            RaisePropertyChanged(() => this.SelectedCompany);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) => { System.Threading.Thread.Sleep(125); };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _selectedCompany = currCompany;
                RaisePropertyChanged(() => this.SelectedCompany);
            };
            bw.RunWorkerAsync();
        }

        private string _CompanyName;

        public string CompanyName
        {
            get
            {
                return _CompanyName;
            }
            set
            {
                if (!object.Equals(value, CompanyName))
                {
                    _CompanyName = value;
                    this.RaisePropertyChanged(() => this.CompanyName);
                }
            }
        }

        #endregion

        #region Methods

        #region CRUD

        #endregion

        #region Update

        /// <summary>
        /// Posts the whole Company as JSON. IsSaving is set before the asynchronous call, so
        /// CloseSave and a second update see it immediately.
        /// </summary>
        private void UpdateCompany()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Company_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateCompany/"), JsonConvert.SerializeObject(Company));
        }

        void Company_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so the flag drops on every outcome, including errors.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Company_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var ret = JsonConvert.DeserializeObject<NorvoVio.Models.Company>(e.Result);
                // Company takes the server's reply even when that reply carries errors, so they
                // appear on the bound record.
                Company = ret;
                if (ret != null)
                {
                    if (!ret.HasErrors)
                    {
                        // The snapshot is refreshed from the same reply, so HasChanges reports no
                        // changes from here on.
                        OrigCompany = JsonConvert.DeserializeObject<NorvoVio.Models.Company>(e.Result);
                        // The saved company replaces the selected list entry at the same position,
                        // as a third separate copy.
                        int index = Companies.IndexOf(SelectedCompany);
                        Companies.RemoveAt(index);
                        var newCompany = JsonConvert.DeserializeObject<NorvoVio.Models.Company>(e.Result);
                        Companies.Insert(index, newCompany);
                        // With no pending switch, the assignment goes through the setter. The new
                        // object differs from the old entry and HasChanges is now false, so the
                        // selection changes without a prompt and the record reloads.
                        if (newCompanySelection == null)
                            SelectedCompany = newCompany;
                        else
                        {
                            // Applies the switch the user asked for before choosing Yes; only the
                            // target record is reloaded.
                            _selectedCompany = newCompany;
                            SelectedCompany = newCompanySelection;
                            newCompanySelection = null;
                        }

                        if (_closeSave)
                        {
                            // Raised only when CloseSave started this save.
                            CloseView(this, EventArgs.Empty);
                        }

                        MessageBox.Show("Company Updated");
                    }
                    else
                    {
                        // The reply carried errors: the selection is put back and the record with
                        // errors stays bound for correction.
                        ReselectCompany();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // On a transport error the edits stay in Company and the previous selection is
                // restored.
                ReselectCompany();
            }
            // Cleared on every outcome so a later plain save does not close the view or apply a
            // stale selection.
            _closeSave = false;
            newCompanySelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised after a save started through CloseSave succeeds.
        /// </summary>
        public event EventHandler CloseView;

        #endregion

        #region Add

        /// <summary>
        /// Posts Company to addCompany with the same IsSaving guard as an update. Its completion
        /// clears IsSaving and reports errors, and changes neither Company, the list nor the
        /// selection.
        /// </summary>
        private void AddCompany()
        {

            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addCompany_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addCompany/"), JsonConvert.SerializeObject(Company));
        }

        void addCompany_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addCompany_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var ret = JsonConvert.DeserializeObject<NorvoVio.Models.Company>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// On an explicit dispose both commands are released; the web clients are already disposed
        /// in their own handlers.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
    }
}
