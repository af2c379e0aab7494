/*
 * Maintains the subscription types of one country through a web API: the list is loaded at
 * construction, and choosing an entry fetches its full record, its defaults and its linked and
 * unlinked animals as separate asynchronous requests. Each fetched record is deserialized twice,
 * into an editable working copy and an untouched snapshot, and HasChanges compares the two to
 * decide when to prompt before switching, saving or closing. Saving uploads the working copy,
 * replaces the list entry with the server's answer and reselects it. Two fields, _closeSave and
 * newSubscriptionTypeSelection, carry the user's intent across the asynchronous save to its
 * completion handler. Every request uses its own WebClient, which the completion handler detaches
 * from and disposes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;

using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;

using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ObvoTia.Helpers;

using Newtonsoft.Json;

namespace NorvoVio.ViewModels
{
    public class SubscriptionTypeViewModel : ViewModelBase
    {

        #region Constructor
        /// <summary>
        /// The list request starts here but finishes later, so SubscriptionTypes stays null until
        /// its completion handler runs; commands are created first so they exist before any data
        /// arrives.
        /// </summary>
        public SubscriptionTypeViewModel(int countryId)
        {
            _countryId = countryId;
            SetupCommands();
            LoadLookups();
        }
        #endregion


        #region private
        /// <summary>
        /// Fixed for the life of the view model; it scopes the list request and is passed to the
        /// add window.
        /// </summary>
        private int _countryId;
        /// <summary>
        /// Guards against overlapping update uploads: set just before an update upload and cleared
        /// first thing in its completion handler, whether the call failed or not.
        /// </summary>
        private bool _IsSaving;
        #endregion

        #region setup Commands
        /// <summary>
        /// The commands get no can-execute predicates, so each Execute method rechecks its own
        /// condition and shows a message when it fails.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            MaintainDefaultsCommand = new RelayCommand(MaintainDefaultsCommandExecute);
            EditSelectedAnimalPriceCommand = new RelayCommand(EditSelectedAnimalPriceCommandExecute);

        }


        /// <summary>
        /// Notifies only on a real change of value.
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
        /// ShowDialog blocks until the modal window closes, and the whole list is then reloaded
        /// whether or not a type was added, so a new entry shows up without further wiring.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {

            AddSubscriptionTypeWindow addSubscriptionTypeWindow = new AddSubscriptionTypeWindow(_countryId);

            addSubscriptionTypeWindow.ShowDialog();
            LoadSubscriptionTypes();

        }


        private RelayCommand _MaintainDefaultsCommand;
        public RelayCommand MaintainDefaultsCommand
        {
            get
            {
                return _MaintainDefaultsCommand;
            }


            set
            {

                _MaintainDefaultsCommand = value;
                RaisePropertyChanged(() => MaintainDefaultsCommand);

            }
        }

        /// <summary>
        /// Defaults belong to a list entry, so a list selection is required.
        /// </summary>
        private bool MaintainDefaultsCommandCanExecute()
        {
            return SelectedSubscriptionType != null;
        }

        /// <summary>
        /// Opens the defaults editor for the selected ID as a modal window and, once it closes,
        /// reloads the defaults so edits made there are shown.
        /// </summary>
        private void MaintainDefaultsCommandExecute()
        {
            if (MaintainDefaultsCommandCanExecute())
            {
                EditSubscriptionDefaultWindow editSubscriptionDefaultWindow = new EditSubscriptionDefaultWindow(SelectedSubscriptionType.SubscriptionTypeID);

                editSubscriptionDefaultWindow.ShowDialog();
                LoadSubscriptionDefaults();
            }
            else
            {
                MessageBox.Show("You must select a subscription type to edit/add the default set");
            }

        }


        private RelayCommand _EditSelectedAnimalPriceCommand;
        public RelayCommand EditSelectedAnimalPriceCommand
        {
            get
            {
                return _EditSelectedAnimalPriceCommand;
            }


            set
            {

                _EditSelectedAnimalPriceCommand = value;
                RaisePropertyChanged(() => EditSelectedAnimalPriceCommand);

            }
        }

        /// <summary>
        /// Price editing works on an entry of the linked animals list only.
        /// </summary>
        private bool EditSelectedAnimalPriceCommandCanExecute()
        {
            return SelectedLinkedSubscriptionTypeAnimal != null;
        }

        /// <summary>
        /// The animal's ID, current price and name are handed to the modal price editor; after it
        /// closes both animal lists are reloaded as two independent requests, whose completions may
        /// arrive in either order.
        /// </summary>
        private void EditSelectedAnimalPriceCommandExecute()
        {
            if (EditSelectedAnimalPriceCommandCanExecute())
            {
                EditAnimalPriceWindow editAnimalPricePromptWindow = new EditAnimalPriceWindow((int)SelectedLinkedSubscriptionTypeAnimal.SubscriptionTypeAnimalID,
                                                                                                SelectedLinkedSubscriptionTypeAnimal.Price,
                                                                                                SelectedLinkedSubscriptionTypeAnimal.AnimalName);

                editAnimalPricePromptWindow.ShowDialog();
                LoadUnlinkedSubscriptionTypeAnimals();
                LoadLinkedSubscriptionTypeAnimals();
            }
            else
            {
                MessageBox.Show("You must select a linked animal to edit price");
            }

        }


        #endregion

        #region Close Save
        /// <summary>
        /// Set by CloseSave so that the update completion handler raises CloseView once the save
        /// succeeds; it is cleared again at the end of that handler.
        /// </summary>
        private bool _closeSave = false;

        /// <summary>
        /// Returns true when the view may close now. While a save is running it refuses; with no
        /// changes, or when the user answers No, it allows the close; on Yes it starts a save and
        /// returns false, and the view closes later through CloseView; any other answer clears the
        /// flag and keeps the view open.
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

            MessageBoxResult response = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (response == MessageBoxResult.No)
            {
                return true;
            }

            if (response == MessageBoxResult.Yes)
            {
                // An ID of zero or less marks a record not yet stored on the server, so it is
                // added instead of updated.
                if (SubscriptionType.SubscriptionTypeID <= 0)
                {
                    AddSubscriptionType();
                }
                else
                {
                    UpdateSubscriptionType();
                }
            }
            else
            {
                _closeSave = false;
            }

            // The save is asynchronous, so closing cannot happen here; a successful update raises
            // CloseView later.
            return false;
        }
        #endregion

        #region Has Changes
        /// <summary>
        /// Compares the snapshot taken when the record was loaded with the edited working copy; the
        /// two start as separate deserializations of the same response.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigSubscriptionType, SubscriptionType);
        }
        #endregion

        #region Commands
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
        /// Saving with nothing changed is refused with a message instead of sending an unchanged
        /// record.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateSubscriptionType();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }

        }



        #endregion



        #region lookup Objects


        /// <summary>
        /// Only the subscription type list is loaded up front; the other lists depend on a
        /// selection.
        /// </summary>
        private void LoadLookups()
        {


            LoadSubscriptionTypes();



        }
        #endregion


        #region SubscriptionDefaults
        /// <summary>
        /// Without a selection there is no ID to query, so nothing is requested and the previous
        /// defaults stay in place.
        /// </summary>
        private void LoadSubscriptionDefaults()
        {
            if (SelectedSubscriptionType == null)
            {
                return;
            }

            // Each call gets a fresh client; the handler unsubscribes and disposes it, so a client
            // serves exactly one request.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_SubscriptionDefaults_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/SubscriptionMaintenance/returnAllSubsciptionTypesDefaults/?subscriptionTypeID=" + SelectedSubscriptionType.SubscriptionTypeID.ToString()));
        }

        /// <summary>
        /// On success the whole collection is replaced; on error it is left unchanged and the error
        /// goes to the shared web error handler.
        /// </summary>
        void wc_SubscriptionDefaults_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SubscriptionDefaults_DownloadStringCompleted;

            if (e.Error == null)
            {
                SubscriptionDefaults = JsonConvert.DeserializeObject<ObservableCollection<SubscriptionDefault>>(e.Result);
            }
            else
            {

                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();

        }

        #endregion

        #region SubscriptionTypes

        /// <summary>
        /// Fetches every subscription type of the country; it runs at construction and after the
        /// add window closes, replacing the collection the list is bound to.
        /// </summary>
        private void LoadSubscriptionTypes()
        {


            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_SubscriptionTypes_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/SubscriptionMaintenance/returnAllSubsciptionTypes/?countryId=" + _countryId.ToString()));
        }

        void wc_SubscriptionTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SubscriptionTypes_DownloadStringCompleted;
            if (e.Error == null)
            {
                SubscriptionTypes = JsonConvert.DeserializeObject<ObservableCollection<SubscriptionType>>(e.Result);
            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();


        }


        /// <summary>
        /// Fetches the full record of the selected list entry; the list entry itself is not edited.
        /// </summary>
        private void LoadSubscriptionType()
        {
            if (SelectedSubscriptionType == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SubscriptionTypes_wc_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/returnSubsciptionType/?subscriptiontypeId=" + SelectedSubscriptionType.SubscriptionTypeID.ToString()));
        }

        void SubscriptionTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SubscriptionTypes_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Deserializing the same JSON twice yields two independent objects: the working
                // copy is bound for editing while the snapshot stays as loaded, since sharing one
                // instance would make the snapshot follow every edit.
                SubscriptionType temp = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);
                OrigSubscriptionType = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);
                SubscriptionType = temp;

                // Defaults are chained here, after the record has arrived, instead of being
                // started from the selection setter.
                LoadSubscriptionDefaults();

            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }



        /// <summary>
        /// Like the other collection setters, it notifies only when Equals reports a different
        /// value, so assigning the same instance again does nothing.
        /// </summary>
        private ObservableCollection<SubscriptionType> _SubscriptionTypes;
        public ObservableCollection<SubscriptionType> SubscriptionTypes
        {
            get
            {
                return _SubscriptionTypes;
            }

            set
            {
                if (!Equals(value, SubscriptionTypes))
                {
                    _SubscriptionTypes = value;
                    RaisePropertyChanged(() => SubscriptionTypes);
                }
            }
        }

        private ObservableCollection<SubscriptionDefault> _SubscriptionDefaults;
        public ObservableCollection<SubscriptionDefault> SubscriptionDefaults
        {
            get
            {
                return _SubscriptionDefaults;
            }

            set
            {
                if (!Equals(value, SubscriptionDefaults))
                {
                    _SubscriptionDefaults = value;
                    RaisePropertyChanged(() => SubscriptionDefaults);
                }
            }
        }

        /// <summary>
        /// Reflects the loaded working copy, not the list selection; the SubscriptionType setter
        /// raises its change notification.
        /// </summary>
        public bool SubscriptionTypeSelected
        {
            get
            {
                return SubscriptionType != null;
            }
        }

        /// <summary>
        /// Notified from the SelectedLinkedSubscriptionTypeAnimal setter.
        /// </summary>
        public bool LinkedSubscriptionTypeAnimalSelected
        {
            get
            {
                return SelectedLinkedSubscriptionTypeAnimal != null;
            }
        }
        /// <summary>
        /// Notified from the SelectedUnlinkedSubscriptionTypeAnimal setter.
        /// </summary>
        public bool UnlinkedSubscriptionTypeAnimalSelected
        {
            get
            {
                return SelectedUnlinkedSubscriptionTypeAnimal != null;
            }
        }

        private LinkedSubscriptionTypeAnimalsResult _selectedLinkedSubscriptionTypeAnimal;
        public LinkedSubscriptionTypeAnimalsResult SelectedLinkedSubscriptionTypeAnimal
        {
            get
            {
                return _selectedLinkedSubscriptionTypeAnimal;
            }

            set
            {
                if (!Equals(value, SelectedLinkedSubscriptionTypeAnimal))
                {
                    _selectedLinkedSubscriptionTypeAnimal = value;
                    RaisePropertyChanged(() => SelectedLinkedSubscriptionTypeAnimal);
                    RaisePropertyChanged(() => LinkedSubscriptionTypeAnimalSelected);

                }
            }
        }

        private UnlinkedSubscriptionTypeAnimalsResult _selectedUnlinkedSubscriptionTypeAnimal;
        public UnlinkedSubscriptionTypeAnimalsResult SelectedUnlinkedSubscriptionTypeAnimal
        {
            get
            {
                return _selectedUnlinkedSubscriptionTypeAnimal;
            }

            set
            {
                if (!Equals(value, SelectedUnlinkedSubscriptionTypeAnimal))
                {
                    _selectedUnlinkedSubscriptionTypeAnimal = value;
                    RaisePropertyChanged(() => SelectedUnlinkedSubscriptionTypeAnimal);
                    RaisePropertyChanged(() => UnlinkedSubscriptionTypeAnimalSelected);

                }
            }
        }



        private ObservableCollection<LinkedSubscriptionTypeAnimalsResult> _LinkedSubscriptionTypeAnimals;
        public ObservableCollection<LinkedSubscriptionTypeAnimalsResult> LinkedSubscriptionTypeAnimals
        {
            get
            {
                return _LinkedSubscriptionTypeAnimals;
            }

            set
            {
                if (!Equals(value, LinkedSubscriptionTypeAnimals))
                {
                    _LinkedSubscriptionTypeAnimals = value;
                    RaisePropertyChanged(() => LinkedSubscriptionTypeAnimals);
                }
            }
        }


        private ObservableCollection<UnlinkedSubscriptionTypeAnimalsResult> _UnlinkedSubscriptionTypeAnimals;
        public ObservableCollection<UnlinkedSubscriptionTypeAnimalsResult> UnlinkedSubscriptionTypeAnimals
        {
            get
            {
                return _UnlinkedSubscriptionTypeAnimals;
            }

            set
            {
                if (!Equals(value, UnlinkedSubscriptionTypeAnimals))
                {
                    _UnlinkedSubscriptionTypeAnimals = value;
                    RaisePropertyChanged(() => UnlinkedSubscriptionTypeAnimals);
                }
            }
        }


        /// <summary>
        /// The working copy bound to the edit form and serialized by the add and update uploads;
        /// its setter also notifies SubscriptionTypeSelected.
        /// </summary>
        private SubscriptionType _SubscriptionType;
        public SubscriptionType SubscriptionType
        {
            get
            {
                return _SubscriptionType;
            }

            set
            {
                if (!Equals(value, SubscriptionType))
                {
                    _SubscriptionType = value;
                    RaisePropertyChanged(() => SubscriptionType);
                    RaisePropertyChanged(() => SubscriptionTypeSelected);
                }
            }
        }

        /// <summary>
        /// The snapshot compared against the working copy; it is reset on load and after a
        /// successful update, never from the form.
        /// </summary>
        private SubscriptionType _origSubscriptionType;
        public SubscriptionType OrigSubscriptionType
        {
            get
            {
                return _origSubscriptionType;

            }

            set
            {
                if (!Equals(value, OrigSubscriptionType))
                {
                    _origSubscriptionType = value;
                    RaisePropertyChanged(() => OrigSubscriptionType);
                }
            }
        }

        /// <summary>
        /// Holds the entry the user tried to switch to while answering Yes to the save prompt, so
        /// the update completion handler can select it after the save.
        /// </summary>
        private SubscriptionType newSubscriptionTypeSelection;

        private SubscriptionType _selectedSubscriptionType;
        /// <summary>
        /// Switching is free when nothing is selected yet or the working copy is unchanged;
        /// otherwise the user is asked first, and the switch may be deferred or undone.
        /// </summary>
        public SubscriptionType SelectedSubscriptionType
        {
            get
            {
                return _selectedSubscriptionType;
            }

            set
            {
                if (!Equals(value, SelectedSubscriptionType))
                {

                    if (SelectedSubscriptionType == null || !HasChanges())
                    {
                        _selectedSubscriptionType = value;
                        RaisePropertyChanged(() => SelectedSubscriptionType);
                        // The record, unlinked animals and linked animals are three separate
                        // requests, so the form can fill in any order.
                        LoadSubscriptionType();
                        LoadUnlinkedSubscriptionTypeAnimals();
                        LoadLinkedSubscriptionTypeAnimals();
                    }
                    else
                    {

                        MessageBoxResult response = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        //if cancel, reselect current
                        //yes, update current, select new
                        //no, select next, don't update

                        if (response == MessageBoxResult.No)
                        {
                            _selectedSubscriptionType = value;
                            RaisePropertyChanged(() => SelectedSubscriptionType);
                            LoadSubscriptionType();
                            LoadUnlinkedSubscriptionTypeAnimals();
                            LoadLinkedSubscriptionTypeAnimals();

                        }
                        else if (response == MessageBoxResult.Yes)
                        {
                            // The backing field still holds the old entry while its changes are
                            // saved; the new entry is applied only when the update completes.
                            newSubscriptionTypeSelection = value;
                            UpdateSubscriptionType();
                        }
                        else if (response == MessageBoxResult.Cancel)
                        {
                            // The bound control already shows the entry the user clicked, so it
                            // has to be forced back to the current one.
                            ReselectSubscriptionType();
                        }
                    }


                }
            }
        }

        /// <summary>
        /// Clears the selection and notifies, then after a 125 ms pause on a background worker
        /// restores the previous entry and notifies again; RunWorkerCompleted runs back on the
        /// thread that started the worker. Both steps write the backing field directly, so neither
        /// prompts nor reloads anything.
        /// </summary>
        private void ReselectSubscriptionType()
        {
            SubscriptionType currSubscriptionType = SelectedSubscriptionType;
            _selectedSubscriptionType = null;
            RaisePropertyChanged(() => SelectedSubscriptionType);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _selectedSubscriptionType = currSubscriptionType;
                RaisePropertyChanged(() => SelectedSubscriptionType);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// A second request while one is running is refused with a message. The server's answer is
        /// the saved record, which may carry HasErrors.
        /// </summary>
        private void UpdateSubscriptionType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += SubscriptionType_wc_uploadStringCompleted;

            wc.UploadStringAsync(WebFactory.BuildUri("api/SubscriptionMaintenance/updateSubscriptionType/"), JsonConvert.SerializeObject(SubscriptionType));




        }

        /// <summary>
        /// IsSaving is cleared first so that a failure still leaves the view able to save again.
        /// </summary>
        void SubscriptionType_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= SubscriptionType_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                SubscriptionType tempSubscriptionType = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);
                // The form shows the server's version even when it reports errors; the snapshot is
                // updated only on success, below.
                SubscriptionType = tempSubscriptionType;


                // A null result skips all list and selection handling; only the flags below are
                // reset.
                if (tempSubscriptionType != null)
                {
                    if (tempSubscriptionType.HasErrors == false)
                    {
                        MessageBox.Show("SubscriptionType Updated");
                        OrigSubscriptionType = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);

                        // The list entry, found by its ID, is replaced at the same position with a
                        // fresh instance of the saved record. Setting it as the selection reloads
                        // the detail, defaults and animal lists.
                        int Index = SubscriptionTypes.IndexOf(SubscriptionTypes.FirstOrDefault(t => t.SubscriptionTypeID == tempSubscriptionType.SubscriptionTypeID));

                        // Example: a list of IDs 1, 2 and 3 with ID 2 saved gives Index 1, so
                        // entry 2 is removed and the new one inserted at 1, keeping its place.
                        // With no match, FirstOrDefault gives null, IndexOf returns -1 and the
                        // entry is appended at Count.
                        if (Index >= 0)
                            SubscriptionTypes.RemoveAt(Index);
                        else
                            Index = SubscriptionTypes.Count;

                        SubscriptionType temp = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);
                        SubscriptionTypes.Insert(Index, temp);

                        if (newSubscriptionTypeSelection == null)
                        {
                            // The snapshot was just reset from the same response, so HasChanges is
                            // false and the setter switches and reloads without prompting.
                            SelectedSubscriptionType = temp;
                        }
                        else
                        {
                            // This applies the selection the user chose before answering Yes, in
                            // place of the saved record, so only one load runs. The setter sees no
                            // changes now, so it switches without prompting.
                            SelectedSubscriptionType = newSubscriptionTypeSelection;
                            newSubscriptionTypeSelection = null;
                        }

                        // Closing happens only after a successful save started by CloseSave.
                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The server rejected the record: the selection is restored in the list
                        // and the pending close is dropped.
                        ReselectSubscriptionType();

                        _closeSave = false;
                    }
                }
            }
            else
            {
                // On a transport failure the error goes to the shared handler and the list
                // selection is restored the same way.
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectSubscriptionType();
            }

            // The close flag and a pending selection are cleared on every completion, success or
            // failure, so a later ordinary save never closes the view or applies a stale selection.
            _closeSave = false;
            newSubscriptionTypeSelection = null;

            wc.Dispose();
        }

        /// <summary>
        /// Raised after a save started by CloseSave succeeds.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Reached only from CloseSave when the working copy has no stored ID; unlike an update, it
        /// does not set IsSaving.
        /// </summary>
        private void AddSubscriptionType()
        {
            if (SubscriptionType == null)
            {
                return;
            }
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addSubscriptiontype_wc_uploadStringCompleted;

            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addSubscriptionType/"), JsonConvert.SerializeObject(SubscriptionType));
        }

        /// <summary>
        /// The working copy becomes the server's answer, and the last entry of the list as it
        /// stands is selected; the list itself is not reloaded in this handler.
        /// </summary>
        void addSubscriptiontype_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addSubscriptiontype_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                SubscriptionType temp = JsonConvert.DeserializeObject<SubscriptionType>(e.Result);
                SubscriptionType = temp;

                if (SubscriptionTypes != null && SubscriptionTypes.Any())
                {
                    SelectedSubscriptionType = SubscriptionTypes.Last();
                }

            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();

            // Runs after the client is disposed and fires only when the working copy exists,
            // reports no errors and has subscribers.
            if (SubscriptionType != null && SubscriptionType.HasErrors == false && SubscriptionTypeAdded != null)
            {
                SubscriptionTypeAdded(this, EventArgs.Empty);
            }
        }

        public event EventHandler SubscriptionTypeAdded;

        /// <summary>
        /// Skipped without a selection; the result replaces the unlinked animals collection.
        /// </summary>
        private void LoadUnlinkedSubscriptionTypeAnimals()
        {
            if (SelectedSubscriptionType == null)
            {
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += UnlinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/returnUnlinkedSubscriptionAnimals/?subscriptiontypeId=" + SelectedSubscriptionType.SubscriptionTypeID.ToString()));
        }

        void UnlinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= UnlinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                UnlinkedSubscriptionTypeAnimals = JsonConvert.DeserializeObject<ObservableCollection<UnlinkedSubscriptionTypeAnimalsResult>>(e.Result);
            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();


        }


        /// <summary>
        /// Skipped without a selection; the result replaces the linked animals collection that the
        /// price editor works on.
        /// </summary>
        private void LoadLinkedSubscriptionTypeAnimals()
        {
            if (SelectedSubscriptionType == null)
            {
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/returnLinkedSubscriptionAnimals/?subscriptiontypeId=" + SelectedSubscriptionType.SubscriptionTypeID.ToString()));
        }

        void LinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LinkedSubscriptionTypesAnimals_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                LinkedSubscriptionTypeAnimals = JsonConvert.DeserializeObject<ObservableCollection<LinkedSubscriptionTypeAnimalsResult>>(e.Result);
            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();


        }


        #endregion

        #region ViewModelBase Overrides
        /// <summary>
        /// When called for explicit disposal it disposes the update and add-window commands; with
        /// disposing false nothing is released.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();

                AddNewWindowCommand.Dispose();
            }
        }
        #endregion
    }
}
