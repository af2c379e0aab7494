/*
 * Drives a WPF screen for viewing and editing the rates of sample types for one agent, fetching
 * and saving data through a web API with asynchronous WebClient calls. Construction starts loading
 * the sample-type list. Choosing a SelectedSampleType fetches that type's rate list, and choosing
 * a SelectedSampleTypeRate fetches one rate into two separately deserialized copies:
 * OrigSampleTypeRate as the baseline and SampleTypeRate for editing, and HasChanges compares the
 * two. Add and update post SampleTypeRate as JSON, and IsSaving lets only one save run at a time.
 * Selection changes and CloseSave ask whether to save unsaved edits, and they hold the pending
 * choice or close request until the update reply arrives.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;
using RalreTra.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ObvoTia;
using ObvoTia.Helpers;
using NorvoVio.Helpers;

namespace NorvoVio.ViewModels
{
    public class SampleTypeRateViewModel : ViewModelBase
    {

        /// <summary>
        /// Agent the screen works for; it goes into the rate-list query string and into each new
        /// rate built by the second constructor.
        /// </summary>
        int AgentID;

        public SampleTypeRateViewModel(int AgentID)
        {
            this.AgentID = AgentID;

            // Commands are created before the lookups start, so bindings find them at once;
            // LoadLookups returns immediately because the sample-type request completes later.
            SetupCommands();
            LoadLookups();

        }

        /// <summary>
        /// Starts an add: the chained constructor runs first, which also begins loading sample
        /// types. It then builds a fresh rate tied to the given type and agent, leaving
        /// OrigSampleTypeRate null, so HasChanges compares a null baseline with the new rate.
        /// </summary>
        public SampleTypeRateViewModel(SampleType SampleType, int AgentID)
            : this(AgentID)
        {
            
            SampleTypeRate = new SampleTypeRate();
            this.SampleType = SampleType;
            // The rate carries the type's id and the agent's id; these two keys are what identify
            // its owner when AddSampleTypeRate posts it.
            SampleTypeRate.SampleTypeID = SampleType.SampleTypeID;
            SampleTypeRate.AgentID = AgentID;
        }

        private void LoadLookups()
        {
            LoadSampleTypes();
        }

        private void SetupCommands()
        {
            this.UpdateCommand = new RelayCommand(UpdateCommandExecute);
            this.AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            this.AddCommand = new RelayCommand(AddCommandExecute);
         
        }


        #region isSaving
        /// <summary>
        /// Boolean is Saving variable
        /// </summary>
        private bool _IsSaving;

        /// <summary>
        /// Sets and gets the IsSaving property.
        /// </summary>
        public bool IsSaving
        {
            get
            {

                return _IsSaving;
            }


            set
            {
                // Returning early on an unchanged value keeps PropertyChanged from firing when a
                // save start or end reassigns the same state.
                if (value == this.IsSaving)
                {
                    return;
                }
                _IsSaving = value;
                RaisePropertyChanged(() => IsSaving);
            }
        }
        #endregion


        #region Add Command

        /// <summary>
        /// Sets and gets the AddCommand property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>

        private RelayCommand _AddCommand;
        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Adding is allowed only when the edited rate differs from its baseline, which is the same
        /// test the update path uses.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// Executes the AddCommand command.
        /// save to db
        /// </summary>
        private void AddCommandExecute()
        {
            // The check runs when the command executes, so an unchanged rate produces a message
            // instead of a post.
            if (AddCommandCanExecute())
            {
                AddSampleTypeRate();
            }
            else
            {
                MessageBox.Show("Information not entered");
            }
        }
        #endregion

        #region AddNewWindowCommand

        /// <summary>
        /// Set only when the user chooses to save while closing; the success handlers of add and
        /// update read it to raise CloseView after the reply arrives.
        /// </summary>
        private bool _closeSave;


        /// <summary>
        /// Sets and gets the AddNewWindowCommand property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>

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
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        /// <summary>
        /// Executes the AddNewWindowCommand command.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            if (AddNewWindowCommandCanExecute())
            {
                // The dialog makes its own view model holding a new rate, so its edits and
                // commands do not act on this list's state.
                AddSampleTypeRateWindow frm = new AddSampleTypeRateWindow(SelectedSampleType, AgentID);

                // ShowDialog blocks until the dialog closes. The rate list is then fetched again
                // so a rate added in the dialog appears; that reload also clears the rate being
                // edited here.
                frm.ShowDialog();
                LoadSampleTypeRates();
            }
            else
            {
                MessageBox.Show("Please select a sample type.");
            }
        }

        /// <summary>
        /// Check if AddNewWindowCommand can be executed.
        /// </summary>
        /// 
        private bool AddNewWindowCommandCanExecute()
        {
            // A new rate needs a sample type to belong to, so with nothing selected the dialog is
            // not opened.
            if (SelectedSampleType == null)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region CloseSave

        /// <summary>
        /// Returns true when the view may close right away: no save is running and there are no
        /// changes, or the user declined to save. Choosing Yes starts a save and returns false; the
        /// view is closed later through CloseView if that save succeeds. Any other prompt result
        /// also returns false and keeps the view open.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            if (!HasChanges())
                return true;
            else
            {
                MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                if (Result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (Result == MessageBoxResult.Yes)
                {
                    _closeSave = true;
                    // A rate id of zero or less marks a rate with no stored record yet, so it is
                    // added; otherwise the existing record is updated.
                    if (SampleTypeRate.SampleTypeRateId <= 0)
                    {
                        AddSampleTypeRate();
                    }
                    else
                    {
                        UpdateSampleTypeRate();
                    }
                   
                    return false;
                }
            }
            return false;            
        }


        public bool HasChanges()
        {
            // Which fields count as changes is decided by ChangeTrackingHelper; this only passes
            // the baseline copy and the edited copy.
            return ChangeTrackingHelper.HasChanges<SampleTypeRate>(OrigSampleTypeRate, SampleTypeRate);
        }
        #endregion

        #region UpdateCommand

        /// <summary>
        /// Sets and gets the UpdateCommand property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>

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
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        /// <summary>
        /// Executes the UpdateCommand command.
        /// </summary>
        private void UpdateCommandExecute()
        {
            // As with adding, an unchanged rate is reported to the user instead of being sent.
            if (UpdateCommandCanExecute())
            {
                UpdateSampleTypeRate();
            }
            else
            {
                MessageBox.Show("Changes were not detected");
            }
        }

        /// <summary>
        /// Check if UpdateCommand can be executed.
        /// </summary>
        /// 
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }
        #endregion


        #region SampleTypeRates
        private SampleTypeRateCollection _SampleTypeRates;


        /// <summary>
        /// Both copies of the current rate are cleared first, so an edit from the previous sample
        /// type cannot be shown or saved against the new one. With no type selected, the list
        /// itself is cleared and no request is made.
        /// </summary>
        private void LoadSampleTypeRates()
        {
            OrigSampleTypeRate = null;
            SampleTypeRate = null;
            if (SelectedSampleType == null)
            {
                SampleTypeRates = null;
                return;
            }
            
           
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += loadSampleTypeRates_wc_DownloadStringCompleted;
            // For example, SampleTypeID 7 and AgentID 3 request
            // ".../SampleTypeRatesBySTID/?SampleTypeID=7&AgentID=3".
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypeRatesBySTID/?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString() + "&AgentID=" + AgentID.ToString()));

        }

        private void loadSampleTypeRates_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Each WebClient serves one request: the handler is detached and the client disposed
            // here, so a later request never reaches this handler twice.
            wc.DownloadStringCompleted -= loadSampleTypeRates_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // On success the whole list is replaced by the deserialized reply; on failure the
                // old list stays and the error is handed to WebErrorHelper.
                SampleTypeRates = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRateCollection>(e.Result);

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        /// <summary>
        /// Sets and gets the SampleTypeRates property.
        /// </summary>
        public SampleTypeRateCollection SampleTypeRates
        {
            get
            {
                return _SampleTypeRates;
            }
            set
            {
                if (object.Equals(value, this.SampleTypeRates))
                {
                    return;
                }
                _SampleTypeRates = value;
                RaisePropertyChanged(() => SampleTypeRates);
            }
        }

        /// <summary>
        /// This Property is convenient in the Xaml for controlling Enabled
        /// bindings.  If its true, a SampleTypeRate is loaded.
        /// Each property change raising events is more complicated, because we
        /// have to load and monitor 2 SampleTypeRate objects simultaneously
        /// in order to detect changes.
        /// </summary>
        public bool SampleTypeRateSelected
        {
            // Computed from SampleTypeRate and never stored, which is why the SampleTypeRate
            // setter raises a change for this property too.
            get { return (this.SampleTypeRate != null); }
        }

        /// <summary>
        /// Sets and gets the SampleTypeRate property.
        /// </summary>
        private SampleTypeRate _SampleTypeRate;
        public SampleTypeRate SampleTypeRate
        {
            get
            {
                return _SampleTypeRate;
            }
            set
            {
                if (object.Equals(value, this.SampleTypeRate))
                {
                    return;
                }
                _SampleTypeRate = value;
                RaisePropertyChanged(() => SampleTypeRate);
                // The second notification keeps bindings on SampleTypeRateSelected in step,
                // because that property has no setter of its own.
                RaisePropertyChanged(() => SampleTypeRateSelected);
            }
        }


        /// <summary>
        /// Sets and gets the OrigSampleTypeRate property.
        /// </summary>
        private SampleTypeRate _OrigSampleTypeRate;
        /// <summary>
        /// Baseline used by HasChanges. It must be a separate object from SampleTypeRate; otherwise
        /// edits would change both and no change would ever be detected.
        /// </summary>
        public SampleTypeRate OrigSampleTypeRate
        {
            get
            {

                return _OrigSampleTypeRate;
            }


            set
            {
                if (object.Equals(value, this.OrigSampleTypeRate))
                {
                    return;
                }
                _OrigSampleTypeRate = value;
                RaisePropertyChanged(() => OrigSampleTypeRate);

            }
        }

        /// <summary>
        /// Rate chosen while unsaved edits existed and the user asked to save; the update reply
        /// applies it after a successful save, and a failed save discards it.
        /// </summary>
        private SampleTypeRate newSampleTypeRateselection;
        
        /// <summary>
        /// Sets and gets the SelectedSampleTypeRate property.
        /// </summary>


        private SampleTypeRate _SelectedSampleTypeRate;

        public SampleTypeRate SelectedSampleTypeRate
        {
            get
            {
                return _SelectedSampleTypeRate;
            }
            set
            {
                if (object.Equals(value, this.SelectedSampleTypeRate))
                {
                    return;
                }
                
                // The switch goes ahead without a prompt when nothing was selected before or the
                // current rate has no unsaved edits, and the new rate is then fetched.
                if (SelectedSampleTypeRate == null || HasChanges() == false)
                {
                    _SelectedSampleTypeRate = value;
                    RaisePropertyChanged(() => SelectedSampleTypeRate);
                    LoadSampleTypeRate();
                }
                else
                {
                    MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                    if (Result == MessageBoxResult.No)
                    {
                       
                        _SelectedSampleTypeRate = value;
                        RaisePropertyChanged(() => SelectedSampleTypeRate);
                        LoadSampleTypeRate();
                    }
                    else if (Result == MessageBoxResult.Yes)
                    {
                        // The new selection is not applied yet; it is parked and the save starts,
                        // and the update reply selects it only if the save succeeds.
                        newSampleTypeRateselection = value;

                        UpdateSampleTypeRate();
                    }
                    else if (Result == MessageBoxResult.Cancel)
                    { 
                        // Cancel keeps the old rate by making the selection flash back to it.
                        ReselectSampleTypeRate();
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection, then restores the same item about 125 ms later. The two separate
        /// notifications make a bound list control, which has already moved to the new item, see a
        /// change back to the old one. RunWorkerCompleted is raised on the thread that started the
        /// worker, so the restore happens on the UI thread when called from there.
        /// </summary>
        private void ReselectSampleTypeRate()
        {

            SampleTypeRate currSampleTypeRate = SelectedSampleTypeRate;

            _SelectedSampleTypeRate = null;
            RaisePropertyChanged(() => SelectedSampleTypeRate);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => System.Threading.Thread.Sleep(125);
            worker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedSampleTypeRate = currSampleTypeRate;

                RaisePropertyChanged(() => SelectedSampleTypeRate);
            };
            worker.RunWorkerAsync();
        }

        private string _Rate;

        /// <summary>
        /// Rate, From and To are plain text properties that raise PropertyChanged only when their
        /// value actually changes.
        /// </summary>
        public string Rate
        {
            get
            {
                return _Rate;
            }


            set
            {
                if (value == this.Rate)
                {
                    return;
                }
                _Rate = value;
                RaisePropertyChanged(() => Rate);
            }
        }

        private string _From;

        public string From
        {
            get
            {
                return _From;
            }


            set
            {
                if (value == this.From)
                {
                    return;
                }
                _From = value;
                RaisePropertyChanged(() => From);
            }
        }

        private string _To;

        public string To
        {
            get
            {
                return _To;
            }


            set
            {
                if (value == this.To)
                {
                    return;
                }
                _To = value;
                RaisePropertyChanged(() => To);
            }
        }

        /// <summary>
        /// Does nothing when the selection is cleared. Otherwise it fetches the selected rate by
        /// id, and the reply replaces both the baseline and the edited copy.
        /// </summary>
        private void LoadSampleTypeRate()
        {
            if (SelectedSampleTypeRate == null)
            {
                return;
            }

           
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SampleTypeRates_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypeRate/?sampleTyperateId=" + SelectedSampleTypeRate.SampleTypeRateId.ToString()));
           
        }

        private void SampleTypeRates_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SampleTypeRates_wc_DownloadStringCompleted;;
            if (e.Error == null)
            {
                // The reply is deserialized twice so that baseline and edit are two independent
                // objects holding the same values, and HasChanges starts out false.
                SampleTypeRate newSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);

                OrigSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);
                // The baseline is assigned before the edited copy, so when SampleTypeRate raises
                // its change, bindings already see a matching baseline.
                SampleTypeRate = newSampleTypeRate;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }        
        #endregion

        #region SampleTypes

        private SampleTypeCollection _SampleTypes;

       
        private void LoadSampleTypes()
        {

            // Runs once from the constructor; the reply fills SampleTypes, which the selector of
            // sample types binds to.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_SampleTypes_DownloadStringCompleted;;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypes/"));
           
        }

        /// <summary>
        /// Copies the selected type into SampleType, or clears SampleType when nothing is selected.
        /// </summary>
        private void LoadSampleType()
        {
            if (SelectedSampleType == null)
            {
                SampleType = null;
                return;
            }

            SampleType = SelectedSampleType;
        }

        private void wc_SampleTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SampleTypes_DownloadStringCompleted;;

            if (e.Error == null)
            {

                SampleTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        /// <summary>
        /// Sets and gets the SampleTypes property.
        /// </summary>
        public SampleTypeCollection SampleTypes
        {
            get
            {
                return _SampleTypes;
            }
            set
            {
                if (object.Equals(value, this.SampleTypes))
                {
                    return;
                }
                _SampleTypes = value;
                RaisePropertyChanged(() => SampleTypes);
            }
        }

        /// <summary>
        /// Sets and gets the SampleType property.
        /// </summary>
        private SampleType _SampleType;
        public SampleType SampleType
        {
            get
            {
                return _SampleType;
            }
            set
            {
                if (object.Equals(value, this.SampleType))
                {
                    return;
                }
                _SampleType = value;
                RaisePropertyChanged(() => SampleType);
            }
        }


        /// <summary>
        /// Sample type chosen while unsaved edits existed and the user asked to save; it is applied
        /// by the update reply on success and cleared on failure.
        /// </summary>
        private SampleType newSampleTypeselection;
        
        /// <summary>
        /// Sets and gets the SelectedSampleType property.
        /// </summary>
        private SampleType _SelectedSampleType;
        public SampleType SelectedSampleType
        {
            get
            {
                return _SelectedSampleType;
            }
            set
            {
                if (object.Equals(value, this.SelectedSampleType))
                {
                    return;
                }

                // Same rule as for rate selection: with no prior type or no unsaved edits, the
                // type switches and its rate list is fetched.
                if (SelectedSampleType == null || HasChanges() == false)
                {
                    _SelectedSampleType = value;
                    RaisePropertyChanged(() => SelectedSampleType);
                    LoadSampleTypeRates();
                    
                }
                else
                {
                    MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                    if (Result == MessageBoxResult.No)
                    {

                        _SelectedSampleType = value;
                        // Pointing the baseline at the edited object makes the two equal, so the
                        // declined edits no longer count as changes while the new type loads;
                        // LoadSampleTypeRates then clears both anyway.
                        OrigSampleTypeRate = SampleTypeRate;
                        RaisePropertyChanged(() => SelectedSampleType);
                        LoadSampleType();
                        LoadSampleTypeRates();
                    }
                    else if (Result == MessageBoxResult.Yes)
                    {
                        newSampleTypeselection = value;

                        // As with rate selection, the new type is held until the save succeeds.
                        UpdateSampleTypeRate();
                    }
                    else if (Result == MessageBoxResult.Cancel)
                    {
                        ReselectSampleType();
                    }
                }
            }
        }

        /// <summary>
        /// Same clear-then-restore step as ReselectSampleTypeRate, applied to the sample-type
        /// selection.
        /// </summary>
        private void ReselectSampleType()
        {

            SampleType currSampleType = SelectedSampleType;

            _SelectedSampleType = null;
            RaisePropertyChanged(() => SelectedSampleType);

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, e) => System.Threading.Thread.Sleep(125);
            worker.RunWorkerCompleted += (s, e) =>
            {
                _SelectedSampleType = currSampleType;
                RaisePropertyChanged(() => SelectedSampleType);
            };
            worker.RunWorkerAsync();
        }
        #endregion




        #region UpdateSampleTypeRate
        private void UpdateSampleTypeRate()
        {
            // Only one save may be in flight; a second request while IsSaving is true shows a
            // message and sends nothing.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += SampleTypeRate_wc_uploadStringCompleted;
            // The whole edited rate is posted as JSON; the reply is read as the saved rate, with
            // HasErrors reporting a rejected save.
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateSampleTypeRate/"), Newtonsoft.Json.JsonConvert.SerializeObject(SampleTypeRate));


        }


        void SampleTypeRate_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // IsSaving is cleared first so that every outcome below, success or error, allows
            // another save.
            IsSaving = false;
            WebClient wc = (WebClient)sender;

            wc.UploadStringCompleted -= SampleTypeRate_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                SampleTypeRate newSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);
                // The reply becomes the edited copy even when it has errors, so whatever error
                // details the rate carries reach the bindings.
                SampleTypeRate = newSampleTypeRate;
                if (newSampleTypeRate != null)
                {
                    if (!newSampleTypeRate.HasErrors)
                    {

                        OrigSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);

                        // This step expects SelectedSampleTypeRate to be an item of
                        // SampleTypeRates. That list entry is swapped for a third copy of the
                        // reply, so the list, the baseline and the edit are all separate objects.
                        int index = SampleTypeRates.IndexOf(SelectedSampleTypeRate);

                        SampleTypeRates.RemoveAt(index);
                        SampleTypeRate nSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);
                        
                        SampleTypeRates.Insert(index, nSampleTypeRate); 
                        // Going through the setter runs its change check against the baseline that
                        // was just reset from this same reply, and then fetches the rate again.
                        SelectedSampleTypeRate = nSampleTypeRate;

                        // Pending choices made during the save prompt are applied only now, after
                        // the save has succeeded; each is cleared so it is applied once.
                        if (newSampleTypeselection != null)
                        {
                            SelectedSampleType = newSampleTypeselection;
                            newSampleTypeselection = null;
                        }
                        if (newSampleTypeRateselection != null)
                        {
                            SelectedSampleTypeRate = newSampleTypeRateselection;
                            newSampleTypeRateselection = null;
                        }
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                        MessageBox.Show("Rate Updated");
                    }
                    else
                    {
                        // On a rejected save the selections flash back to their current values,
                        // and the parked close request and pending choices are dropped so a later
                        // save does not act on them.
                        ReselectSampleType();
                        ReselectSampleTypeRate();
                        _closeSave = false;
                        newSampleTypeselection = null;
                        newSampleTypeRateselection = null;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // A transport failure is handled like a rejected save once the error has been
                // reported.
                ReselectSampleType();
                ReselectSampleTypeRate();
                _closeSave = false;
                newSampleTypeselection = null;
                newSampleTypeRateselection = null;
            }

            wc.Dispose();
        }
        #endregion



        #region AddSampleTypeRate


        /// <summary>
        /// Raised after a save that was started from CloseSave succeeds; the owner of the view is
        /// expected to close it.
        /// </summary>
        public event EventHandler CloseView;
        private void AddSampleTypeRate()
        {
            // The add path shares IsSaving with the update path, so an add and an update can never
            // run at the same time.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();

            wc.UploadStringCompleted += addSampleTypeRate_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addSampleTypeRate/"), Newtonsoft.Json.JsonConvert.SerializeObject(SampleTypeRate));
           
            
        }


        void addSampleTypeRate_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;


            wc.UploadStringCompleted -= addSampleTypeRate_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                SampleTypeRate newSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);
                // As in the update reply, the returned rate is shown even when it has errors; only
                // an error-free reply resets the baseline and raises the events.
                SampleTypeRate = newSampleTypeRate;
                if (SampleTypeRate != null && !SampleTypeRate.HasErrors)
                {
                    OrigSampleTypeRate = Newtonsoft.Json.JsonConvert.DeserializeObject<SampleTypeRate>(e.Result);
                    // The rate list is not changed here; SampleTypeRateAdded lets the owner react,
                    // as the list screen does by reloading after its dialog closes.
                    if (SampleTypeRateAdded != null)
                    {
                        SampleTypeRateAdded(this, EventArgs.Empty);
                    }
                    if (_closeSave)
                    {
                        CloseView(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                // After an add fails, _closeSave keeps its value, so a later successful add or
                // update in the same view still closes it.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// This event is raised when a SampleTypeRate is successfully added to the database.
        /// </summary>
        public event EventHandler SampleTypeRateAdded;
        #endregion





        #region Dispose

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {

                // The three commands are created in SetupCommands during construction, so they
                // exist whenever disposal runs.
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();

            }

        }
        #endregion
    }
}
