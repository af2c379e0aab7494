/*
 * Drives a WPF screen for viewing, editing and adding representatives under companies for one
 * agent ID. Construction loads the agent's active companies, choosing a company loads its
 * representative list, and choosing a representative loads an editable copy beside a separate
 * original copy. Every server call goes through a fresh WebClient from WebFactory whose completion
 * handler unhooks itself, stores the deserialized JSON or hands the error to WebErrorHelper, and
 * then disposes the client. The company and representative selection setters compare the two
 * copies and, when they differ, ask whether to save. On Yes, the requested selection is parked in
 * a pending field that the update completion applies only after the server reports no errors.
 * IsSaving prevents overlapping saves, and CloseSave with the CloseView event lets the owning view
 * close once edits are saved or declined.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Net;
using Newtonsoft.Json;
using RalreTra.ViewModels;
using System.Linq.Expressions;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Shared;
using ObvoTia.Helpers;
using System.ComponentModel;
using System.Threading;
using NorvoVio.Helpers;
using System.Resources;
using RalreTra.Controls;


namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Keeps three layers of state: the company list selection, the representative list selection,
    /// and the loaded Representative with its OrigRepresentative twin used for change detection.
    /// </summary>
    public  class RepresentativeViewModel: ViewModelBase
    {
        /// <summary>
        /// Fixed at construction; it filters the active-company lookup and is passed on to new
        /// representatives and to the add window.
        /// </summary>
        int AgentID;

        /// <summary>
        /// Wires all commands before starting the asynchronous company lookup, so the commands
        /// exist when the view binds; Companies stays null until that lookup completes.
        /// </summary>
        public RepresentativeViewModel(int AgentID
            )
            
        {
            this.AgentID = AgentID;
            SetupCommands();
            LoadLookups();
        }
        /// <summary>
        /// Chains to the agent constructor, so commands are set up and companies requested, then
        /// prepares a blank Representative tied to the given company and agent. OrigRepresentative
        /// is left null here, and CloseSave treats a RepID of zero or less as a new record, routing
        /// it to AddRepresentative.
        /// </summary>
        public RepresentativeViewModel(Company Company,
        int AgentID
            ):this(AgentID)
            
        {
            this.Representative = new Representative();
            this.Company = Company;
            this.Representative.CompanyID = Company.CompanyID;
            Representative.AgentID = this.AgentID;
        }

        /// <summary>
        /// The only lookup made at construction; representatives are fetched later, per selected
        /// company.
        /// </summary>
        private void LoadLookups()
        {
            LoadCompanies();
        }

        private void SetupCommands()
        {
            this.UpdateCommand = new RelayCommand(UpdateCommandExecute);
            this.AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            this.AddCommand = new RelayCommand(AddCommandExecute);
            this.RepICDCommand = new RelayCommand(RepICDCommandExecute);
            this.SetupCommand(() => this.RepErrorLogsCommand, RepErrorLogsCommandExecute);
            this.SetupCommand(() => this.RepMicroILogsCommand, RepMicroILogsCommandExecute);
        }
        public RelayCommand RepErrorLogsCommand { get; set; }

        /// <summary>
        /// Opens a non-modal log window for the selected list entry and shows only a message when
        /// nothing is selected. The paging values stay as {0} and {1} format placeholders in the
        /// address rather than being filled here.
        /// </summary>
        private void RepErrorLogsCommandExecute()
        { if (this.SelectedRepresentative == null)
          { MessageHelper.ShowMessage("Please select a Representative to view logs for");
              return;
          }
          LogViewerWindow logWindow = new LogViewerWindow();
          logWindow.LoadLogs("/api/ErrorLog/ReturnRepErrorLogs/?Repid=" + this.SelectedRepresentative.RepID.ToString() + "&pageNumber={0}&pageSize={1}");
          logWindow.Show();
          return;
        }
        public RelayCommand RepMicroILogsCommand { get; set; }
        /// <summary>
        /// Same flow as the error-log command but against the ICD endpoint; both key on
        /// SelectedRepresentative, the list entry, not on the loaded Representative.
        /// </summary>
        private void RepMicroILogsCommandExecute()
        {
            if (this.SelectedRepresentative == null)
            {
                MessageHelper.ShowMessage("Please select a Representative to view logs for");
                return;
            }
            LogViewerWindow logWindow = new LogViewerWindow();
            logWindow.LoadLogs("/api/ICD/ReturnRepMicroILogs/?Repid=" + this.SelectedRepresentative.RepID.ToString() + "&pageNumber={0}&pageSize={1}");
            logWindow.Show();
            return;
        }

        bool _IsSaving;
        /// <summary>
        /// Set true when an add or update request is sent and cleared first thing in its completion
        /// handler. UpdateRepresentative, AddRepresentative and CloseSave refuse to proceed while
        /// it is true, which keeps one save in flight at a time.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => this.IsSaving);
                }
            }
        }

        RelayCommand _RepICDCommand;
        public RelayCommand RepICDCommand
        {
            get
            {
                return _RepICDCommand;
            }
            set
            {
                _RepICDCommand = value;
                RaisePropertyChanged(() => this.RepICDCommand);
            }
        }

        private bool RepICDCommandCanExecute()
        {
            if (Representative == null)
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// Opens a modal window for the loaded representative's RepID; when nothing is loaded the
        /// command does nothing.
        /// </summary>
        private void RepICDCommandExecute()
        {
            if (Representative != null)
            {
                EditRepICDRecordWindow ICDwindow = new EditRepICDRecordWindow(Representative.RepID);
                ICDwindow.ShowDialog();
                return;
            }
        }


        RelayCommand _AddCommand;
        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => this.AddCommand);
            }
        }

        /// <summary>
        /// Adding is allowed only when the change comparison finds a difference between
        /// OrigRepresentative and Representative; otherwise the user gets a message instead of a
        /// request.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return HasChanges();
        }

        private void AddCommandExecute()
        {

            if (AddCommandCanExecute() == true)
            {
                AddRepresentative();
            }
            else
            {
                MessageBox.Show("No information entered");
            }


        }

        RelayCommand _AddNewWindowCommand;
        public RelayCommand AddNewWindowCommand
        {
            get
            {
                return _AddNewWindowCommand;
            }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => this.AddNewWindowCommand);
            }
        }

        /// <summary>
        /// Requires a selected company because the add window is built from it and the agent ID.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            if (AddNewWindowCommandCanExecute() == true)
            {
                // The add window makes its own view model holding a new representative. After the
                // modal window closes, LoadReps refreshes the list, which also clears the current
                // representative.
                AddRepresentativeWindow window = new AddRepresentativeWindow(this.SelectedCompany, AgentID);

                window.ShowDialog();
                LoadReps();
                return;
            }
            else
            {
                MessageBox.Show("Please select a company that the rep will be registered under");
                return;
            }
        }

        private bool AddNewWindowCommandCanExecute()
        {
            if (this.SelectedCompany == null)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Marks that a save was started from CloseSave; the update completion raises CloseView
        /// when it is set, and the update error branches and a Cancel answer in CloseSave clear it.
        /// </summary>
        bool _closeSave;


        /// <summary>
        /// Returns true when the view may close at once and false when it must stay open. While a
        /// save is running it refuses; with no changes, or when the user answers No, it allows
        /// closing. On Yes it starts an add when RepID is zero or less, otherwise an update, and
        /// returns false so the view waits for the update completion to close it through CloseView.
        /// Any other answer clears _closeSave and keeps the view open.
        /// </summary>
        public bool CloseSave()
        {
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // Set before prompting so that a Yes answer leads the update completion to close the
            // view.
            _closeSave = true;
            if (HasChanges() == false)
            {
                return true;
            }
            MessageBoxResult Result;
            Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true);


            
                if (Result == MessageBoxResult.No)
                {
                    return true;
                }



            if (Result == MessageBoxResult.Yes)
            {
                if (Representative.RepID <= 0)
                {
                    AddRepresentative();
                    return false;
                }
                else
                {
                    UpdateRepresentative();
                    return false;
                }
            }
            else
            {
                _closeSave = false;
                return false;
            }

        }


        /// <summary>
        /// Compares the copy kept from the last load or successful update with the edited copy; the
        /// selection setters, add, update and CloseSave all depend on this result.
        /// </summary>
        public bool HasChanges()
        {

            return ChangeTrackingHelper.HasChanges<Representative>(OrigRepresentative, Representative);

        }

        #region Properties
        RelayCommand _UpdateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => this.UpdateCommand);
            }
        }

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// Sends the update only when the change comparison finds a difference; otherwise it tells
        /// the user nothing changed.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute() == true)
            {
                UpdateRepresentative();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }

        /// <summary>
        /// Clears the loaded representative and its original before fetching, so no record from the
        /// previous company stays editable while the new list downloads. With no company selected,
        /// the list itself is cleared and no request is made.
        /// </summary>
        private void LoadReps()
        {
            this.OrigRepresentative = null;
            this.Representative = null;
            if (this.SelectedCompany == null)
            {
                this.Reps = null;
                return;
            }
            // The completion handler is attached before the request starts, so the result cannot
            // be missed.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(CompanyReps_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/CompanyRepresentatives/?CompanyId=" + this.SelectedCompany.CompanyID.ToString()));

        }

        /// <summary>
        /// Replaces the whole Reps collection with the server's list. On error the previous list
        /// stays, and the error goes to WebErrorHelper.
        /// </summary>
        void CompanyReps_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wcClosing = (WebClient)sender;
            // Removing with a new delegate instance works because delegate equality compares
            // target and method.
            wcClosing.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(CompanyReps_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                Reps = JsonConvert.DeserializeObject<RepresentativeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wcClosing.Dispose();

        }
        RepresentativeCollection _Reps;
        public RepresentativeCollection Reps
        {
            get
            {
                return
                    _Reps;
            }
            set
            {
                // The equality guard skips the notification when the same or an equal collection
                // is assigned.
                if (object.Equals(value, this.Reps) == false)
                {
                    _Reps = value;
                    RaisePropertyChanged(() => this.Reps);
                }
            }
        }

        /// <summary>
        /// Derived from the loaded Representative, not the list selection; the Representative
        /// setter raises its change notice.
        /// </summary>
        public bool RepSelected
        {
            get
            {
                if (this.Representative == null) return false;else return true;
            }
        }

        /// <summary>
        /// Derived from SelectedCompany, but its change notice is raised by the Company setter,
        /// which LoadCompany keeps in step with the selection.
        /// </summary>
        public bool CompanySelected
        {
            get
            {
                if (this.SelectedCompany == null) return false; else return true;
            }
        }

        Representative _Representative;
        public Representative Representative
        {
            get
            {
                return
                    _Representative;
            }
            set
            {
                if (object.Equals(value, this.Representative) == false)
                {
                    _Representative = value;
                    RaisePropertyChanged(() => this.Representative);
                    RaisePropertyChanged(() => this.RepSelected);
                }
            }
        }

        Representative _OrigRepresentative;
        /// <summary>
        /// A second, separately deserialized copy of the same server response that is never bound
        /// for editing, so it serves as the baseline for HasChanges. It is replaced after each load
        /// and after each error-free update.
        /// </summary>
        public Representative OrigRepresentative
        {
            get
            {
                return
                    _OrigRepresentative;
            }
            set
            {
                if (object.Equals(value, this.OrigRepresentative) == false)
                {
                    _OrigRepresentative = value;
                    RaisePropertyChanged(() => this.OrigRepresentative);

                }
            }
        }


         #region SelectedRepresentative in List

        /// <summary>
        /// Holds the list entry the user tried to move to while a Yes save is in flight; the update
        /// completion selects it after success and clears it on failure.
        /// </summary>
        Representative newRepselection;

        Representative _SelectedRepresentative;
        /// <summary>
        /// The setter guards unsaved edits. With no previous selection or no changes, it switches
        /// at once and loads the chosen representative. Otherwise it asks: No switches and drops
        /// the edits by reloading, Yes parks the new choice in newRepselection and saves the
        /// current record, and Cancel bounces the list back to the old entry. On Yes the backing
        /// field keeps the old entry until the save completes.
        /// </summary>
        public Representative SelectedRepresentative
        {
            get
            {
                return
                    _SelectedRepresentative;
            }
            set
            {
                if (object.Equals(value, this.SelectedRepresentative) == false)
                {
                    if (this.SelectedRepresentative == null || HasChanges() == false)
                    {
                        _SelectedRepresentative = value;
                        RaisePropertyChanged(() => this.SelectedRepresentative);
                        // The fetch is asynchronous, so Representative still holds the previous
                        // record until the download completes.
                        LoadRepresentative();
                    }
                    else
                    {
                        MessageBoxResult Result;
                        Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true);


                        if (Result == MessageBoxResult.No)
                        {
                            _SelectedRepresentative = value;
                            RaisePropertyChanged(() => this.SelectedRepresentative);
                            LoadRepresentative();

                        }



                        if (Result == MessageBoxResult.Yes)
                        {
                            newRepselection = value;

                            // Posts the current Representative, which is still the record edited
                            // before the attempted switch.
                            UpdateRepresentative();
                        }
             
                        if (Result == MessageBoxResult.Cancel)
                        {
                            ReselectRepresentative();
                        }
                    }


                }



            }

        }
        /// <summary>
        /// Raises a change to null and then, after a 125 millisecond sleep on a worker thread, back
        /// to the previous entry. It writes the backing field directly, so neither step prompts or
        /// reloads. The round trip makes a bound list control drop the item the user clicked and
        /// show the kept one again. RunWorkerCompleted runs on the starting thread's
        /// synchronization context, such as the WPF dispatcher.
        /// </summary>
        void ReselectRepresentative()
        {
            // Captured before the field is nulled; the completion lambda restores this value.
            Representative currRepresentative = this.SelectedRepresentative;
            _SelectedRepresentative = null;
            RaisePropertyChanged(() => this.SelectedRepresentative);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _SelectedRepresentative = currRepresentative;
                RaisePropertyChanged(() => this.SelectedRepresentative);
            };
            bw.RunWorkerAsync();
        }
        #endregion
        string _RepresentativeName;
        public string RepresentativeName
        {
            get
            {
                return _RepresentativeName;
            }
            set
            {
                if (object.Equals(value, this.RepresentativeName) == false)
                {
                    _RepresentativeName = value;
                    RaisePropertyChanged(() => this.RepresentativeName);

                }
            }
        }


    #endregion


        /// <summary>
        /// Does nothing without a list selection; otherwise it requests the full record by its
        /// RepID.
        /// </summary>
        private void LoadRepresentative()
        {


            if (this.SelectedRepresentative == null)
            {

                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(reps_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/representative/?repID=" + this.SelectedRepresentative.RepID.ToString()));
        }
        /// <summary>
        /// Deserializes the response twice so Representative and OrigRepresentative are separate
        /// objects, and edits bound to one leave the other intact for comparison.
        /// OrigRepresentative is assigned first, so when the Representative notice is raised the
        /// baseline already matches it.
        /// </summary>
        void reps_wc_DownloadStringCompleted(object sender,
        DownloadStringCompletedEventArgs e)
        {
            WebClient wcClosing = (WebClient)sender;
            wcClosing.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(reps_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                Representative temp = JsonConvert.DeserializeObject<Representative>(e.Result);
                OrigRepresentative = JsonConvert.DeserializeObject<Representative>(e.Result);
                Representative = temp;

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wcClosing.Dispose();

        }


        /// <summary>
        /// Requests only the companies the server returns as active for this agent; it is called
        /// once, from the constructor.
        /// </summary>
        private void LoadCompanies()
        {
                WebClient wc = WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);
                wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveCompanies/?AgentID=" + AgentID.ToString()));

        }
        /// <summary>
        /// Copies the list selection into Company, which raises CompanySelected, then reloads the
        /// representative list. A null selection clears Company and returns, leaving the current
        /// Reps in place.
        /// </summary>
        private void LoadCompany()
        {
            if (this.SelectedCompany == null)
            {
                Company = null;
                return;
            }
            this.Company = this.SelectedCompany;
            LoadReps();
        }

        /// <summary>
        /// Fills Companies from the response; on error the property keeps its previous value.
        /// </summary>
        void wc_Companies_DownloadStringCompleted(object sender,
        DownloadStringCompletedEventArgs e)
        {
            WebClient wcClosing = (WebClient)sender;
            wcClosing.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);

            if (e.Error == null)
            {
                this.Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wcClosing.Dispose();

        }



        CompanyCollection _Companies;
        public CompanyCollection Companies
        {
            get
            {
                return
                    _Companies;
            }
            set
            {
                if (object.Equals(value, this.Companies) == false)
                {
                    _Companies = value;
                    RaisePropertyChanged(() => this.Companies);
                }
            }
        }

        Company _Company;
        public Company Company
        {
            get
            {
                return
                    _Company;
            }
            set
            {
                if (object.Equals(value, this.Company) == false)
                {
                    _Company = value;
                    RaisePropertyChanged(() => this.Company);
                    RaisePropertyChanged(() => this.CompanySelected);
                }
            }
        }

        #region SelectedCompany in List

        /// <summary>
        /// Pending company choice kept while a Yes save is in flight; the update completion applies
        /// it after success and clears it on failure.
        /// </summary>
        Company newCompanySelection;


        Company _SelectedCompany;
        /// <summary>
        /// Mirrors the SelectedRepresentative guard for the company list. Switching companies
        /// reloads the representative list, so the prompt runs before unsaved edits would be lost.
        /// </summary>
        public Company SelectedCompany
        {
            get
            {
                return
                    _SelectedCompany;
            }
            set
            {
                if (object.Equals(value, this.SelectedCompany) == false)
                {
                    if (this.SelectedCompany == null || HasChanges() == false)
                    {
                        _SelectedCompany = value;
                        RaisePropertyChanged(() => this.SelectedCompany);
                        LoadCompany();
                    }
                    else
                    {
                        MessageBoxResult Result;
                        Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true);


                        if (Result == MessageBoxResult.No)
                        {
                            _SelectedCompany = value;
                            // Points the baseline at the edited object itself before LoadCompany,
                            // which then clears both through LoadReps.
                            OrigRepresentative = Representative;
                            RaisePropertyChanged(() => this.SelectedCompany);
                            LoadCompany();
                        }

      

                        // The company switch is held in newCompanySelection and applied only
                        // after a successful update.
                        if (Result == MessageBoxResult.Yes)
                        {
                            newCompanySelection = value;
                            UpdateRepresentative();
                        }
           
                        if (Result == MessageBoxResult.Cancel)
                        {
                            ReselectCompany();
                        }
                    }


                }



            }

        }
        /// <summary>
        /// Same null-then-restore bounce as ReselectRepresentative, applied to the company list.
        /// </summary>
        void ReselectCompany()
        {
            Company currCompany = this.SelectedCompany;
            _SelectedCompany = null;
            RaisePropertyChanged(() => this.SelectedCompany);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
            _SelectedCompany = currCompany;
            RaisePropertyChanged(() => this.SelectedCompany);
            };
            bw.RunWorkerAsync();
        }

        #endregion
        /// <summary>
        /// Posts the serialized Representative, or shows only a message while another save runs.
        /// IsSaving is set before the request, so a second trigger during the round trip is
        /// refused.
        /// </summary>
        private void UpdateRepresentative()
        {
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(Representative_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateRepresentative/"), JsonConvert.SerializeObject(this.Representative));

        }

        /// <summary>
        /// Stores whatever the server returns as Representative, even a record with HasErrors set.
        /// An error-free record becomes the new baseline, replaces the edited entry in Reps at the
        /// same index and becomes the list selection. Then any parked company or representative
        /// choice is applied, the view closes if CloseSave started this save, and a confirmation is
        /// shown. A HasErrors result or a transport error bounces both lists back and drops every
        /// pending choice.
        /// </summary>
        void Representative_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;

            WebClient wcClosing = (WebClient)sender;
            wcClosing.UploadStringCompleted -= new UploadStringCompletedEventHandler(Representative_wc_uploadStringCompleted);




            if (e.Error == null)
            {
                Representative returnedRep = JsonConvert.DeserializeObject<Representative>(e.Result);
                this.Representative = returnedRep;
                if(returnedRep != null)
                {
                    if (returnedRep.HasErrors == false)
                    {
                        // Three separate deserializations give the baseline, the list entry and
                        // the edited record distinct objects, so editing one never alters the
                        // others.
                        OrigRepresentative = JsonConvert.DeserializeObject<Representative>(e.Result);
                        // The position comes from the old SelectedRepresentative, so the refreshed
                        // entry takes the same place in the list.
                        int index = Reps.IndexOf(SelectedRepresentative);
                        Reps.RemoveAt(index);
                        Representative objNewRep = JsonConvert.DeserializeObject<Representative>(e.Result);
                        Reps.Insert(index, objNewRep);
                        // Goes through the setter, so it runs the change check against the
                        // refreshed baseline and, on a switch, reloads the entry from the server.
                        this.SelectedRepresentative = objNewRep;

                        // The pending company is applied before the pending representative; a
                        // company switch reloads Reps.
                        if (newCompanySelection != null)
                        {
                            SelectedCompany = newCompanySelection;
                            newCompanySelection = null;
                        }

                        if (newRepselection != null)
                        {
                            SelectedRepresentative = newRepselection;
                            newRepselection = null;
                        }
                        // CloseView is raised before the confirmation box is shown.
                        if (_closeSave == true)
                        {
                            CloseView(this, new EventArgs());
                        }
                        MessageBox.Show("Representative Updated");
                    }
                    else
                    {
                        
                        // Both bounces run even when no switch was requested, which redisplays the
                        // current selections.
                        ReselectCompany();
                        ReselectRepresentative();

                        _closeSave = false;
                        newCompanySelection = null;
                        newRepselection = null;
                    }
                }



            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectCompany();
                ReselectRepresentative();
                _closeSave = false;
                newCompanySelection = null;
                newRepselection = null;
            }
            wcClosing.Dispose();

        }

        public event EventHandler CloseView;

        /// <summary>
        /// Same guard and request pattern as UpdateRepresentative, posting to the add endpoint.
        /// </summary>
        private void AddRepresentative()
        {

            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addRepresentative_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addRepresentative/"), JsonConvert.SerializeObject(this.Representative));


        }

        /// <summary>
        /// Puts the server's returned record into Representative and raises RepresentativeAdded
        /// only when it came back without errors. Unlike the update path, it does not touch
        /// OrigRepresentative, Reps or the pending selections.
        /// </summary>
        void addRepresentative_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {

            IsSaving = false;
            WebClient wcClosing = (WebClient)sender;
            wcClosing.UploadStringCompleted -= new UploadStringCompletedEventHandler(addRepresentative_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                Representative temp = JsonConvert.DeserializeObject<Representative>(e.Result);
                this.Representative = temp;
                if (this.Representative != null && this.Representative.HasErrors == false)
                {
                    // The check is needed because no handler may be attached.
                    if (this.RepresentativeAdded != null)
                    {
                        this.RepresentativeAdded(this, new EventArgs());
                    }
                }

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wcClosing.Dispose();

        }
        public event EventHandler RepresentativeAdded;

        #region IDisposable Support

        /// <summary>
        /// Disposes the update, add and add-window commands when disposing is true and does nothing
        /// otherwise.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // dispose managed state (managed objects).
                this.UpdateCommand.Dispose();
                this.AddCommand.Dispose();
                this.AddNewWindowCommand.Dispose();
             

            }
        }
        #endregion

      
    }


}
