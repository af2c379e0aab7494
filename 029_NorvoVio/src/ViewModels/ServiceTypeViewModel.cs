/*
 * A WPF view model for maintaining service type lookup records: it loads the list from a web API,
 * fetches one full record when the selection changes, and posts adds and updates as JSON. Edits
 * are detected by comparing ServiceType with a baseline, OrigServiceType, deserialized separately
 * from the same response text, so the two are distinct objects. Changing the selection or closing
 * with unsaved edits prompts to save; a Yes during a selection change parks the new choice until
 * the update succeeds. IsSaving blocks overlapping updates and closing, and _closeSave makes a
 * successful update raise CloseView.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Windows;
using NorvoVio.Models;
using NorvoVio.Shared;
using NorvoVio.Helpers;
using System.Net;
using RalreTra.ViewModels;
using RalreTra.Shared;
using ObvoTia.Helpers;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    public class ServiceTypeViewModel : ViewModelBase
    {
        /// <summary>
        /// True only while an update upload is running; UpdateServiceType sets it and its
        /// completion handler clears it first. AddServiceType does not touch it.
        /// </summary>
        bool _IsSaving = false;
        RelayCommand _AddCommand;
        RelayCommand _AddNewWindowCommand;

        /// <summary>
        /// Set by CloseSave before prompting, so that a successful update closes the view; cleared
        /// when the user cancels and at the end of every update completion.
        /// </summary>
        bool _closeSave;

        RelayCommand _UpdateCommand;

        ServiceTypeCollection _ServiceTypes;

        private NorvoVio.Models.ServiceType _ServiceType;
        /// <summary>
        /// Baseline copy used by HasChanges; it is reset only after a load or a save whose response
        /// has no errors.
        /// </summary>
        private NorvoVio.Models.ServiceType _origServiceType;

        /// <summary>
        /// Holds the record the user picked after answering Yes to the save prompt; the update
        /// completion selects it once the save succeeds, then clears it.
        /// </summary>
        NorvoVio.Models.ServiceType newServiceTypeselection = null;
        NorvoVio.Models.ServiceType _selectedServiceType;

        String _ServiceName;

        /// <summary>
        /// Commands are created before the list download starts; ServiceTypes stays null until that
        /// asynchronous request completes.
        /// </summary>
        public ServiceTypeViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        #region "Commands"

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        #endregion

        #region Properties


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
        public RelayCommand AddCommand
        {
            get { return _AddCommand; }

            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }


        void AddCommandExecute()
        {
            // Adding needs an edited object with a non-empty name; otherwise nothing is sent.
            if (ServiceType != null && !string.IsNullOrEmpty(ServiceType.ServiceName))
            {
                AddServiceType();
            }
            else
            {
                MessageBox.Show("Please enter a Service name");
            }

        }

        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }

            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        void AddNewWindowCommandExecute()
        {
            // ShowDialog blocks until the add window closes, and the list is then reloaded so
            // records added there appear.
            AddServiceTypeWindow newwindow = new AddServiceTypeWindow();
            newwindow.ShowDialog();
            LoadServiceTypes();
        }

        /// <summary>
        /// Returns true only when the view may close at once. It returns false while saving, when a
        /// save was started (the update completion raises CloseView), or when the prompt was
        /// cancelled, which also clears _closeSave.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + "\r\n" + "Please wait.");
                return false;
            }
            _closeSave = true;
            if (!HasChanges())
            {
                return true;
            }

            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (result == MessageBoxResult.No)
            {
                return true;
            }

            if (result == MessageBoxResult.Yes)
            {
                // An ID of zero or less marks a record the server has not stored yet, so it is
                // added rather than updated.
                if (ServiceType.ServiceTypeID <= 0)
                {
                    AddServiceType();
                }
                else
                {
                    UpdateServiceType();
                }
            }
            else
            {
                _closeSave = false;
            }
            return false;
        }
        /// <summary>
        /// Compares the baseline with the edited object; because they are separate instances, edits
        /// made through bindings to ServiceType never reach the baseline.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigServiceType, ServiceType);
        }
        public RelayCommand UpdateCommand
        {
            get { return _UpdateCommand; }

            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }
        void UpdateCommandExecute()
        {
            // An update request is sent only when the helper reports a difference.
            if (HasChanges())
            {
                UpdateServiceType();
            }
            else
            {
                MessageBox.Show("No changes were detected");
            }
        }

        private void LoadLookups()
        {
            LoadServiceTypes();
        }

        private void LoadServiceTypes()
        {
            // The baseline is left as it is, so pending edits are still detected.
            var wc = WebFactory.ReturnWebClient() as WebClient;
            wc.DownloadStringCompleted += wc_ServiceTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ServiceTypes/"));
        }
        private void wc_ServiceTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = sender as WebClient;
            // Each request uses its own client: the handler is detached and the client disposed
            // here, once per response.
            wc.DownloadStringCompleted -= wc_ServiceTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced; the setter raises a change only when the new
                // object differs by Object.Equals.
                ServiceTypes = JsonConvert.DeserializeObject<ServiceTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadServiceType()
        {
            // With no selection nothing is requested and the edited record stays as it was.
            if (SelectedServiceType == null)
                return;

            var wc = WebFactory.ReturnWebClient() as WebClient;
            wc.DownloadStringCompleted += ServiceTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/ServiceType/?ServiceTypeID=" + SelectedServiceType.ServiceTypeID.ToString()));
        }
        private void ServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = sender as WebClient;
            wc.DownloadStringCompleted -= ServiceTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                NorvoVio.Models.ServiceType result = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                // A second deserialization of the same text gives a baseline that is a distinct
                // instance from the record about to be edited.
                OrigServiceType = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                ServiceType = result;


            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        public ServiceTypeCollection ServiceTypes
        {
            get { return _ServiceTypes; }

            set
            {
                if (!Object.Equals(value, ServiceTypes))
                {
                    _ServiceTypes = value;
                    RaisePropertyChanged(() => ServiceTypes);
                }
            }
        }

        public NorvoVio.Models.ServiceType ServiceType
        {
            get { return _ServiceType; }

            set
            {
                if (!Object.Equals(value, ServiceType))
                {
                    _ServiceType = value;
                    RaisePropertyChanged(() => ServiceType);
                    // ServiceTypeSelected is computed from ServiceType, so its change is raised
                    // here as well.
                    RaisePropertyChanged(() => ServiceTypeSelected);
                }
            }
        }

        public NorvoVio.Models.ServiceType OrigServiceType
        {
            get { return _origServiceType; }

            set
            {
                if (!Object.Equals(value, OrigServiceType))
                {
                    _origServiceType = value;
                    RaisePropertyChanged(() => OrigServiceType);
                }
            }
        }

        public bool ServiceTypeSelected
        {
            get
            {
                return ServiceType != null;
            }
        }

        public NorvoVio.Models.ServiceType SelectedServiceType
        {
            get { return _selectedServiceType; }

            set
            {
                if (!Object.Equals(value, SelectedServiceType))
                {
                    // With no previous selection or no pending edits, the new value is taken and
                    // its record loaded at once. Otherwise the user is prompted: No drops the
                    // edits and loads the new record, Yes saves first and defers the new
                    // selection, Cancel restores the old one.
                    if (SelectedServiceType == null || !HasChanges())
                    {
                        _selectedServiceType = value;
                        RaisePropertyChanged(() => SelectedServiceType);
                        LoadServiceType();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (result == MessageBoxResult.No)
                        {
                            _selectedServiceType = value;
                            if (value != null)
                            {
                                ServiceType.ServiceTypeID = value.ServiceTypeID;
                            }

                            RaisePropertyChanged(() => SelectedServiceType);
                            LoadServiceType();
                        }

                        if (result == MessageBoxResult.Yes)
                        {
                            // The backing field keeps the old selection; the update completion
                            // later selects the saved result and then this parked value.
                            newServiceTypeselection = value;
                            UpdateServiceType();

                        }
                        if (result == MessageBoxResult.Cancel)
                        {
                            // The backing field was never changed, but bound controls have already
                            // moved to the new item, so the old value is pushed back to them.
                            ReselectServiceType();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly so the setter's prompt and reload are skipped. It
        /// notifies with null, then after 125 ms restores the old value; RunWorkerCompleted runs on
        /// the thread that started the worker when that thread has a synchronization context, such
        /// as the UI thread.
        /// </summary>
        private void ReselectServiceType()
        {
            NorvoVio.Models.ServiceType currServiceType = SelectedServiceType;
            _selectedServiceType = null;

            RaisePropertyChanged(() => SelectedServiceType);

            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += (s, e) => { System.Threading.Thread.Sleep(125); };
            worker.RunWorkerCompleted += (s, e) =>
            {
                _selectedServiceType = currServiceType;
                RaisePropertyChanged(() => SelectedServiceType);
            };
            worker.RunWorkerAsync();

        }


        public String ServiceName
        {
            get { return _ServiceName; }

            set
            {
                if (!Object.Equals(value, ServiceName))
                {
                    _ServiceName = value;
                    RaisePropertyChanged(() => ServiceName);
                }
            }
        }

        private void UpdateServiceType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + "\r\n" + "Please wait.");
                return;
            }

            // Set before the upload starts so a second call or CloseSave during the request is
            // refused.
            IsSaving = true;

            var wc = WebFactory.ReturnWebClient() as WebClient;
            wc.UploadStringCompleted += ServiceType_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateServiceType/"), JsonConvert.SerializeObject(ServiceType));

        }

        void ServiceType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = sender as WebClient;
            wc.UploadStringCompleted -= ServiceType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                NorvoVio.Models.ServiceType Updated = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                // The server's response replaces the edited object even when it reports errors, so
                // those errors stay visible to the user.
                ServiceType = Updated;
                if (Updated != null)
                {
                    if (!Updated.HasErrors)
                    {
                        // Only an error-free response resets the baseline; with errors the
                        // differences remain and HasChanges stays true.
                        OrigServiceType = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                        // When SelectedServiceType is not in ServiceTypes, the entry is found by its
                        // ID, and the result is added when no entry matches.
                        int Index = ServiceTypes.IndexOf(SelectedServiceType);
                        if (Index < 0)
                            Index = IndexOfServiceType(Updated);
                        // For example, if the selected item sits at index 3, it is removed and the
                        // fresh copy is inserted at 3, keeping the list order.
                        if (Index >= 0)
                            ServiceTypes.RemoveAt(Index);
                        // A third deserialization, so the list entry is separate from both the
                        // edited object and the baseline.
                        NorvoVio.Models.ServiceType result = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                        if (Index >= 0)
                            ServiceTypes.Insert(Index, result);
                        else
                            ServiceTypes.Add(result);
                        // Going through null makes both steps take the setter's first branch: the
                        // baseline was just reset, so no prompt appears; the null step requests
                        // nothing and the second reloads the saved record.
                        SelectedServiceType = null;
                        SelectedServiceType = result;

                        if (newServiceTypeselection != null)
                        {
                            // The choice parked by a Yes answer is applied through the setter,
                            // which loads that record.
                            SelectedServiceType = newServiceTypeselection;
                            newServiceTypeselection = null;
                        }
                        if (_closeSave)
                        {
                            // Reached only after a successful update that CloseSave started.
                            CloseView.Invoke(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // The server rejected the record: the selection is restored in the UI and
                        // closing is abandoned, so the view stays open with the errors shown.
                        ReselectServiceType();
                        _closeSave = false;
                    }
                }
            }

            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // On a transport or HTTP error, the user's selection in the UI is put back to the
                // record still being edited.
                ReselectServiceType();
            }
            // Reset on every outcome so that a later ordinary update does not close the view or
            // apply a stale selection.
            _closeSave = false;
            newServiceTypeselection = null;
            wc.Dispose();
        }
        /// <summary>
        /// Linear search by ID that skips null entries and returns -1 when none match; for example,
        /// ID 7 stored at position 2 returns 2.
        /// </summary>
        private int IndexOfServiceType(NorvoVio.Models.ServiceType item)
        {
            for (int i = 0; i < ServiceTypes.Count; i++)
            {
                if (ServiceTypes[i] != null && Object.Equals(ServiceTypes[i].ServiceTypeID, item.ServiceTypeID))
                    return i;
            }
            return -1;
        }

        public event EventHandler CloseView;

        /// <summary>
        /// Posts the edited record to the add endpoint; the list is not changed when the response
        /// arrives.
        /// </summary>
        private void AddServiceType()
        {
            var wc = WebFactory.ReturnWebClient() as WebClient;
            wc.UploadStringCompleted += addServiceType_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addServiceType/"), JsonConvert.SerializeObject(ServiceType));

        }

        private void addServiceType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = sender as WebClient;
            wc.UploadStringCompleted -= addServiceType_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                NorvoVio.Models.ServiceType Updated = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                // The returned record replaces the edited one, so a later CloseSave chooses
                // between add and update by its ServiceTypeID.
                ServiceType = Updated;
                // After an add, the baseline is a separate instance from the edited object.
                OrigServiceType = JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
            }

            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Releases the three commands created in SetupCommands, and only when called with
        /// disposing set to true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();
            }
        }
        #endregion
    }
}
