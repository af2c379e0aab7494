/*
 * Maintains the default records of one subscription type through a web API. It loads the list,
 * loads a full record when a row is selected, and posts edits or new records back. Each loaded
 * record is kept twice, as an editable copy and as an untouched copy deserialized from the same
 * response; comparing the two tells whether there are unsaved changes. Every request uses an async
 * WebClient call whose completion handler unhooks itself, updates properties and disposes the
 * client. A save can be started by the update command, by switching rows or by closing, and the
 * update handler then finishes any pending row switch or raises CloseView.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using NorvoVio.Helpers;
using NorvoVio.Models;
using RalreTra.Shared;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;
using RalreTra.ViewModels;


namespace NorvoVio.ViewModels
{
    public class SubscriptionDefaultViewModel : ViewModelBase
    {
        #region -- Initial --

        /// <summary>
        /// Fixed at construction; it goes into the list request URL and is passed to the add
        /// window.
        /// </summary>
        private int _subTypeId;
        
        public SubscriptionDefaultViewModel(int subTypeId)
        {
            // The id must be set before LoadLookups runs, because the first list request builds
            // its URL from it.
            _subTypeId = subTypeId;
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);

            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
        }
        #region -- Saving and Close --

        private bool _IsSaving;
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
        /// ShowDialog blocks until the add window closes, and the list is then reloaded whether or
        /// not anything was added.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            AddSubscriptionDefaultWindow addSubscriptionDefaultWindow = new AddSubscriptionDefaultWindow(_subTypeId);
            addSubscriptionDefaultWindow.ShowDialog();
            LoadSubscriptionDefaults();
        }

        /// <summary>
        /// Raised only by the add completion handler, when there was no web error and the returned
        /// record reports no errors.
        /// </summary>
        public event EventHandler SubscriptionDefaultAdded;

        /// <summary>
        /// Set while a close is waiting on a save; the update completion handler raises CloseView
        /// when it is set and clears it on every path.
        /// </summary>
        private bool _closeSave = false;

        /// <summary>
        /// Returns true when the view may close right away. While saving, or when the prompt is
        /// cancelled, it returns false. When "No" is chosen or there are no changes, it returns
        /// true. When "Yes" is chosen, it starts a save and returns false, and the close comes
        /// later through CloseView once the update succeeds.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            _closeSave = true;

            if (!HasChanges())
            {
                return true;
            }
            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (result == MessageBoxResult.No)
                return true;
            if (result == MessageBoxResult.Yes)
            {
                // An id of zero or less is treated as a record not yet stored on the server, so it
                // is created; otherwise it is updated.
                if (SubscriptionDefault.SubscriptionDefaultsID <= 0)
                    AddSubscriptionDefault();
                else
                    UpdateSubscriptionDefault();
            }
            else
            {
                _closeSave = false;
            }

            return false;
        }

        /// <summary>
        /// Compares the snapshot taken at load or save time with the edited copy; both come from
        /// separate deserializations, so they are distinct objects.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigSubscriptionDefault, SubscriptionDefault);
        }

        #endregion

        #region -- Update --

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

        private bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }
        
        /// <summary>
        /// A save request is sent only when the edited record differs from its snapshot; otherwise
        /// the user is told that nothing changed.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateSubscriptionDefault();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }

        #endregion

        #endregion


        #region -- Load --

        private void LoadLookups()
        {
            LoadSubscriptionDefaults();
        }

        private ObservableCollection<SubscriptionDefault> _SubscriptionDefaults;
        public ObservableCollection<SubscriptionDefault> SubscriptionDefaults
        {
            get { return _SubscriptionDefaults; }
            set
            {
                // Assigning the same collection instance again raises no notification.
                if (!Equals(value, SubscriptionDefaults))
                {
                    _SubscriptionDefaults = value;
                    RaisePropertyChanged(() => SubscriptionDefaults);
                }
                
            }
        }
        
        /// <summary>
        /// Fire and forget: the handler is attached before the request starts, and the list arrives
        /// later in the completion handler.
        /// </summary>
        private void LoadSubscriptionDefaults()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_SubscriptionDefaults_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/SubscriptionMaintenance/returnAllSubsciptionTypesDefaults/?subscriptionTypeId=" + _subTypeId.ToString()));
        }

        private void wc_SubscriptionDefaults_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Unhooking here means the handler runs only once per client before the client is
            // disposed.
            wc.DownloadStringCompleted -= wc_SubscriptionDefaults_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced; on error the previous list stays as it was.
                SubscriptionDefaults = JsonConvert.DeserializeObject<ObservableCollection<SubscriptionDefault>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Derived from SubscriptionDefault, whose setter raises the change notification for this
        /// property as well.
        /// </summary>
        public bool SubscriptionDefaultSelected
        {
            get
            {
                return SubscriptionDefault != null;
            }
        }
        
        private SubscriptionDefault _SubscriptionDefault;
        public SubscriptionDefault SubscriptionDefault
        {
            get { return _SubscriptionDefault; }
            set
            {
                if (!Equals(value, SubscriptionDefault))
                {
                    _SubscriptionDefault = value;
                    RaisePropertyChanged(() => SubscriptionDefault);
                    RaisePropertyChanged(() => SubscriptionDefaultSelected);
                }
            }
        }

        /// <summary>
        /// Baseline for HasChanges; refreshed only after a load or a successful update, never
        /// edited through bindings.
        /// </summary>
        private SubscriptionDefault _origSubscriptionDefault;
        public SubscriptionDefault OrigSubscriptionDefault
        {
            get { return _origSubscriptionDefault; }
            set
            {
                if (!Equals(value, OrigSubscriptionDefault))
                {
                    _origSubscriptionDefault = value;
                    RaisePropertyChanged(() => OrigSubscriptionDefault);
                }
            }
        }

        /// <summary>
        /// Holds the row the user tried to switch to while a "Yes" save is running; the update
        /// handler moves to it and clears it.
        /// </summary>
        private SubscriptionDefault newSubscriptionDefaultSelection = null;

        private SubscriptionDefault _selectedSubscriptionDefault;
        public SubscriptionDefault SelectedSubscriptionDefault
        {
            get { return _selectedSubscriptionDefault; }
            set
            {
                if (!Equals(value, SelectedSubscriptionDefault))
                {
                    // Switching is direct when nothing was selected or there are no unsaved edits.
                    // For example, after editing row A and then clicking row B, HasChanges is true
                    // and the prompt appears instead.
                    if (SelectedSubscriptionDefault == null || !HasChanges())
                    {
                        _selectedSubscriptionDefault = value;
                        RaisePropertyChanged(() => SelectedSubscriptionDefault);
                        LoadSubscriptionDefault();
                    }
                    else
                    {
                        var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedSubscriptionDefault = value;
                            RaisePropertyChanged(() => SelectedSubscriptionDefault);
                            LoadSubscriptionDefault();
                        }
                        // With "Yes", the selection stays on the old row until the save returns;
                        // the target row is remembered for the completion handler.
                        if (result == MessageBoxResult.Yes)
                        {
                            newSubscriptionDefaultSelection = value;
                            UpdateSubscriptionDefault();
                        }
                        if (result == MessageBoxResult.Cancel)
                        {
                            ReselectSubscriptionDefault();
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// The bound list already shows the newly clicked row, so this clears the selection and
        /// raises a notification. After about 125 ms it restores the previous item and raises
        /// again, which makes the control re-read the value. The backing field is written directly,
        /// so the setter's prompt and reload are skipped. RunWorkerCompleted runs on the thread
        /// that started the worker when a dispatcher context exists.
        /// </summary>
        private void ReselectSubscriptionDefault()
        {
            SubscriptionDefault currSubscriptionDefault = SelectedSubscriptionDefault;

            _selectedSubscriptionDefault = null;
            RaisePropertyChanged(() => SelectedSubscriptionDefault);
            
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e)
                =>
            {
                Thread.Sleep(125);
            };
            worker.RunWorkerCompleted += (s, e)
                =>
            {
              _selectedSubscriptionDefault = currSubscriptionDefault;
              RaisePropertyChanged(() => SelectedSubscriptionDefault);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// A null selection triggers no request.
        /// </summary>
        private void LoadSubscriptionDefault()
        {
            if (SelectedSubscriptionDefault == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SubscriptionDefaults_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/returnSubsciptionDefault/?subscriptionDefaultsId=" + SelectedSubscriptionDefault.SubscriptionDefaultsID.ToString()));
        }

        private void SubscriptionDefaults_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SubscriptionDefaults_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Deserializing the same response twice gives two independent objects, so edits to
                // the editable copy leave the snapshot untouched. The snapshot is assigned first,
                // so it is already in place when the editable copy raises its change.
                SubscriptionDefault subscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                OrigSubscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                SubscriptionDefault = subscriptionDefault;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        #region -- Update --

        private void UpdateSubscriptionDefault()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += SubscriptionDefault_wc_uploadStringCompleted;
            // Posts the whole editable record as JSON; the response body is read back as the saved
            // record.
            wc.UploadStringAsync(WebFactory.BuildUri("api/SubscriptionMaintenance/updateSubscriptionTypeDefaults/"), JsonConvert.SerializeObject(SubscriptionDefault));
        }

        private void SubscriptionDefault_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= SubscriptionDefault_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                SubscriptionDefault subscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                MessageBox.Show("SubscriptionDefault Updated");
                // The returned record replaces the editable copy even when it reports errors, so
                // those errors reach the bound view.
                SubscriptionDefault = subscriptionDefault;

                if (subscriptionDefault != null)
                {
                    if (!subscriptionDefault.HasErrors)
                    {
                        // On success the snapshot is refreshed from the same response, so
                        // HasChanges becomes false. The list entry with the matching id is swapped
                        // for a fresh copy at the same index. For example, an updated id 7 at
                        // index 2 is removed and the new copy is inserted at 2. If no entry
                        // matches, IndexOf returns -1 and the copy is appended at the end.
                        OrigSubscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                        int currPos = SubscriptionDefaults.IndexOf(SubscriptionDefaults.FirstOrDefault(d => d.SubscriptionDefaultsID == subscriptionDefault.SubscriptionDefaultsID));
                        if (currPos >= 0)
                            SubscriptionDefaults.RemoveAt(currPos);
                        else
                            currPos = SubscriptionDefaults.Count;
                        SubscriptionDefault subscriptionDefaultUpdated = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                        SubscriptionDefaults.Insert(currPos, subscriptionDefaultUpdated);
                        // Because HasChanges is now false, the setter takes the direct path and
                        // reloads this record from the server.
                        SelectedSubscriptionDefault = subscriptionDefaultUpdated;

                        // A row chosen before the save started takes over from the just-saved row.
                        if (newSubscriptionDefaultSelection != null)
                        {
                            SelectedSubscriptionDefault = newSubscriptionDefaultSelection;
                            newSubscriptionDefaultSelection = null;
                        }

                        // The view closes only after a save that returned a record without errors.
                        if (_closeSave)
                            if (CloseView != null)
                                CloseView(this, EventArgs.Empty);
                    }
                    else
                    {
                        // When the server reports errors, the list goes back to the row being
                        // edited and any pending close is dropped.
                        ReselectSubscriptionDefault();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectSubscriptionDefault();
            }
            _closeSave = false;
            wc.Dispose();
        }

        public event EventHandler CloseView;

        #endregion


        #region -- Add --
        
        /// <summary>
        /// Posts the editable record to create it. The completion handler then selects whatever
        /// item is last in the list at that moment.
        /// </summary>
        private void AddSubscriptionDefault()
        {
            if (SubscriptionDefault == null)
                return;

           WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addSubscriptionDefault_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/createSubscriptionTypeDefaults/"), JsonConvert.SerializeObject(SubscriptionDefault));
        }

        private void addSubscriptionDefault_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addSubscriptionDefault_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                SubscriptionDefault subscriptionDefault = JsonConvert.DeserializeObject<SubscriptionDefault>(e.Result);
                SubscriptionDefault = subscriptionDefault;
                if (SubscriptionDefaults != null && SubscriptionDefaults.Any())
                    SelectedSubscriptionDefault = SubscriptionDefaults.Last();
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

            // Checked after the client is disposed; the event fires only when there was no web
            // error and the returned record has no errors.
            if (e.Error == null && !SubscriptionDefault.HasErrors)
            if (SubscriptionDefaultAdded != null)
                SubscriptionDefaultAdded(this, EventArgs.Empty);
        }

        #endregion

        /// <summary>
        /// The two commands are disposed only on the explicit disposing path.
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
