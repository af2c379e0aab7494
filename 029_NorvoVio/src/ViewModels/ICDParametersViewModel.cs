/*
 * Backs an editing view for one ICDParameter record and four lists of manual focus heights (staff
 * live, client live, staff test, client test). The constructor starts an asynchronous download,
 * and its completion handler fills a working copy and a separate baseline copy of the record and
 * of each list. HasChanges compares each working copy with its baseline. The remove commands
 * delete the selected item from one working list. UpdateICDParameters writes the lists back into
 * the record as JSON and uploads it, and the upload handler resets the baselines from the server
 * reply. IsSaving blocks a second save while an upload is pending, and _closeSave lets a save
 * started by CloseSave raise CloseView once it succeeds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using ValvaRex.Validation;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Linq;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Derives from ViewModelBase, which supplies RaisePropertyChanged and the DoDispose hook
    /// overridden at the end of this class.
    /// </summary>
    public class ICDParametersViewModel : ViewModelBase
    {

        /// <summary>
        /// True from the moment an upload starts until its completion handler finishes. Both
        /// UpdateICDParameters and CloseSave refuse to start another save while it is set.
        /// </summary>
        private bool _IsSaving;
        /// <summary>
        /// Set by CloseSave when the user answers Yes. The upload handler reads and clears it, and
        /// raises CloseView only when it is set and the save succeeded without errors.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;
        private RelayCommand _RemoveStaffLiveCommand;
        private RelayCommand _RemoveStaffTestCommand;
        private RelayCommand _RemoveClientLiveCommand;
        private RelayCommand _RemoveClientTestCommand;
        /// <summary>
        /// Working copy that is edited through the view and sent on save.
        /// </summary>
        private ICDParameter _iCDParameters;
        /// <summary>
        /// Baseline deserialized separately from the same server JSON, so edits to the working copy
        /// never reach it. HasChanges compares the two.
        /// </summary>
        private ICDParameter _origICDParameters;
        /// <summary>
        /// Working list exposed to the view. The matching original field holds a separately built
        /// collection that serves as the change baseline.
        /// </summary>
        private ObservableCollection<IntegerValue> _StaffLiveManualFocusHeights;
        private ObservableCollection<IntegerValue> _originalStaffLiveManualFocusHeights;
        /// <summary>
        /// Typed as object because it holds the view's selection. The remove command casts it to
        /// IntegerValue, so it must hold an IntegerValue or null.
        /// </summary>
        private object _SelectedStaffLiveHeight;
        private ObservableCollection<IntegerValue> _clientLiveManualFocusHeights;
        private ObservableCollection<IntegerValue> _originalClientLiveManualFocusHeights;
        private object _SelectedClientLiveHeight;
        private ObservableCollection<IntegerValue> _StaffTestManualFocusHeights;
        private ObservableCollection<IntegerValue> _originalStaffTestManualFocusHeights;
        private object _SelectedStaffTestHeight;
        private ObservableCollection<IntegerValue> _clientTestManualFocusHeights;
        private ObservableCollection<IntegerValue> _originalClientTestManualFocusHeights;
        private object _SelectedClientTestHeight;
        /// <summary>
        /// Raised only after a save begun from CloseSave succeeds. It is invoked without a null
        /// check, so a handler must be attached before such a save.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// LoadLookups only starts the request and returns, so the record and all height lists stay
        /// null until ICDParameters_wc_DownloadStringCompleted runs.
        /// </summary>
        public ICDParametersViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        #region Setup
        /// <summary>
        /// Each command gets only an execute delegate. The matching CanExecute check is called
        /// inside each Execute method, which shows a message instead of acting when the check
        /// fails.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            RemoveStaffLiveCommand = new RelayCommand(RemoveStaffLiveCommandExecute);
            RemoveClientLiveCommand = new RelayCommand(RemoveClientLiveCommandExecute);
            RemoveStaffTestCommand = new RelayCommand(RemoveStaffTestCommandExecute);
            RemoveClientTestCommand = new RelayCommand(RemoveClientTestCommandExecute);
        }

        #endregion


        #region Properties

        /// <summary>
        /// The setter raises a change notification only when the value actually flips.
        /// </summary>
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }


        /// <summary>
        /// Returns whether the view may close now. With no edits it returns true. With edits and
        /// the answer No, it returns true and the edits are dropped. With Yes, it starts a save and
        /// returns false, leaving the close to CloseView. Any other answer, or a save already
        /// running, returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            if (HasChanges())
            {
                // Only Yes and No are handled explicitly; every other result of the prompt falls
                // through to return false.
                MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                if (result == MessageBoxResult.Yes)
                {
                    // Set only for this save, so that a save started from here is treated as a
                    // close request.
                    _closeSave = true;
                    // The save runs asynchronously, so this method returns false before the save's
                    // outcome is known.
                    UpdateICDParameters();
                }
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Ors five comparisons, the record and the four height lists, each passed as original then
        /// current. Evaluation stops at the first pair that reports a change.
        /// </summary>
        public bool HasChanges()
        {
            return (ChangeTrackingHelper.HasChanges(OrigICDParameters, ICDParameters) || ChangeTrackingHelper.HasChanges(OriginalStaffLiveManualFocusHeights, StaffLiveManualFocusHeights)
            || ChangeTrackingHelper.HasChanges(OriginalClientLiveManualFocusHeights, ClientLiveManualFocusHeights) || ChangeTrackingHelper.HasChanges(OriginalStaffTestManualFocusHeights, StaffTestManualFocusHeights)
            || ChangeTrackingHelper.HasChanges(OriginalClientTestManualFocusHeights, ClientTestManualFocusHeights));
        }



        #region Update Command
        public RelayCommand UpdateCommand
        {
            get { return _UpdateCommand; }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        /// <summary>
        /// Saving is allowed only when some pair differs, so an unchanged view never uploads.
        /// </summary>
        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// Because the command carries no CanExecute delegate, this check is what stops an upload
        /// without changes.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateICDParameters();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }

        #endregion


        #region RemoveStaffLiveCommand
        public RelayCommand RemoveStaffLiveCommand
        {
            get { return _RemoveStaffLiveCommand; }
            set
            {
                _RemoveStaffLiveCommand = value;
                RaisePropertyChanged(() => RemoveStaffLiveCommand);
            }
        }

        /// <summary>
        /// The selection is null when nothing is picked in the view. This null test is the only
        /// guard before the cast in the removal.
        /// </summary>
        private bool RemoveStaffLiveCommandCanExecute()
        {
            return (SelectedStaffLiveHeight != null);
        }

        private void RemoveStaffLiveCommandExecute()
        {
            if (RemoveStaffLiveCommandCanExecute())
            {
                RemoveStaffLiveSelectedManualHeight();
            }
            else
            {
                MessageBox.Show("Please select a Staff Live manual height to Remove.");
            }
        }

        /// <summary>
        /// The cast throws if the selection holds anything other than an IntegerValue. Removing an
        /// item the list does not contain leaves the list unchanged. Only the working list changes,
        /// so HasChanges sees the removal against the baseline.
        /// </summary>
        private void RemoveStaffLiveSelectedManualHeight()
        {
            StaffLiveManualFocusHeights.Remove((IntegerValue)(SelectedStaffLiveHeight));
        }
        #endregion



        #region RemoveStaffTestCommand
        public RelayCommand RemoveStaffTestCommand
        {
            get { return _RemoveStaffTestCommand; }
            set
            {
                _RemoveStaffTestCommand = value;
                RaisePropertyChanged(() => RemoveStaffTestCommand);
            }
        }

        private bool RemoveStaffTestCommandCanExecute()
        {
            return (SelectedStaffTestHeight != null);
        }

        private void RemoveStaffTestCommandExecute()
        {
            if (RemoveStaffTestCommandCanExecute())
            {
                RemoveStaffTestSelectedManualHeight();
            }
            else
            {
                MessageBox.Show("Please select a manual height to remove.");
            }
        }

        /// <summary>
        /// Same rule as the Staff Live removal, applied to the staff test list.
        /// </summary>
        private void RemoveStaffTestSelectedManualHeight()
        {
            StaffTestManualFocusHeights.Remove((IntegerValue)(SelectedStaffTestHeight));
        }
        #endregion


        #region RemoveClientLiveCommand
        public RelayCommand RemoveClientLiveCommand
        {
            get { return _RemoveClientLiveCommand; }
            set
            {
                _RemoveClientLiveCommand = value;
                RaisePropertyChanged(() => RemoveClientLiveCommand);
            }
        }

        private bool RemoveClientLiveCommandCanExecute()
        {
            return (SelectedClientLiveHeight != null);
        }

        private void RemoveClientLiveCommandExecute()
        {
            if (RemoveClientLiveCommandCanExecute())
            {
                RemoveClientLiveSelectedManualHeight();
            }
            else
            {
                MessageBox.Show("Please select a Client Live manual height to Remove.");
            }
        }

        /// <summary>
        /// Same rule as the Staff Live removal, applied to the client live list.
        /// </summary>
        private void RemoveClientLiveSelectedManualHeight()
        {
            ClientLiveManualFocusHeights.Remove((IntegerValue)(SelectedClientLiveHeight));
        }
        #endregion



        #region RemoveClientTestCommand
        public RelayCommand RemoveClientTestCommand
        {
            get { return _RemoveClientTestCommand; }
            set
            {
                _RemoveClientTestCommand = value;
                RaisePropertyChanged(() => RemoveClientTestCommand);
            }
        }

        private bool RemoveClientTestCommandCanExecute()
        {
            return (SelectedClientTestHeight != null);
        }

        private void RemoveClientTestCommandExecute()
        {
            if (RemoveClientTestCommandCanExecute())
            {
                RemoveClientTestSelectedManualHeight();
            }
            else
            {
                MessageBox.Show("Please select a manual height to remove.");
            }
        }



        /// <summary>
        /// Same rule as the Staff Live removal, applied to the client test list.
        /// </summary>
        private void RemoveClientTestSelectedManualHeight()
        {
            ClientTestManualFocusHeights.Remove((IntegerValue)(SelectedClientTestHeight));
        }
        #endregion

        #endregion

        #region Web API
        /// <summary>
        /// Startup entry point, called from the constructor; it runs only the record download.
        /// </summary>
        private void LoadLookups()
        {
            LoadICDParameters();
        }

        /// <summary>
        /// Starts the request and returns at once. The completion handler, attached before the
        /// call, does all the processing.
        /// </summary>
        private void LoadICDParameters()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(ICDParameters_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ICD/ICDParameters/"));
        }

        /// <summary>
        /// Detaches itself and disposes the client whether the download succeeded or failed. On
        /// success it deserializes the reply twice, giving two independent ICDParameter objects. On
        /// failure the error goes to WebErrorHelper, and every data property keeps its previous
        /// value.
        /// </summary>
        void ICDParameters_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ICDParameters_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ICDParameter iCDParameters = JsonConvert.DeserializeObject<ICDParameter>(e.Result);
                // Keep original from server.
                OrigICDParameters = JsonConvert.DeserializeObject<ICDParameter>(e.Result);
                ICDParameters = iCDParameters;
                // Each pair is built from separate calls to the record's list method into two new
                // collections. Removing an item from the working collection therefore leaves the
                // original collection's count unchanged.
                StaffLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffLiveManualFocusHeightsIntegerValueList());
                OriginalStaffLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffLiveManualFocusHeightsIntegerValueList());
                ClientLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientLiveManualFocusHeightsIntegerValueList());
                OriginalClientLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientLiveManualFocusHeightsIntegerValueList());
                StaffTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffTestManualFocusHeightsIntegerValueList());
                OriginalStaffTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffTestManualFocusHeightsIntegerValueList());
                ClientTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientTestManualFocusHeightsIntegerValueList());
                OriginalClientTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientTestManualFocusHeightsIntegerValueList());


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Replaced by the load and by every upload reply. The reply may be null, and this setter
        /// accepts it.
        /// </summary>
        public ICDParameter ICDParameters
        {
            get
            {
                return _iCDParameters;
            }

            set
            {
                if (!Equals(value, ICDParameters))
                {
                    _iCDParameters = value;
                    RaisePropertyChanged(() => ICDParameters);
                }
            }
        }

        public ICDParameter OrigICDParameters
        {
            get
            {
                return _origICDParameters;
            }

            set
            {
                if (!Equals(value, OrigICDParameters))
                {
                    _origICDParameters = value;
                    RaisePropertyChanged(() => OrigICDParameters);
                }
            }
        }

        /// <summary>
        /// These setters use object.Equals. ObservableCollection compares by reference, so
        /// assigning a new collection always raises a notification, even when it holds equal
        /// values.
        /// </summary>
        public ObservableCollection<IntegerValue> StaffLiveManualFocusHeights
        {
            get
            {
                return _StaffLiveManualFocusHeights;
            }

            set
            {
                if (!Equals(value, StaffLiveManualFocusHeights))
                {
                    _StaffLiveManualFocusHeights = value;
                    RaisePropertyChanged(() => StaffLiveManualFocusHeights);
                }
            }
        }

        /// <summary>
        /// Private, so only this class touches it: HasChanges reads it, and the load handler and a
        /// successful save replace it.
        /// </summary>
        private ObservableCollection<IntegerValue> OriginalStaffLiveManualFocusHeights
        {
            get
            {
                return _originalStaffLiveManualFocusHeights;
            }

            set
            {
                if (!Equals(value, OriginalStaffLiveManualFocusHeights))
                {
                    _originalStaffLiveManualFocusHeights = value;
                    RaisePropertyChanged(() => OriginalStaffLiveManualFocusHeights);
                }
            }
        }

        public object SelectedStaffLiveHeight
        {
            get { return _SelectedStaffLiveHeight; }
            set
            {
                if (!Equals(value, SelectedStaffLiveHeight))
                {
                    _SelectedStaffLiveHeight = value;
                    RaisePropertyChanged(() => SelectedStaffLiveHeight);
                }
            }
        }

        public ObservableCollection<IntegerValue> ClientLiveManualFocusHeights
        {
            get
            {
                return _clientLiveManualFocusHeights;
            }

            set
            {
                if (!Equals(value, ClientLiveManualFocusHeights))
                {
                    _clientLiveManualFocusHeights = value;
                    RaisePropertyChanged(() => ClientLiveManualFocusHeights);
                }
            }
        }

        private ObservableCollection<IntegerValue> OriginalClientLiveManualFocusHeights
        {
            get
            {
                return _originalClientLiveManualFocusHeights;
            }

            set
            {
                if (!Equals(value, OriginalClientLiveManualFocusHeights))
                {
                    _originalClientLiveManualFocusHeights = value;
                    RaisePropertyChanged(() => OriginalClientLiveManualFocusHeights);
                }
            }
        }

        public object SelectedClientLiveHeight
        {
            get { return _SelectedClientLiveHeight; }
            set
            {
                if (!Equals(value, SelectedClientLiveHeight))
                {
                    _SelectedClientLiveHeight = value;
                    RaisePropertyChanged(() => SelectedClientLiveHeight);
                }
            }
        }

        public ObservableCollection<IntegerValue> StaffTestManualFocusHeights
        {
            get
            {
                return _StaffTestManualFocusHeights;
            }

            set
            {
                if (!Equals(value, StaffTestManualFocusHeights))
                {
                    _StaffTestManualFocusHeights = value;
                    RaisePropertyChanged(() => StaffTestManualFocusHeights);
                }
            }
        }

        private ObservableCollection<IntegerValue> OriginalStaffTestManualFocusHeights
        {
            get
            {
                return _originalStaffTestManualFocusHeights;
            }

            set
            {
                if (!Equals(value, OriginalStaffTestManualFocusHeights))
                {
                    _originalStaffTestManualFocusHeights = value;
                    RaisePropertyChanged(() => OriginalStaffTestManualFocusHeights);
                }
            }
        }

        public object SelectedStaffTestHeight
        {
            get { return _SelectedStaffTestHeight; }
            set
            {
                if (!Equals(value, SelectedStaffTestHeight))
                {
                    _SelectedStaffTestHeight = value;
                    RaisePropertyChanged(() => SelectedStaffTestHeight);
                }
            }
        }

        public ObservableCollection<IntegerValue> ClientTestManualFocusHeights
        {
            get
            {
                return _clientTestManualFocusHeights;
            }

            set
            {
                if (!Equals(value, ClientTestManualFocusHeights))
                {
                    _clientTestManualFocusHeights = value;
                    RaisePropertyChanged(() => ClientTestManualFocusHeights);
                }
            }
        }

        private ObservableCollection<IntegerValue> OriginalClientTestManualFocusHeights
        {
            get
            {
                return _originalClientTestManualFocusHeights;
            }

            set
            {
                if (!Equals(value, OriginalClientTestManualFocusHeights))
                {
                    _originalClientTestManualFocusHeights = value;
                    RaisePropertyChanged(() => OriginalClientTestManualFocusHeights);
                }
            }
        }

        public object SelectedClientTestHeight
        {
            get { return _SelectedClientTestHeight; }
            set
            {
                if (!Equals(value, SelectedClientTestHeight))
                {
                    _SelectedClientTestHeight = value;
                    RaisePropertyChanged(() => SelectedClientTestHeight);
                }
            }
        }

        #endregion

        #region Inserts and Updates
        /// <summary>
        /// Expects the load to have finished, since it dereferences ICDParameters and the four
        /// working lists. Each list is flattened to its Value sequence and stored as JSON on the
        /// record; for example, items with integer values 120 and 150 become the string [120,150].
        /// These writes stay on the working record even if the upload later fails.
        /// </summary>
        private void UpdateICDParameters()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            ICDParameters.StaffLiveManualFocusHeights = JsonConvert.SerializeObject(StaffLiveManualFocusHeights.Select(v => v.Value));
            ICDParameters.ClientLiveManualFocusHeights = JsonConvert.SerializeObject(ClientLiveManualFocusHeights.Select(v => v.Value));
            ICDParameters.StaffTestManualFocusHeights = JsonConvert.SerializeObject(StaffTestManualFocusHeights.Select(v => v.Value));
            ICDParameters.ClientTestManualFocusHeights = JsonConvert.SerializeObject(ClientTestManualFocusHeights.Select(v => v.Value));

            // Set before the request starts, so a second save attempt is rejected until the
            // completion handler clears it.
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(ICDParameters_wc_uploadStringCompleted);
            // The request body is the whole working record, including the four JSON strings just
            // written.
            wc.UploadStringAsync(WebFactory.BuildUri("api/ICD/UpdateICDParameters/"), JsonConvert.SerializeObject(ICDParameters));
        }

        /// <summary>
        /// The confirmation message appears whenever the request itself succeeds, before the reply
        /// is examined. ICDParameters takes the reply even if it is null. Baselines are reset from
        /// the reply only when it is non-null and reports no errors. The working lists are not
        /// rebuilt, so they keep what the user saw. When the reply has errors, the baselines stay
        /// as they were and HasChanges keeps reporting the unsaved edits.
        /// </summary>
        void ICDParameters_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= ICDParameters_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                ICDParameter iCDParameters = JsonConvert.DeserializeObject<ICDParameter>(e.Result);
                MessageBox.Show("ICDParameters Updated");
                ICDParameters = iCDParameters;
                if (iCDParameters != null)
                {
                    if (!iCDParameters.HasErrors)
                    {
                        // A second deserialization keeps the baseline independent of the working
                        // record just assigned.
                        OrigICDParameters = JsonConvert.DeserializeObject<ICDParameter>(e.Result);
                        // The baseline lists now come from the reply. HasChanges is false after
                        // the save only if the reply's lists match the working lists.
                        OriginalStaffLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffLiveManualFocusHeightsIntegerValueList());
                        OriginalClientLiveManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientLiveManualFocusHeightsIntegerValueList());
                        OriginalStaffTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.StaffTestManualFocusHeightsIntegerValueList());
                        OriginalClientTestManualFocusHeights = new ObservableCollection<IntegerValue>(iCDParameters.ClientTestManualFocusHeightsIntegerValueList());

                        // Closing happens only on this fully successful path; every other outcome
                        // leaves the view open.
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        _closeSave = false;
                    }
                }
            }
            else
            {
                // A transport failure leaves the record, the baselines and the working lists
                // untouched.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Cleared on every path, so a later save started from the Update command never closes
            // the view.
            _closeSave = false;
            wc.Dispose();
            // Cleared on every path, including errors, so saving is possible again after any
            // outcome.
            IsSaving = false;
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Acts only when disposing is true, and then disposes the five commands, checking each for
        /// null first. Web clients are not tracked here; each one is disposed in its own completion
        /// handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (UpdateCommand != null)
                {
                    UpdateCommand.Dispose();
                }

                if (RemoveStaffLiveCommand != null)
                {
                    RemoveStaffLiveCommand.Dispose();
                }

                if (RemoveClientLiveCommand != null)
                {
                    RemoveClientLiveCommand.Dispose();
                }

                if (RemoveStaffTestCommand != null)
                {
                    RemoveStaffTestCommand.Dispose();
                }

                if (RemoveClientTestCommand != null)
                {
                    RemoveClientTestCommand.Dispose();
                }
            }

        }
        #endregion
    }
}
