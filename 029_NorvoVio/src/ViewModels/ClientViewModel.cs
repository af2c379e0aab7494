/*
 * Backs a WPF screen that registers a new client or edits an existing one, with its companies,
 * company reps and properties, through a web API reached by WebClient instances from WebFactory.
 * Loading starts asynchronous downloads whose handlers fill Client, a separately deserialized
 * OrigClient baseline, the two view-model lists, the lookups and the properties. Change detection
 * compares OrigClient with Client and looks for edited or unsaved list rows. Saving posts a
 * ClientDetail bundle, replaces local state with the server's returned copy and picks a tab from
 * its error flags, while tab navigation checks errors with a blocking call.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using NorvoVio.ClientWindows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.ViewModels;
using RalreTra.Shared;
using WebFactory = RalreTra.Shared.WebFactory;

#endregion

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Holds a working Client and a baseline OrigClient; every change check and save reads both.
    /// </summary>
    public class ClientViewModel : ViewModelBase
    {
        #region Constructor

        public ClientViewModel()
        {
            // Stores this instance in static fields of the company and rep view model types, so
            // each newly constructed ClientViewModel replaces the one those types refer to.
            ClientCompanyViewModel._ClientVM = this;
            ClientCompanyRepViewModel._ClientVM = this;
            // Commands exist from construction onward, before any client is loaded, so bound
            // buttons can fire while Client is still null.
            SetupCommands();
        }

        #endregion Constructor

        #region Loading

        /// <summary>
        /// Starts four independent downloads for the client, its companies, its reps and its
        /// properties. They complete in no fixed order, and each handler fills its own property
        /// when its response arrives. Lookups are not started here but from the client handler,
        /// because they need the downloaded AgentID.
        /// </summary>
        public void EditClient(int clientId)
        {
            LoadClient(clientId);
            LoadClientCompanies(clientId);
            LoadClientCompanyReps(clientId);
            LoadClientProperties(clientId);
        }

        public void LoadNewClient(int agentID, Staff manager = null)
        {
            // Client and OrigClient are two distinct objects built with the same values, so
            // HasChanges starts false and edits to Client do not leak into the baseline.
            this.Client = new Client() { Active = true, AgentID = agentID, UseTestICDParameters = true };
            this.OrigClient = new Client() { Active = true, AgentID = agentID, UseTestICDParameters = true };
            // An optional manager pre-fills StaffID on both copies, keeping them equal.
            if (manager != null)
            {
                this.Client.StaffID = manager.StaffID;
                this.OrigClient.StaffID = manager.StaffID;
            }
            // Empty lists rather than null: AddClient calls Select on both lists, and the setters
            // hook their removal handlers.
            this.ClientCompanyList = new ObservableCollection<ClientCompanyViewModel>();
            this.ClientCompanyRepList = new ObservableCollection<ClientCompanyRepViewModel>();
            // Runs after Client exists because LoadCompanies and LoadStaff build their URLs from
            // Client.AgentID.
            LoadLookups();
        }

        private void SetupCommands()
        {
            // The can-execute methods in this class are not passed to RelayCommand; the Execute
            // methods that need a guard call them directly instead.
            ClientICDCommand = new RelayCommand(ClientICDCommandExecute);
            ReportCommand = new RelayCommand(ReportCommandExecute);
            SubmitCommand = new RelayCommand(SubmitCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
            AddNewTestSubmissionCommand = new RelayCommand(AddNewTestSubmissionCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            PreviousCommand = new RelayCommand(PreviousCommandExecute);
            OpenAddPropertyWindowCommand = new RelayCommand(OpenAddPropertyWindowCommandExecute);
            OpenEditPropertyWindowCommand = new RelayCommand(OpenEditPropertyWindowCommandExecute);
            SendLoginDetailsCommand = new RelayCommand(SendLoginDetailsCommandExecute);
            // These four go through the base class's SetupCommand with a property expression
            // instead of the direct assignment used above.
            SetupCommand(() => ClientErrorLogsCommand, ClientErrorLogsCommandExecute);
            SetupCommand(() => ClientMicroILogsCommand, ClientMicroILogsCommandExecute);
            SetupCommand(() => ClientSampleCaptureLogsCommand, ClientSampleCaptureLogsCommandExecute);
            SetupCommand(() => ResultsCopyToEmailCommand, ResultsCopyToEmailCommandExecute);
        }

        #endregion Loading


        #region Commands

        #region ResultsCopyToEmailCommand

        RelayCommand _ResultsCopyToEmailCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand ResultsCopyToEmailCommand
        {
            get { return _ResultsCopyToEmailCommand; }
            set { _ResultsCopyToEmailCommand = value; RaisePropertyChanged(() => ResultsCopyToEmailCommand); }
        }

        /// <summary>
        /// True once a client has been assigned, since the window needs a ClientID.
        /// </summary>
        bool ResultsCopyToEmailCommandCanExecute()
        {
            return this.Client != null;
        }

        void ResultsCopyToEmailCommandExecute()
        {
            // Returns silently when no client is loaded rather than opening a window with no id.
            if (!ResultsCopyToEmailCommandCanExecute()) return;

            var win = new ClientCopyToEmailWindow(this.Client.ClientID);
            win.ShowDialog();
        }
        #endregion




        public RelayCommand ClientErrorLogsCommand { get; set; }

        void ClientErrorLogsCommandExecute()
        {
            LogViewerWindow win = new LogViewerWindow();
            // ClientID is concatenated in, while the page number and page size placeholders {0}
            // and {1} are passed through unformatted to LoadLogs. These log commands read
            // Client.ClientID directly, so they need a loaded client. Show is modeless, so several
            // log windows can be open at once.
            win.LoadLogs("/api/ErrorLog/ReturnClientErrorLogs/?clientid=" + this.Client.ClientID.ToString() + "&pageNumber={0}&pageSize={1}");
            win.Show();
        }



        public RelayCommand ClientMicroILogsCommand { get; set; }

        void ClientMicroILogsCommandExecute()
        {
            LogViewerWindow win = new LogViewerWindow();
            // Same pattern as the error log viewer, against the ICD log endpoint.
            win.LoadLogs("/api/ICD/ReturnClientMicroILogs/?clientid=" + this.Client.ClientID.ToString() + "&pageNumber={0}&pageSize={1}");
            win.Show();
        }


        public RelayCommand ClientSampleCaptureLogsCommand { get; set; }

        void ClientSampleCaptureLogsCommandExecute()
        {
            LogViewerWindow win = new LogViewerWindow();
            // Same pattern again, against the sample capture log endpoint.
            win.LoadLogs("/api/Sample/ReturnClientSampleCaptureLogs/?clientid=" + this.Client.ClientID.ToString() + "&pageNumber={0}&pageSize={1}");
            win.Show();
        }

        #region ClientICDCommand

        RelayCommand _ClientICDCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand ClientICDCommand
        {
            get { return _ClientICDCommand; }
            set { _ClientICDCommand = value; RaisePropertyChanged(() => ClientICDCommand); }
        }

        bool ClientICDCommandCanExecute()
        {
            return this.Client != null;
        }

        void ClientICDCommandExecute()
        {
            // This null guard repeats ClientICDCommandCanExecute, since the command itself does
            // not consult it.
            if (this.Client != null)
            {
                EditClientICDRecordWindow win = new EditClientICDRecordWindow(this.Client.ClientID);
                win.ShowDialog();
            }
        }
        #endregion

        #region ReportCommand

        RelayCommand _ReportCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand ReportCommand
        {
            get { return _ReportCommand; }
            set { _ReportCommand = value; RaisePropertyChanged(() => ReportCommand); }
        }

        bool ReportCommandCanExecute()
        {
            return this.Client != null;
        }

        void ReportCommandExecute()
        {
            if (this.Client != null)
            {
                // Opened modally for the current ClientID; this call returns only when the window
                // closes.
                IndividualClientReportWindow win = new IndividualClientReportWindow(this.Client.ClientID);
                win.ShowDialog();
            }
        }

        #endregion

        #region AddNewTestSubmissionCommand
        
        RelayCommand _AddNewTestSubmissionCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand AddNewTestSubmissionCommand
        {
            get { return _AddNewTestSubmissionCommand; }
            set { _AddNewTestSubmissionCommand = value; RaisePropertyChanged(() => AddNewTestSubmissionCommand); }
        }

        bool AddNewTestSubmissionCommandCanExecute()
        {
            return this.Client != null;
        }

        void AddNewTestSubmissionCommandExecute()
        {
            if (this.Client != null)
            {
                AddNewTestWindow win = new AddNewTestWindow(this.Client.ClientID);
                win.ShowDialog();
            }
        }
        #endregion

        #region SaveCommand
        /// <summary>
        /// Set to true by CloseSave before it may start a save; both save completion handlers reset
        /// it to false whatever the outcome.
        /// </summary>
        public bool _closeSave = false;
        /// <summary>
        /// Prompts user to save
        /// </summary>
        /// <returns>true if closing can go ahead without saving</returns>
        public bool CloseSave()
        {
            // A save already posted has not returned yet, so closing is refused; the user must
            // wait for the completion handler to clear IsSaving.
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            _closeSave = true;

            // Without pending changes closing goes ahead at once and no prompt is shown.
            if (HasChanges())
            {
                var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                // No discards the edits and lets the window close.
                if (result == System.Windows.MessageBoxResult.No)
                {
                    return true;
                }
                else if (result == System.Windows.MessageBoxResult.Yes)
                {
                    // A ClientID of zero or less means the client was never stored, so it is
                    // added; otherwise the existing record is updated. Either call is
                    // asynchronous, so closing is still refused below and the user closes again
                    // after it completes.
                    if (this.Client.ClientID <= 0)
                        AddClient();
                    else
                        UpdateClient();
                }

                // Reached after Yes or after any other prompt result, such as a cancel; in both
                // cases the window stays open.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports unsaved work in three places, checked in order. The client is compared against
        /// the OrigClient baseline. A company or rep row counts when its own view model reports
        /// changes, or when its id is zero or less, meaning it was added locally and never saved.
        /// For example, a freshly added company row with ClientCompanyID 0 makes this true even if
        /// nothing was edited. Null lists are skipped.
        /// </summary>
        public bool HasChanges()
        {
            if (ChangeTrackingHelper.HasChanges(this.OrigClient, this.Client))
                return true;
            else if (this.ClientCompanyList != null && (this.ClientCompanyList.Where(v => v.HasChanges()).Count() > 0 || this.ClientCompanyList.Where(v => v.ClientCompany.ClientCompanyID<=0).Count() >0 ))
                return true;
            else if (this.ClientCompanyRepList != null && (this.ClientCompanyRepList.Where(v => v.HasChanges()).Count() > 0 || this.ClientCompanyRepList.Where(v => v.ClientCompanyRep.ClientCompanyRepID <= 0).Count()>0 ))
                return true;
            else
                return false;
        }



        RelayCommand _SaveCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set { _SaveCommand = value; RaisePropertyChanged(() => SaveCommand); }
        }

        /// <summary>
        /// Not passed to the RelayCommand; SaveCommandExecute repeats the same check itself.
        /// </summary>
        bool SaveCommandCanExecute()
        {
            return HasChanges();
        }

        void SaveCommandExecute()
        {
            // Posts to the add endpoint through AddClient, which requires both lists to be
            // non-null.
            if (HasChanges())
            {
                AddClient();
            }
            else
                ShowMessage("Changes not detected");
        }

        #endregion SaveCommand


        #region SubmitCommand

        RelayCommand _SendLoginDetailsCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand SendLoginDetailsCommand
        {
            get { return _SendLoginDetailsCommand; }
            set { _SendLoginDetailsCommand = value; RaisePropertyChanged(() => SendLoginDetailsCommand); }
        }

        void SendLoginDetailsCommandExecute()
        {
            // One resend per view model instance: the flag is set before the request starts, so
            // further clicks are refused even while the first request is in flight, and nothing in
            // this class clears it.
            if (hasSentPassword)
            {
                MessageBox.Show("Password already sent.");
                return;
            }
            hasSentPassword = true;
            var web = WebFactory.ReturnWebClient();
            web.UploadStringCompleted += resendClientPassword_wc_uploadStringCompleted;
            // Only the client is set on the bundle; the company and rep members keep whatever
            // ClientDetail gives them on construction.
            ClientDetail clientDetail = new ClientDetail();
            clientDetail.Client = this.Client;
            web.UploadStringAsync(WebFactory.BuildUri("api/client/resendClientPassword/"),
                JsonConvert.SerializeObject(clientDetail) ); 
        }
        private void resendClientPassword_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // The sender is the WebClient that started the upload; unhooking and disposing it here
            // ends its use.
            var web = (System.Net.WebClient)sender;
            web.UploadStringCompleted -= resendClientPassword_wc_uploadStringCompleted;
            web.Dispose();
            MessageBox.Show("The client has been sent new Login details.");
        }





        RelayCommand _SubmitCommand;
        /// <summary>
        /// Gets/Sets RelayCommand 
        /// </summary>
        public RelayCommand SubmitCommand
        {
            get { return _SubmitCommand; }
            set { _SubmitCommand = value; RaisePropertyChanged(() => SubmitCommand); }
        }

        private bool _hasSentPassword;

        /// <summary>
        /// Public and raising change notification, so the view can bind to whether the resend has
        /// been used.
        /// </summary>
        public bool hasSentPassword
        {
            get {
                return _hasSentPassword;
            }
            set {
                if (value == this.hasSentPassword) return;
                _hasSentPassword = value;
                this.RaisePropertyChanged(() => this.hasSentPassword);
            }
        }

        /// <summary>
        /// Not given to the RelayCommand; SubmitCommandExecute repeats the check.
        /// </summary>
        bool SubmitCommandCanExecute()
        {
            return HasChanges();
        }

        void SubmitCommandExecute()
        {
            // Submit always takes the update path, while Save always takes the add path.
            if (HasChanges())
            {
                UpdateClient();
            }
            else
                ShowMessage("Changes not detected");
        }

        #endregion SubmitCommand

        #endregion Commands


        #region Properties

        #region SelectedTabIndex

        /// <summary>
        /// The save handlers set 0 when the client has errors and 1 when a company or rep has
        /// errors; Next and Previous step it by one.
        /// </summary>
        int _selectedTabIndex;
        /// <summary>
        /// Gets or Sets the selected tab index
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                return _selectedTabIndex;
            }
            set
            {
                if (Equals(value, this.SelectedTabIndex)) return;
                _selectedTabIndex = value;
                RaisePropertyChanged(() => SelectedTabIndex);
            }
        }

        #endregion

        #region SelectedStaff

        StaffLookup _SelectedStaff;
        /// <summary>
        /// Gets/Sets StaffLookup 
        /// </summary>
        public StaffLookup SelectedStaff
        {
            get { return _SelectedStaff; }
            set
            {
                if (object.Equals(value, this.SelectedStaff) || value == SelectedStaff) return;
                _SelectedStaff = value;
                RaisePropertyChanged(() => SelectedStaff);
            }
        }

        #endregion




        #region StaffSearch

        /// <summary>
        /// Filled from the staff lookup download, with an empty StaffLookup inserted at the top of
        /// its Results.
        /// </summary>
        StaffSearch _StaffSearch;
        /// <summary>
        /// Gets/Sets StaffSearch 
        /// </summary>
        public StaffSearch StaffSearch
        {
            get { return _StaffSearch; }
            set
            {
                if (Equals(value, this.StaffSearch)) return;
                _StaffSearch = value;
                RaisePropertyChanged(() => StaffSearch);
            }
        }

        #endregion StaffSearch

        #region ClientPropertyList

        /// <summary>
        /// Replaced as a whole each time LoadClientProperties completes, including after the add
        /// and edit property windows close.
        /// </summary>
        PropertyCollection _clientPropertyList = null;
        /// <summary>
        /// Gets or Sets the properties of the client
        /// </summary>
        public PropertyCollection ClientPropertyList
        {
            get
            {
                return _clientPropertyList;
            }

            set
            {
                if (Equals(value, this.ClientPropertyList)) return;
                _clientPropertyList = value;
                this.RaisePropertyChanged(() => ClientPropertyList);
            }
        }

        #endregion ClientPropertyList
        
        #region SelectedProperty

        /// <summary>
        /// Saves the selected property
        /// </summary>
        Property _selectedProperty = null;

        /// <summary>
        /// Gets or Sets the selected property
        /// </summary>
        public Property SelectedProperty
        {
            get
            {
                return _selectedProperty;
            }

            set
            {
                if (Equals(value, this.SelectedProperty)) return;
                // PropertySelected is derived from this value, so its change is raised too and
                // bindings on it refresh.
                _selectedProperty = value;                
                this.RaisePropertyChanged(() => SelectedProperty);
                this.RaisePropertyChanged(() => PropertySelected);
            }
        }

        /// <summary>
        /// Clears the selection and restores the same property about 125 ms later, so a bound view
        /// sees two changes and reselects it even though the value ends unchanged. The wait runs on
        /// a worker thread; RunWorkerCompleted runs on the context that started the worker, the UI
        /// thread when called from the view. Only SelectedProperty is raised, not PropertySelected.
        /// </summary>
        private void ReselectProperty()
        {
            // Captured before clearing, because the completion lambda restores this local and not
            // the field.
            Property currProperty = this.SelectedProperty;
            _selectedProperty = null;
            this.RaisePropertyChanged(() => SelectedProperty);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                System.Threading.Thread.Sleep(125);
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _selectedProperty = currProperty;
                this.RaisePropertyChanged(() => SelectedProperty);
            };
            bw.RunWorkerAsync();
        }
        #endregion SelectedProperty

        #region OriginalSelectedProperty

        /// <summary>
        /// Saves the originally selected property
        /// </summary>
        Property _originalSelectedProperty = null;

        /// <summary>
        /// Gets or Sets the originally selected property
        /// </summary>
        public Property OriginalSelectedProperty
        {
            get
            {
                return _originalSelectedProperty;
            }

            set
            {
                if (Equals(value, this.OriginalSelectedProperty)) return;
                _originalSelectedProperty = value;
                this.RaisePropertyChanged(() => OriginalSelectedProperty);
            }
        }
        #endregion OriginalSelectedProperty



        #region ClientCompanyList

        ObservableCollection<ClientCompanyViewModel> _clientCompanyList = null;        
        public ObservableCollection<ClientCompanyViewModel> ClientCompanyList
        {
            get
            {
                return _clientCompanyList;
            }

            set
            {
                // Detaches from the old list before any replacement and reattaches to whatever
                // list is current afterwards; when the same list is assigned again, this detach
                // then reattach keeps exactly one subscription.
                if (ClientCompanyList!=null)
                    this.ClientCompanyList.CollectionChanged -= ClientCompanyList_CollectionChanged;
                if (!Equals(value, this.ClientCompanyList))
                {
                    _clientCompanyList = value;
                    this.RaisePropertyChanged(() => ClientCompanyList);
                }
                if (ClientCompanyList != null)
                    this.ClientCompanyList.CollectionChanged += ClientCompanyList_CollectionChanged;
            }
        }

        /// <summary>
        /// Turns a removal of a saved company into a deactivation. A row with ClientCompanyID above
        /// zero is marked inactive and put back at its old index after a 125 ms wait on a worker
        /// thread, so it stays in the list and is sent with Active false on the next save. A row
        /// with id zero or less was never saved and is simply dropped. Other actions are ignored,
        /// including the Add raised by the reinsertion.
        /// </summary>
        void ClientCompanyList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ClientCompanyViewModel oldValue in e.OldItems)
                {
                    // Example: removing a stored company at index 2 sets Active false, and about
                    // 125 ms later the same view model is back at index 2.
                    if (oldValue.ClientCompany.ClientCompanyID>0)
                    {
                        oldValue.ClientCompany.Active=false;
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += (s, ea) =>
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(125));
                            // The removed view model travels as the worker argument and comes back
                            // as its result, so each worker reinserts its own item.
                            ea.Result = ea.Argument;
                        };
                        bw.RunWorkerCompleted += (s, ea) =>
                        {
                            // Runs on the context that started the worker, so the collection is
                            // modified on the UI thread when the removal came from the view;
                            // e.OldStartingIndex is the index from the original removal.
                            ClientCompanyList.Insert(e.OldStartingIndex, (ClientCompanyViewModel)ea.Result);
                        };
                        bw.RunWorkerAsync(oldValue);
                    }
                }
            }
        }

        #endregion ClientCompanyList

        #region ClientCompanyRepList

        ObservableCollection<ClientCompanyRepViewModel> _ClientCompanyRepList;        
        public ObservableCollection<ClientCompanyRepViewModel> ClientCompanyRepList
        {
            get { return _ClientCompanyRepList; }
            set
            {
                // Same subscription handling as ClientCompanyList: one handler attached to
                // whichever list is current.
                if (ClientCompanyRepList != null)
                    this.ClientCompanyRepList.CollectionChanged -= ClientCompanyRepList_CollectionChanged;

                if (!Equals(value, this.ClientCompanyRepList))
                {
                    _ClientCompanyRepList = value;
                    this.RaisePropertyChanged(() => ClientCompanyRepList);
                }
                if (ClientCompanyRepList != null)
                    this.ClientCompanyRepList.CollectionChanged += ClientCompanyRepList_CollectionChanged;
            }
        }
        /// <summary>
        /// Mirrors the company removal rule: a saved rep, with id above zero, is deactivated and
        /// reinserted at its old index after about 125 ms, while an unsaved rep is dropped.
        /// </summary>
        void ClientCompanyRepList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ClientCompanyRepViewModel oldValue in e.OldItems)
                {
                    if (oldValue.ClientCompanyRep.ClientCompanyRepID>0)
                    {
                        oldValue.ClientCompanyRep.Active=false;
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.DoWork += (s, ea) =>
                        {
                            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(125));
                            ea.Result = ea.Argument;
                        };
                        bw.RunWorkerCompleted += (s, ea) =>
                        {
                            ClientCompanyRepList.Insert(e.OldStartingIndex, (ClientCompanyRepViewModel)ea.Result);
                        };
                        bw.RunWorkerAsync(oldValue);
                    }
                }
            }
        }
        #endregion ClientCompanyRepList

        #region ClientCompany

        ClientCompany _clientCompany = null;

        public ClientCompany ClientCompany
        {
            get
            {
                return _clientCompany;
            }

            set
            {
                if (Equals(value, this.ClientCompany)) return;
                _clientCompany = value;                
                this.RaisePropertyChanged(() => ClientCompany);
            }
        }

        #endregion ClientCompany

        #region Client

        Client _Client = null;

        public Client Client
        {
            get
            {
                return _Client;
            }

            set
            {
                // Assigning a new Client also refreshes the values derived from it and asks
                // ReportCommand to re-query its can-execute state through the overridable Requery
                // hook.
                if (Equals(value, this.Client)) return;
                _Client = value;
                this.RaisePropertyChanged(() => Client);
                // NotRataCreated and PropertySelected both read Client, so their bindings would go
                // stale without these notifications.
                this.RaisePropertyChanged(() => NotRataCreated);
                this.RaisePropertyChanged(() => PropertySelected);
                Requery(ReportCommand);
            }
        }

        #endregion Client

        #region OrigClient

        /// <summary>
        /// The baseline that HasChanges compares Client against; it is always filled from its own
        /// deserialization, so it is a separate object from Client.
        /// </summary>
        Client _OrigClient = null;

        public Client OrigClient
        {
            get
            {
                return _OrigClient;
            }

            set
            {
                if (Equals(value, this.OrigClient)) return;
                _OrigClient = value;
                this.RaisePropertyChanged(() => OrigClient);
            }
        }

        #endregion OrigClient

        #region ClientID

        /// <summary>
        /// Independent of Client.ClientID; nothing in this class copies a value between the two.
        /// </summary>
        int _clientID;

        public int ClientID
        {
            get
            {
                return _clientID;
            }

            set
            {
                if (value == this.ClientID) return;
                _clientID = value;
                this.RaisePropertyChanged(() => ClientID);
            }
        }

        #endregion ClientID

        #region ClientName

        string _clientName;

        public string ClientName
        {
            get
            {
                return _clientName;
            }

            set
            {
                if (string.Equals(value, this.ClientName)) return;
                _clientName = value;
                this.RaisePropertyChanged(() => ClientName);
            }
        }

        #endregion ClientName

        #region ClientAddress

        string _clientAddress;

        public string ClientAddress
        {
            get
            {
                return _clientAddress;
            }

            set
            {
                if (string.Equals(value, this.ClientAddress)) return;
                _clientAddress = value;
                this.RaisePropertyChanged(() => ClientAddress);
            }
        }

        #endregion ClientAddress


        #region ClientEmail

        string _clientEmail;

        public string ClientEmail
        {
            get
            {
                return _clientEmail;
            }

            set
            {
                if (Equals(value, this.ClientEmail)) return;
                _clientEmail = value;
                this.RaisePropertyChanged(() => ClientEmail);
            }
        }

        #endregion ClientEmail


        #region ClientPhone

        string _clientPhone;

        public string ClientPhone
        {
            get
            {
                return _clientPhone;
            }

            set
            {
                if (Equals(value, this.ClientPhone)) return;
                _clientPhone = value;
                this.RaisePropertyChanged(() => ClientPhone);
            }
        }

        #endregion ClientPhone

        #region FarmLocation

        string _farmLocation;

        public string FarmLocation
        {
            get
            {
                return _farmLocation;
            }

            set
            {
                if (Equals(value, this.FarmLocation)) return;
                _farmLocation = value;
                this.RaisePropertyChanged(() => FarmLocation);
            }
        }

        #endregion FarmLocation

        #region IsSaving

        /// <summary>
        /// Set by AddClient and UpdateClient before posting and cleared at the start of each
        /// completion handler; while true, further saves and CloseSave are refused.
        /// </summary>
        bool _IsSaving = false;
        /// <summary>
        /// Gets/Sets if the client is being saved
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }

            set
            {
                if (value == this.IsSaving) return;
                _IsSaving = value;
                this.RaisePropertyChanged(() => IsSaving);
            }
        }
        #endregion IsSaving

        #region IsUpdatingProperty

        bool _IsUpdatingProperty = false;
        /// <summary>
        /// Gets/Sets if a property is being updated
        /// </summary>
        public bool IsUpdatingProperty
        {
            get
            {
                return _IsUpdatingProperty;
            }

            set
            {
                if (value == this.IsUpdatingProperty) return;
                _IsUpdatingProperty = value;
                this.RaisePropertyChanged(() => IsUpdatingProperty);
            }
        }
        #endregion IsUpdatingProperty

        #region StaffUser

        /// <summary>
        /// Read from the shared WebFactory.Staff on every access; there is no backing field and no
        /// change notification.
        /// </summary>
        public StaffInformation StaffUser
        {
            get
            {
                return WebFactory.Staff;
            }
        }

        #endregion StaffUser
        

        #region NotRataCreated

        /// <summary>
        /// False when no client is loaded; otherwise true unless RataCreated is explicitly true. A
        /// null RataCreated gives true, false gives true, and true gives false.
        /// </summary>
        public bool NotRataCreated
        {
            get
            {
                if (this.Client != null)
                {
                    if (this.Client.RataCreated.HasValue)
                    {
                        return this.Client.RataCreated.Value == false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion NotRataCreated


        #region PropertySelected

        /// <summary>
        /// Example: a selected property on a client whose RataCreated is null gives true; the same
        /// selection with RataCreated true gives false, which makes
        /// OpenEditPropertyWindowCommandExecute do nothing.
        /// </summary>
        public bool PropertySelected
        {
            get
            {
                return (SelectedProperty != null && NotRataCreated);
            }
        }

        #endregion PropertySelected

        #region AddMode

        bool _AddMode = false;

        public bool AddMode
        {
            get
            {
                return _AddMode;
            }

            set
            {
                if (value == this.AddMode) return;
                _AddMode = value;
                this.RaisePropertyChanged(() => AddMode);
            }
        }

        #endregion AddMode

        #region Companies

        CompanyCollection _Companies = null;

        public CompanyCollection Companies
        {
            get
            {
                return _Companies;
            }

            set
            {
                if (Equals(value, this.Companies)) return;
                _Companies = value;
                this.RaisePropertyChanged(() => Companies);
            }
        }

        #endregion Companies

        #region Company

        Company _Company = null;

        public Company Company
        {
            get
            {
                return _Company;
            }

            set
            {
                if (Equals(value, this.Company)) return;
                _Company = value;
                this.RaisePropertyChanged(() => Company);
            }
        }

        #endregion Company

        #endregion Properties

        #region Methods

        /// <summary>
        /// Starts three independent downloads, all of which read Client, so Client must be set
        /// before this runs.
        /// </summary>
        private void LoadLookups()
        {
            LoadCompanies();
            LoadStaff();
            LoadCountries();
        }

        private void LoadCountries()
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += Countries_wc_DownloadStringCompleted;
            // Countries_wc_DownloadStringCompleted also picks the selected country and writes it
            // into Client, so Client must still be set when the response arrives.
            web.DownloadStringAsync(WebFactory.BuildUri("api/clientregistration/returncountries"));
        }

        /// <summary>
        /// On cancellation the web client is disposed and nothing changes. On success the list is
        /// stored and a placeholder with CountryID -1 is put at index 0; the selection then matches
        /// the client's stored CountryID for an existing client, falling back to the placeholder.
        /// An error leaves everything unchanged.
        /// </summary>
        private void Countries_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= Countries_wc_DownloadStringCompleted;

            if (e.Cancelled)
            {
                web.Dispose();
                return;
            }

            if (e.Error == null)
            {
                // Assigning through the Countries setter may insert a null entry before the first
                // country without a SortOrder, which is why the query below skips nulls.
                Countries = JsonConvert.DeserializeObject<List<Country>>(e.Result);
                // Example: from [A, B, null, C] this gives [Select Country, A, B, null, C], so
                // Countries.First() is always the placeholder.
                Countries.Insert(0, new Country() { EnglishShortName = "Select Country", CountryID = -1 });

                // A new client, with ClientID zero or less, always starts on the placeholder.
                if (this.Client.ClientID > 0)
                {
                    var selected_country = from c in Countries where c != null && c.CountryID == this.Client.CountryID select c;
                    if (selected_country.Any())
                        SelectedCountry = selected_country.First();
                    else
                        SelectedCountry = Countries.First();
                }
                else
                {
                    SelectedCountry = Countries.First();
                }

            }
        }



        Country _SelectedCountry;
        /// <summary>
        /// Gets/Sets Country 
        /// </summary>
        public Country SelectedCountry
        {
            get { return _SelectedCountry; }
            // Setting a country also writes its CountryID into Client, so both the value and
            // Client must be non-null; choosing the placeholder sets CountryID to -1. There is no
            // equality check, so every assignment raises the notification.
            set
            {
                _SelectedCountry = value;
                this.RaisePropertyChanged(() => SelectedCountry);
                this.Client.CountryID = SelectedCountry.CountryID;
            }
        }
        /// <summary>
        /// Gets/Sets the list of countries
        /// </summary>
        List<Country> _Countries;
        public List<Country> Countries
        {
            get { return _Countries; }
            set
            {
                // Inserts one null at the index of the first country whose SortOrder has no value,
                // then stops; a list where every country has a SortOrder is stored unchanged.
                // Example: SortOrders 1, 2, none, none give [c1, c2, null, c3, c4]. The passed
                // list itself is modified.
                for (int i = 0; i < value.Count; i++)
                {
                    if (!value.ElementAt(i).SortOrder.HasValue)
                    {
                        value.Insert(i, null);
                        break;
                    }
                }
                _Countries = value;
                this.RaisePropertyChanged(() => Countries);
            }
        }




        /// <summary>
        /// Kept in a field so a newer LoadStaff call can cancel a request still in flight.
        /// </summary>
        System.Net.WebClient loadStaffWebClient;
        private void LoadStaff()
        {
            // A cancelled request still completes; its handler sees e.Cancelled, disposes that
            // client and leaves StaffSearch untouched, so only the latest request's result is
            // applied.
            if (loadStaffWebClient != null && loadStaffWebClient.IsBusy)
            {
                loadStaffWebClient.CancelAsync();
            }

            loadStaffWebClient = WebFactory.ReturnWebClient();
            loadStaffWebClient.DownloadStringCompleted += staff_wc_DownloadStringCompleted;
            // The agent id comes from Client, so Client must be set before this runs.
            loadStaffWebClient.DownloadStringAsync(WebFactory.BuildUri("api/staff/ClientManagerSearchByAgent/{0}", this.Client.AgentID));
        }

        private void staff_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= staff_wc_DownloadStringCompleted;

            if (e.Cancelled)
            {
                web.Dispose();
                return;
            }

            if (e.Error == null)
            {
                this.StaffSearch = JsonConvert.DeserializeObject<DalbeNia.Web.Models.StaffSearch>(e.Result);
                this.StaffSearch.Results.Insert(0, new StaffLookup());
            }
        }

        private void LoadClient(int clientId)
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += clients_wc_DownloadStringCompleted;
            // The completion handler sets both Client and OrigClient and then starts the lookups.
            web.DownloadStringAsync(WebFactory.BuildUri("api/client/client/" + clientId.ToString()));
        }

        private void clients_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

            // The response body is deserialized twice so Client and OrigClient are equal but
            // separate objects; with one object for both, edits would change the baseline too and
            // HasChanges would never see a client change. Lookups start only after Client is set,
            // since they read AgentID and ClientID from it.
            if (e.Error == null)
            {
                NorvoVio.Models.Client rev = JsonConvert.DeserializeObject<NorvoVio.Models.Client>(e.Result);
                this.OrigClient = JsonConvert.DeserializeObject<NorvoVio.Models.Client>(e.Result);
                this.Client = rev;
                this.LoadLookups();
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            // Disposed on both the success and the error path.
            web.Dispose();
        }

        void LoadClientCompanies(int clientId)
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += clientCompanies_wc_DownloadStringCompleted;
            web.DownloadStringAsync(WebFactory.BuildUri("api/client/clientcompanies/?clientId=" + clientId.ToString()));
        }

        private void clientCompanies_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var ClientCompanies = JsonConvert.DeserializeObject<IEnumerable<ClientCompany>>(e.Result);
                // The list setter attaches the removal handler to the new collection; each company
                // is wrapped in its own view model.
                this.ClientCompanyList = new ObservableCollection<ClientCompanyViewModel>(ClientCompanies.Select(v => new ClientCompanyViewModel(v)));
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }

        void LoadClientProperties(int clientId)
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += clientProperties_wc_DownloadStringCompleted;
            // Also called after the add and edit property dialogs close, to refresh the list.
            web.DownloadStringAsync(WebFactory.BuildUri("api/client/ClientProperties/?clientId=" + clientId.ToString()));
        }

        private void clientProperties_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var ClientProperties = JsonConvert.DeserializeObject<PropertyCollection>(e.Result);
                // Replaces the whole collection, so a reload shows the server's current set of
                // properties.
                this.ClientPropertyList = ClientProperties;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }

        void LoadClientCompanyReps(int clientId)
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += clientCompanyReps_wc_DownloadStringCompleted;            
            web.DownloadStringAsync(WebFactory.BuildUri("api/client/clientcompanyReps/?clientId=" + clientId.ToString()));
        }

        private void clientCompanyReps_wc_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= clients_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var ClientCompanyReps = JsonConvert.DeserializeObject<IEnumerable<ClientCompanyRep>>(e.Result);
                this.ClientCompanyRepList = new ObservableCollection<ClientCompanyRepViewModel>(ClientCompanyReps.Select(v => new ClientCompanyRepViewModel(v)));
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }
        /// <summary>
        /// Posts the client with its companies and reps to the update endpoint, or returns at once
        /// with a message if a save is in flight. ClientCompanyList must be non-null, while a null
        /// rep list is sent as an empty list. IsSaving is set before the request so CloseSave and
        /// other saves wait until clients_wc_uploadStringCompleted clears it.
        /// </summary>
        private void UpdateClient()
        {
            if (this.IsSaving == true)
            {
                ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;
            var web = WebFactory.ReturnWebClient();
            web.UploadStringCompleted += clients_wc_uploadStringCompleted;
            ClientDetail clientDetail = new ClientDetail();
            clientDetail.Client = this.Client;
            clientDetail.ClientCompanies = ClientCompanyList.Select(v => v.ClientCompany).ToList();
            if (this.ClientCompanyRepList != null)
            {
                clientDetail.ClientCompanyReps = ClientCompanyRepList.Select(v => v.ClientCompanyRep).ToList();
            }
            else
            {
                clientDetail.ClientCompanyReps = new List<ClientCompanyRep>();
            }
            web.UploadStringAsync(WebFactory.BuildUri("api/client/updateExistingClient/"), JsonConvert.SerializeObject(clientDetail));
        }

        private void clients_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Cleared first so another save can start whatever the outcome.
            IsSaving = false;
            var web = (System.Net.WebClient)sender;
            web.UploadStringCompleted -= clients_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                // The server returns the whole bundle; replacing Client and both lists brings back
                // ids and HasErrors flags, and the list setters move the removal handlers to the
                // new collections.
                var clientDetail = JsonConvert.DeserializeObject<ClientDetail>(e.Result);
                this.Client = clientDetail.Client;
                this.ClientCompanyList = new ObservableCollection<ClientCompanyViewModel>(clientDetail.ClientCompanies.Select(v => new ClientCompanyViewModel(v)));
                this.ClientCompanyRepList = new ObservableCollection<ClientCompanyRepViewModel>(clientDetail.ClientCompanyReps.Select(v => new ClientCompanyRepViewModel(v)));
                // Errors pick the tab to show: 0 for client errors, 1 for company or rep errors,
                // checked in that order. OrigClient is only refreshed on success, so with errors
                // HasChanges keeps reporting the client as changed.
                if (this.Client.HasErrors == true)
                {
                    SelectedTabIndex = 0;
                }
                else if (this.ClientCompanyList != null && this.ClientCompanyList.Where(v => v.ClientCompany.HasErrors).Any() == true)
                {
                    SelectedTabIndex = 1;
                }
                else if (this.ClientCompanyRepList != null && this.ClientCompanyRepList.Where(v => v.ClientCompanyRep.HasErrors).Any() == true)
                {
                    SelectedTabIndex = 1;
                }
                else
                {
                    ShowMessage(clientDetail.Client.ClientName + " successfully updated", "Successful Updated");
                    ClientUpdated?.Invoke(this, EventArgs.Empty);
                    // A second deserialization gives OrigClient its own copy, equal to Client but
                    // not the same object.
                    ClientDetail detail = JsonConvert.DeserializeObject<ClientDetail>(e.Result);
                    this.OrigClient = detail.Client;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // Reset here on failure and again below unconditionally; either way a later close
                // goes through CloseSave again.
                _closeSave = false;
            }

            web.Dispose();
            _closeSave = false;           
        }

        /// <summary>
        /// Sends the current bundle to the error-check endpoint with a blocking UploadString on the
        /// calling thread, then replaces Client and both lists with the server's copies, whose
        /// HasErrors flags Next and Previous read. OrigClient is not touched, so checking does not
        /// count as saving. A failed request throws out of this method.
        /// </summary>
        void CheckClientErrors()
        {
            // A null company list or rep list is sent as an empty list.
            var web = WebFactory.ReturnWebClient();
            ClientDetail clientDetail = new ClientDetail();
            clientDetail.Client = this.Client;
            clientDetail.ClientCompanies = this.ClientCompanyList != null ? ClientCompanyList.Select(v => v.ClientCompany).ToList() : new List<ClientCompany>();
            if (this.ClientCompanyRepList != null)
            {
                clientDetail.ClientCompanyReps = ClientCompanyRepList.Select(v => v.ClientCompanyRep).ToList();
            }
            else
            {
                clientDetail.ClientCompanyReps = new List<ClientCompanyRep>();
            }
            clientDetail = JsonConvert.DeserializeObject<ClientDetail>(web.UploadString(WebFactory.BuildUri("api/client/checkClientErrors/"), JsonConvert.SerializeObject(clientDetail)));            
            this.Client = clientDetail.Client;
            this.ClientCompanyList = new ObservableCollection<ClientCompanyViewModel>(clientDetail.ClientCompanies.Select(v => new ClientCompanyViewModel(v)));
            this.ClientCompanyRepList = new ObservableCollection<ClientCompanyRepViewModel>(clientDetail.ClientCompanyReps.Select(v => new ClientCompanyRepViewModel(v)));
            web.Dispose();
        }

        /// <summary>
        /// Posts to the add endpoint. Both lists must be non-null here, which LoadNewClient
        /// guarantees by creating empty ones. IsSaving guards against a second post while one is
        /// pending.
        /// </summary>
        private void AddClient()
        {
            if (this.IsSaving == true)
            {
                ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;
            var web = WebFactory.ReturnWebClient();
            web.UploadStringCompleted += clientsadd_wc_uploadStringCompleted;
            ClientDetail clientDetail = new ClientDetail();
            clientDetail.Client = this.Client;
            clientDetail.ClientCompanies = ClientCompanyList.Select(v => v.ClientCompany).ToList();
            clientDetail.ClientCompanyReps = ClientCompanyRepList.Select(v => v.ClientCompanyRep).ToList();
            web.UploadStringAsync(WebFactory.BuildUri("api/client/addNewClient/"), JsonConvert.SerializeObject(clientDetail));
        }

        private void clientsadd_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Same handling as the update completion, with registration-specific success handling.
            IsSaving = false;
            var web = (System.Net.WebClient)sender;
            web.UploadStringCompleted -= clientsadd_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                var clientDetail = JsonConvert.DeserializeObject<ClientDetail>(e.Result);
                this.Client = clientDetail.Client;
                this.ClientCompanyList = new ObservableCollection<ClientCompanyViewModel>(clientDetail.ClientCompanies.Select(v => new ClientCompanyViewModel(v)));
                this.ClientCompanyRepList = new ObservableCollection<ClientCompanyRepViewModel>(clientDetail.ClientCompanyReps.Select(v => new ClientCompanyRepViewModel(v)));
                if (this.Client.HasErrors == true)
                {
                    SelectedTabIndex = 0;
                }
                else if (this.ClientCompanyList != null && this.ClientCompanyList.Where(v => v.ClientCompany.HasErrors).Any() == true)
                {
                    SelectedTabIndex = 1;
                }
                else if (this.ClientCompanyRepList != null && this.ClientCompanyRepList.Where(v => v.ClientCompanyRep.HasErrors).Any() == true)
                {
                    SelectedTabIndex = 1;
                }
                else
                {
                    // A separate copy for the baseline, as in the update path.
                    ClientDetail detail = JsonConvert.DeserializeObject<ClientDetail>(e.Result);
                    this.OrigClient = detail.Client;
                    ShowMessage(clientDetail.Client.ClientName + " successfully registered", "Successful Registration");
                    // The edit window opens only when something subscribed to ClientRegistered; it
                    // is modal, so this handler waits until that window closes before disposing
                    // the web client below.
                    if (ClientRegistered != null)
                    {
                        ClientRegistered(this, EventArgs.Empty);
                        OpenEditClient();
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                _closeSave = false;
            }

            web.Dispose();
            _closeSave = false;
        }

        /// <summary>
        /// Opens the edit screen for the id the server just assigned to the new client.
        /// </summary>
        protected virtual void OpenEditClient()
        {
            EditClientWindow win = new EditClientWindow(this.Client.ClientID);
            win.ShowDialog();
        }

        /// <summary>
        /// The WPF calls of this screen, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text, string caption = "") { MessageBox.Show(text, caption); }

        protected virtual void Requery(RelayCommand command) { command.RaiseCanExecuteChanged(); }

        /// <summary>
        /// Raised after a successful add; whether it has subscribers also decides whether
        /// OpenEditClient runs.
        /// </summary>
        public event EventHandler ClientRegistered;

        /// <summary>
        /// Raised after a successful update, once the success message has been shown.
        /// </summary>
        public event EventHandler ClientUpdated;

        public RelayCommand OpenEditPropertyWindowCommand
        {
            get
            {
                return _OpenEditPropertyWindowCommand;
            }

            set
            {
                if (Equals(value, this.OpenEditPropertyWindowCommand)) return;
                _OpenEditPropertyWindowCommand = value;
                RaisePropertyChanged(() => OpenEditPropertyWindowCommand);
            }
        }
        RelayCommand _OpenEditPropertyWindowCommand;

        /// <summary>
        /// Property editing needs a selected property and a client not marked RataCreated.
        /// </summary>
        private bool OpenEditPropertyWindowCommandCanExecute()
        {
            return PropertySelected;
        }

        private void OpenEditPropertyWindowCommandExecute()
        {
            if (OpenEditPropertyWindowCommandCanExecute())
            {
                // The dialog blocks; the property list is then reloaded so edits made in it
                // appear.
                EditPropertyWindow win = new EditPropertyWindow(this.SelectedProperty.PropertyID);
                win.ShowDialog();

                LoadClientProperties(Client.ClientID);
            }
        }
        public RelayCommand OpenAddPropertyWindowCommand
        {
            get
            {
                return _OpenAddPropertyWindowCommand;
            }

            set
            {
                if (Equals(value, this.OpenAddPropertyWindowCommand)) return;
                _OpenAddPropertyWindowCommand = value;
                RaisePropertyChanged(() => OpenAddPropertyWindowCommand);
            }
        }
        RelayCommand _OpenAddPropertyWindowCommand;

        private void OpenAddPropertyWindowCommandExecute()
        {          
            // Opens without checking Client, so it needs a loaded client; the reload afterwards
            // picks up a newly added property.
            AddPropertyWindow win = new AddPropertyWindow(Client.ClientID);
            win.ShowDialog();
            LoadClientProperties(Client.ClientID);
        }
        public RelayCommand NextCommand
        {
            get
            {
                return _NextCommand;
            }

            set
            {
                if (Equals(value, this.NextCommand)) return;
                _NextCommand = value;
                RaisePropertyChanged(() => NextCommand);
            }
        }
        RelayCommand _NextCommand;

        /// <summary>
        /// A failed check leaves the index as it is but raises its change anyway, so a bound view
        /// re-reads the stored index.
        /// </summary>
        private void NextCommandExecute()
        {
            if (!NextCommandCanExecute())
            {
                RaisePropertyChanged(() => SelectedTabIndex);
                return;
            }

            // Example: from tab 0 with no client errors this moves to tab 1.
            this.SelectedTabIndex += 1;

        }

        /// <summary>
        /// Not a pure test: it calls the server synchronously and replaces Client and both lists
        /// before reading the client's error flag. Only client errors block moving forward.
        /// </summary>
        private bool NextCommandCanExecute()
        {         
            this.CheckClientErrors();
            return !this.Client.HasErrors;
        }

        public RelayCommand PreviousCommand
        {
            get
            {
                return _PreviousCommand;
            }

            set
            {
                if (Equals(value, this.PreviousCommand)) return;
                _PreviousCommand = value;
                RaisePropertyChanged(() => PreviousCommand);
            }
        }
        RelayCommand _PreviousCommand;

        /// <summary>
        /// Also calls the server and replaces local state; moving back is blocked by company or rep
        /// errors, not by client errors.
        /// </summary>
        private bool PreviousCommandCanExecute()
        {
            this.CheckClientErrors();
            return !((this.ClientCompanyList != null && this.ClientCompanyList.Where(v => v.ClientCompany.HasErrors).Any()) || (this.ClientCompanyRepList != null && this.ClientCompanyRepList.Where(v => v.ClientCompanyRep.HasErrors).Any()));
        }

        private void PreviousCommandExecute()
        {
            if (!PreviousCommandCanExecute())
            {
                RaisePropertyChanged(() => SelectedTabIndex);
                return;
            }

            // The index never goes below 0: from tab 1 it becomes 0, and on tab 0 it stays put
            // after the notification.
            RaisePropertyChanged(() => SelectedTabIndex);
            if (this.SelectedTabIndex > 0)
                this.SelectedTabIndex -= 1;
        }


        /// <summary>
        /// Reads Client.AgentID when called, so Client must be set.
        /// </summary>
        void LoadCompanies()
        {
            var web = WebFactory.ReturnWebClient();
            web.DownloadStringCompleted += wc_Companies_DownloadStringCompleted;
            web.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveCompanies/?AgentID=" + this.Client.AgentID.ToString()));
        }

        private void wc_Companies_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            var web = (System.Net.WebClient)sender;
            web.DownloadStringCompleted -= wc_Companies_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Replaces the whole company lookup; an error goes to WebErrorHelper instead.
                Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }

        /// <summary>
        /// Disposes the ViewModel's objects.
        /// </summary>
        /// <param name="disposing">Determines whether it disposes objects.</param>
        protected override void DoDispose(bool disposing)
        {
            // Disposes the commands listed below and every view model in the current company and
            // rep lists; each of these commands is created by SetupCommands, so they are non-null
            // after construction.
            if (disposing == true)
            {
                ReportCommand.Dispose();
                SaveCommand.Dispose();
                SubmitCommand.Dispose();
                AddNewTestSubmissionCommand.Dispose();
                OpenEditPropertyWindowCommand.Dispose();
                OpenAddPropertyWindowCommand.Dispose();
                NextCommand.Dispose();
                PreviousCommand.Dispose();

                if (ClientCompanyRepList != null)
                {
                    foreach (var element in ClientCompanyRepList)
                    {
                        element.Dispose();
                    }
                }
                if (ClientCompanyList != null)
                {
                    foreach (var element in ClientCompanyList)
                    {
                        element.Dispose();
                    }
                }

            }
        }

    }
    #endregion Methods
}
