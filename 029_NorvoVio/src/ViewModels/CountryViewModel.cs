/*
 * Edits one country at a time from the full country list, using a lookup-maintenance web API
 * through WebClient calls whose completion handlers update the view model. Selecting a country
 * loads it into Country, the bound copy, and into OrigCountry, a separate snapshot that HasChanges
 * compares against. Saving posts Country to addCountry when it has no positive ID and to
 * updateCountry otherwise. On success the snapshot, the list and the selection are refreshed from
 * the reply. Messages and the save prompt go through overridable methods, _closeSave carries a
 * close request from CloseSave to the upload completion, and a successful add raises CountryAdded.
 */
namespace NorvoVio.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using RalreTra.ViewModels;
    using System.Net;
    using ObvoTia.Helpers;
    using Newtonsoft.Json;
    using RalreTra.Shared;
    using NorvoVio.TableMaintenanceWindows;
    using MarkupWindowLibrary;
    using NorvoVio.Models;
    using Helpers;
    using RalreTra.Controls;

    public class CountryViewModel : ViewModelBase
    {
        /// <summary>
        /// Set true while an update upload is running and cleared first thing in its completion;
        /// the add path does not use it.
        /// </summary>
        private bool _IsSaving;

        public CountryViewModel()
        {
            SetupCommands();
            // The list request is asynchronous, so Countries is still null when the constructor
            // returns.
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
        /// Set by CloseSave so a successful update or add raises CloseView. Every update or add
        /// completion clears it.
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
            AddCountryWindow AddCountryWindow = new AddCountryWindow();
            // The dialog is modal, so the list reload runs after it closes. Unlike the selection,
            // Country and OrigCountry are not cleared by that reload.
            AddCountryWindow.ShowDialog();
            LoadCountries();
        }

        #endregion

        /// <summary>
        /// Returns true when the view may close now: there are no changes, or the user chose No.
        /// Yes starts a save and returns false, so the view stays open until the completion raises
        /// CloseView. Cancel, or any other result, drops the close request.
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
                return true;

            MessageBoxResult result =
            SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
                return true;
            else if (result == MessageBoxResult.Yes)
            {
                // A country not yet stored has no positive ID, for example 0, so it is posted as
                // an add; a country with ID 7 is posted as an update.
                if (Country.CountryID <= 0)
                    AddCountry();
                else
                    UpdateCountry();
            }
            else
                _closeSave = false;
            return false;
        }

        public bool HasChanges()
        {
            // ChangeTrackingHelper compares the snapshot with the edited copy.
            return ChangeTrackingHelper.HasChanges(OrigCountry, Country);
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
                UpdateCountry();
            else
                ShowMessage("Changes not detected.");
        }
        #endregion

        #endregion

        #region properties

        #region LookupTables

        #region Load

        private void LoadLookups()
        {
            LoadCountries();
        }

        private void LoadCountries()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_Countries_DownloadStringCompleted;
            // The request carries no filter, so the whole country list is returned.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Countries/"));
        }

        void wc_Countries_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Every request uses a new client, so each handler unsubscribes and disposes the
            // client that raised it. On error the list is left as it was.
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_Countries_DownloadStringCompleted;
            if (e.Error == null)
                Countries = JsonConvert.DeserializeObject<ObservableCollection<Country>>(e.Result);
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private void LoadCountry()
        {
            // A null selection starts no request and leaves Country as it was.
            if (SelectedCountry == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Countries_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Country/?countryID=" + SelectedCountry.CountryID.ToString()));
        }

        void Countries_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Countries_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Two deserializations give Country and OrigCountry separate objects, so edits to
                // Country leave the snapshot intact. The snapshot is set first, so anything
                // reacting to the Country change already finds it.
                Country ret = JsonConvert.DeserializeObject<Country>(e.Result);
                OrigCountry = JsonConvert.DeserializeObject<Country>(e.Result);
                Country = ret;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        #endregion

        private ObservableCollection<Country> _Countries;

        public ObservableCollection<Country> Countries
        {
            get
            {
                return _Countries;
            }
            set
            {
                if (!object.Equals(value, Countries))
                {
                    _Countries = value;
                    this.RaisePropertyChanged(() => this.Countries);
                }
            }
        }

        /// <summary>
        /// True once a record has loaded; the Country setter raises this notification as well.
        /// </summary>
        public bool CountrySelected
        {
            get
            {
                return Country != null;
            }
        }

        private Country _Country;

        public Country Country
        {
            get
            {
                return _Country;
            }
            set
            {
                if (!object.Equals(value, Country))
                {
                    _Country = value;
                    this.RaisePropertyChanged(() => this.Country);
                    this.RaisePropertyChanged(() => this.CountrySelected);
                }
            }
        }

        private Country _origCountry;

        public Country OrigCountry
        {
            get
            {
                return _origCountry;
            }
            set
            {
                if (!object.Equals(value, OrigCountry))
                {
                    _origCountry = value;
                    this.RaisePropertyChanged(() => this.OrigCountry);
                }
            }
        }
        /// <summary>
        /// Holds the country the user tried to switch to when they chose to save first; the update
        /// completion applies it and then clears it.
        /// </summary>
        private Country newCountrySelection;
        private Country _selectedCountry;

        public Country SelectedCountry
        {
            get
            {
                return _selectedCountry;
            }
            set
            {
                if (!object.Equals(value, SelectedCountry))
                {
                    // The switch happens at once when nothing was selected or the current record
                    // has no changes; otherwise the user is asked whether to save first.
                    if (SelectedCountry == null || !this.HasChanges())
                    {
                        _selectedCountry = value;
                        RaisePropertyChanged(() => this.SelectedCountry);
                        LoadCountry();
                    }
                    else
                    {
                        // true stores the target and saves first, false discards the edits and
                        // switches, and null (Cancel or any other result) restores the old
                        // selection.
                        bool? result = AskSaveChanges();

                        if (result == false)
                        {
                            _selectedCountry = value;
                            RaisePropertyChanged(() => this.SelectedCountry);
                            LoadCountry();
                        }
                        else if (result == true)
                        {
                            newCountrySelection = value;
                            UpdateCountry();
                        }
                        else
                        {
                            ReselectCountry();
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
        private void ReselectCountry()
        {
            Country currCountry = SelectedCountry;
            _selectedCountry = null;
            RaisePropertyChanged(() => this.SelectedCountry);
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) => { System.Threading.Thread.Sleep(125); };
            bw.RunWorkerCompleted += (s, e) =>
            {
                _selectedCountry = currCountry;
                RaisePropertyChanged(() => this.SelectedCountry);
            };
            bw.RunWorkerAsync();
        }

        #endregion

        #region Methods

        #region CRUD

        #endregion

        #region Update

        /// <summary>
        /// Posts the whole Country as JSON. IsSaving is set before the asynchronous call, so
        /// CloseSave and a second update see it immediately.
        /// </summary>
        private void UpdateCountry()
        {
            if (IsSaving)
            {
                ShowMessage("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Country_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateCountry/"), JsonConvert.SerializeObject(Country));
        }

        void Country_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so the flag drops on every outcome, including errors.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Country_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var ret = JsonConvert.DeserializeObject<Country>(e.Result);
                // Country takes the reply even when it carries errors, so they appear on the bound
                // record.
                Country = ret;
                if (ret != null)
                {
                    if (!ret.HasErrors)
                    {
                        // With the default ShowMessage the message box is modal, so the refresh
                        // below waits until it is dismissed.
                        ShowMessage("Country Updated");
                        OrigCountry = JsonConvert.DeserializeObject<Country>(e.Result);
                        // The entry is found by the saved country's ID and replaced at the same
                        // index with a fresh copy of the saved values.
                        int index = Countries.IndexOf(Countries.FirstOrDefault(c => c.CountryID == ret.CountryID));
                        // For a list with IDs 3, 5 and 9 and a saved ID of 5, the index is 1: that
                        // entry is removed and the fresh copy is inserted at 1. With no match,
                        // FirstOrDefault gives null, IndexOf gives -1, and the index becomes
                        // Count, so the copy is appended.
                        if (index >= 0)
                            Countries.RemoveAt(index);
                        else
                            index = Countries.Count;
                        var newCountry = JsonConvert.DeserializeObject<Country>(e.Result);
                        Countries.Insert(index, newCountry);
                        // Goes through the setter, which reloads the record. The snapshot was
                        // refreshed above, so no prompt appears when no difference is seen. The
                        // switch the user asked for before choosing Yes takes its place, so only
                        // one record load is started.
                        if (newCountrySelection == null)
                            SelectedCountry = newCountry;
                        else
                        {
                            SelectedCountry = newCountrySelection;
                            newCountrySelection = null;
                        }

                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The reply carried errors: the selection is put back, the record with
                        // errors stays bound, and the close request is dropped.
                        ReselectCountry();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // On a transport error the edits stay in Country and the previous selection is
                // restored.
                ReselectCountry();
            }
            // Cleared on every outcome so a later plain save does not close the view or apply a
            // stale selection.
            _closeSave = false;
            newCountrySelection = null;
            wc.Dispose();
        }

        /// <summary>
        /// Raised after a save started through CloseSave succeeds.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        /// <summary>
        /// The save prompt: Yes gives true, No false, Cancel null.
        /// </summary>
        protected virtual bool? AskSaveChanges()
        {
            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            return result == MessageBoxResult.Yes ? true : result == MessageBoxResult.No ? false : null;
        }

        #endregion

        #region Add

        /// <summary>
        /// Returns without posting when no country is loaded. This path neither checks nor sets
        /// IsSaving.
        /// </summary>
        private void AddCountry()
        {
            if (Country == null)
                return;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addCountry_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addCountry/"), JsonConvert.SerializeObject(Country));
        }

        void addCountry_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addCountry_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var ret = JsonConvert.DeserializeObject<Country>(e.Result);
                // Country takes the reply even when it carries errors, so they appear on the bound
                // record.
                Country = ret;
                // As after an update, the snapshot is refreshed first and a fresh copy of the
                // added country joins the list and is selected, so no prompt appears; a close
                // asked for by CloseSave then goes ahead. Guarded for a list that is missing.
                if (ret != null && !ret.HasErrors)
                {
                    OrigCountry = JsonConvert.DeserializeObject<Country>(e.Result);
                    var newCountry = JsonConvert.DeserializeObject<Country>(e.Result);
                    if (Countries != null)
                    {
                        Countries.Add(newCountry);
                        this.SelectedCountry = newCountry;
                    }
                    if (_closeSave)
                        CloseView(this, EventArgs.Empty);
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // The close request is dropped on every outcome, after any CloseView above.
            _closeSave = false;
            wc.Dispose();
            // Runs after both the success and the error branch; the event only for a success.
            if (e.Error == null && Country != null && !Country.HasErrors)
                if (CountryAdded != null)
                {
                    CountryAdded(this, EventArgs.Empty);
                }
        }

        /// <summary>
        /// Raised after a successful add, once the client has been disposed.
        /// </summary>
        public event EventHandler CountryAdded;

        #endregion

        #endregion

        #endregion

        /// <summary>
        /// On an explicit dispose both commands are released; the web clients are disposed in their
        /// own handlers.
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
