/*
 * Builds a list of BSR samples for one lab and uploads them to the web API in a single request.
 * The constructor starts two independent downloads that fill the SIL and mob lookup lists. The
 * user then picks or creates a SIL and a mob. Each individual is first registered with the server
 * and only then appended to BSRSamples, carrying the id the server returned. Every server call
 * uses its own WebClient, whose completion handler unsubscribes itself, updates bound properties
 * and disposes the client. Submitting serialises the whole collection, replaces it with the
 * server's response and raises SamplesAdded.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Windows;
using System.Net;


namespace NorvoVio.ViewModels
{
    public class AddBSRSamplesViewModel : ViewModelBase
    {
        #region Fields 

        /// <summary>
        /// Lab id sent in the query string of every lookup and add request, and stamped on each
        /// sample built from a server response.
        /// </summary>
        private int _labId;
        private RelayCommand _AddBSRSampleCommand;
        private RelayCommand _RemoveBSRSampleCommand;
        private RelayCommand _AddSILNumberCommand;
        private RelayCommand _AddMobCommand;
        private RelayCommand _SubmitCommand;

        /// <summary>
        /// Set true just before the submit upload starts and cleared in both the success and error
        /// branches of its callback, so a second submit while one is pending is refused with a
        /// message.
        /// </summary>
        private bool IsAddingSamples;

        private DateTime _CollectionDate;
        /// <summary>
        /// Set once in LoadLookups to the start of the current day and exposed through
        /// DisplayDateEnd.
        /// </summary>
        private DateTime _displayDateEnd;

        /// <summary>
        /// Created in the constructor and replaced only after a successful submit; the view binds
        /// to it through the read-only BSRSamples property.
        /// </summary>
        private ObservableCollection<BSRSampleCreate> _BSRSamples;
        private BSRSampleCreate _selectedBSRSample;

        private ObservableCollection<SILLookup> _SILs;
        private SILLookup _selectedSIL;

        private ObservableCollection<MobLookup> _mobs;
        private MobLookup _selectedMob;

        private string _IndividualName;

        private string _SILNumber;
        private string _MobName;
        #endregion

        #region Contructors 

        /// <summary>
        /// The sample collection must exist before the commands and lookups are set up. LoadLookups
        /// only starts asynchronous requests, so SILs and Mobs stay null until those responses
        /// arrive.
        /// </summary>
        public AddBSRSamplesViewModel(int labId)
        {
            _labId = labId;
            this._BSRSamples = new ObservableCollection<BSRSampleCreate>();
            SetupCommands();
            LoadLookups();
        }

        #endregion

        private void SetupCommands()
        {
            SubmitCommand = new RelayCommand(SubmitCommandExecute);
            RemoveBSRSampleCommand = new RelayCommand(RemoveBSRSampleCommandExecute);
            AddBSRSampleCommand = new RelayCommand(AddBSRSampleCommandExecute);
            AddSILNumberCommand = new RelayCommand(AddSILNumberCommandExecute);
            AddMobCommand = new RelayCommand(AddMobCommandExecute);
        }

        private void LoadLookups()
        {
            LoadSILs();
            LoadClientMobs();
            // CollectionDate defaults to the current date and time, while DisplayDateEnd gets
            // today's date at midnight.
            this.CollectionDate = DateTime.Now;
            this.DisplayDateEnd = DateTime.Now.Date;
        }


        #region public members 

        public RelayCommand AddBSRSampleCommand
        {
            get { return _AddBSRSampleCommand; }
            set
            {
                _AddBSRSampleCommand = value;
                base.RaisePropertyChanged(() => AddBSRSampleCommand);
            }
        }

        /// <summary>
        /// An id of -1 counts as no usable selection here, and the same value is what makes
        /// ShowAddSIL or ShowAddMob true.
        /// </summary>
        private bool AddBSRSampleCommandCanExecute()
        {
            return BSRSamples != null && SelectedMob != null && SelectedMob.MobID != -1 && SelectedSIL != null && SelectedSIL.SILID != -1;
        }

        /// <summary>
        /// The command is built with only this action, so the check runs at execution time and a
        /// failure is reported with a message box.
        /// </summary>
        private void AddBSRSampleCommandExecute()
        {
            if (AddBSRSampleCommandCanExecute())
            {
                AddBSRSample();
            }
            else
            {
                MessageBox.Show("A SIL number and mob must be selected");
            }
        }

        public RelayCommand RemoveBSRSampleCommand
        {
            get { return _RemoveBSRSampleCommand; }
            set
            {
                _RemoveBSRSampleCommand = value;
                base.RaisePropertyChanged(() => RemoveBSRSampleCommand);
            }
        }

        /// <summary>
        /// A sample must be selected in the list before it can be removed.
        /// </summary>
        private bool RemoveBSRSampleCommandCanExecute()
        {
            return BSRSamples != null && SelectedBSRSample != null;
        }

        private void RemoveBSRSampleCommandExecute()
        {
            if (RemoveBSRSampleCommandCanExecute())
            {
                RemoveBSRSample();
            }
            else
            {
                MessageBox.Show("Please select a sample to remove");
            }
        }


        public RelayCommand AddSILNumberCommand
        {
            get { return _AddSILNumberCommand; }
            set
            {
                _AddSILNumberCommand = value;
                base.RaisePropertyChanged(() => AddSILNumberCommand);
            }
        }

        /// <summary>
        /// Always true; AddSILNumber does its own validation and shows its own messages.
        /// </summary>
        private bool AddSILNumberCommandCanExecute()
        {
            return true;
        }

        private void AddSILNumberCommandExecute()
        {
            if (AddSILNumberCommandCanExecute())
            {
                AddSILNumber();
            }
        }

        public RelayCommand AddMobCommand
        {
            get { return _AddMobCommand; }
            set
            {
                _AddMobCommand = value;
                base.RaisePropertyChanged(() => AddMobCommand);
            }
        }

        /// <summary>
        /// Always true; AddClientMob checks the mob name itself.
        /// </summary>
        private bool AddMobCommandCanExecute()
        {
            return true;
        }

        private void AddMobCommandExecute()
        {
            if (AddMobCommandCanExecute())
            {
                AddClientMob();
            }
        }

        #endregion

        /// <summary>
        /// Looks for the typed SIL number in the loaded list first and calls the server only when
        /// it is not found, so an existing SIL is never created twice from this screen.
        /// </summary>
        private void AddSILNumber()
        {
            if (BSRSamples == null)
                return;

            if (SILNumber == null || string.IsNullOrWhiteSpace(SILNumber.ToString()))
            {
                MessageBox.Show("Please enter a SIL number");
                return;
            }

            // The comparison ignores case, so typing "ab12" selects an existing "AB12" and returns
            // without a request.
            IEnumerable<SILLookup> data = SILs.Where(v => v.SILNumber.ToLower() == SILNumber.ToLower());

            if (data.Any())
            {
                SelectedSIL = data.First();
                return;
            }

            // The server is asked to create the SIL for this lab; the result is handled in
            // addSIL_wc_DownloadStringCompleted.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addSIL_wc_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/AddSIL/?SILNumber=" + SILNumber + "&LabID=" + _labId.ToString()));
        }

        private void addSIL_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addSIL_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // The server's answer is deserialised as a single SILLookup. A null result is
                // treated as a rejected number and reported to the user.
                SILLookup silLookup = JsonConvert.DeserializeObject<SILLookup>(e.Result);

                if (silLookup != null)
                {
                    // The new lookup is appended to the bound list and selected, which also
                    // refreshes ShowAddSIL through the SelectedSIL setter.
                    SILs.Add(silLookup);
                    this.SelectedSIL = silLookup;
                }
                else
                {
                    MessageBox.Show("Please enter a SIL number");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Mirrors AddSILNumber for mobs. A case-insensitive local match selects the existing mob;
        /// otherwise the server creates one for this lab.
        /// </summary>
        private void AddClientMob()
        {
            // The client and its completion handler are created before the name is validated, so
            // they exist even on the early return paths below.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addMob_wc_DownloadStringCompleted;

            if (String.IsNullOrWhiteSpace(this.MobName))
            {
                MessageBox.Show("Please enter a mob name");
                return;
            }

            IEnumerable<MobLookup> data = Mobs.Where(v => v.MobName.ToLower() == MobName.ToLower());

            if (data.Any())
            {
                SelectedMob = data.First();
                // The input box is cleared once an existing mob has been selected.
                MobName = "";
                return;
            }

            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientMob/?labID=" + this._labId.ToString() + "&MobName=" + MobName));
        }

        private void addMob_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addMob_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                MobLookup mobLookup = JsonConvert.DeserializeObject<MobLookup>(e.Result);

                // A response without a mob name counts as a failure, just like a null result.
                if (mobLookup != null && !string.IsNullOrWhiteSpace(mobLookup.MobName))
                {
                    Mobs.Add(mobLookup);
                    this.SelectedMob = mobLookup;
                    // The SelectedMob setter raises this only on change; this line raises it again
                    // regardless.
                    base.RaisePropertyChanged(() => SelectedMob);
                    this.MobName = "";
                }
                else
                {
                    MessageBox.Show("Please enter a mob name");
                    MobName = "";
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #region add/remove samples 

        /// <summary>
        /// Validation order: SIL and mob present, name not blank, date not in the future, no
        /// duplicate. Only after all of these pass is the individual registered with the server.
        /// </summary>
        private void AddBSRSample()
        {
            if (SelectedSIL == null || SelectedMob == null)
                return;

            if (String.IsNullOrWhiteSpace(this.IndividualName))
            {
                MessageBox.Show("Please enter an individual name");
                return;
            }

            // CollectionDate includes a time of day and is compared with the current moment, so a
            // time later today is rejected as well as a later date.
            if (CollectionDate.CompareTo(DateTime.Now) > 0)
            {
                MessageBox.Show("Collection date cannot be in the future");
                return;
            }

            // A duplicate needs the same name ignoring case plus the same mob and SIL. For
            // example, "Ewe1" and "EWE1" under mob 5 and SIL 3 clash, while the same name under
            // mob 6 does not.
            IEnumerable<BSRSampleCreate> data = BSRSamples.Where(v => v.IndividualName.ToLower() == IndividualName.ToLower() && v.MobId == SelectedMob.MobID && v.SILID == SelectedSIL.SILID);
            if (data.Any())
            {
                MessageBox.Show("The individual already exists under the selected mob and SIL number");
                this.IndividualName = "";
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addindividual_wc_DownloadStringCompleted;
            // Only the lab, mob and name are sent; the SIL is attached locally when the response
            // arrives.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientIndividual/?LabId=" + _labId.ToString() + "&mobID=" + SelectedMob.MobID.ToString()
                + "&IndividualName=" + IndividualName));
        }

        /// <summary>
        /// Builds the sample from the server's individual and from SelectedSIL, SelectedMob and
        /// CollectionDate as they are when the response arrives. Any change made while the request
        /// is pending therefore ends up in the sample.
        /// </summary>
        private void addindividual_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addindividual_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                IndividualLookup individualLookup = JsonConvert.DeserializeObject<IndividualLookup>(e.Result);

                if (individualLookup != null && !String.IsNullOrWhiteSpace(individualLookup.IndividualName))
                {
                    BSRSampleCreate bsrSample = new BSRSampleCreate();

                    // When no SIL is selected, or the selected SIL has id -1, SILID and SILNumber
                    // are left at their defaults.
                    if (SelectedSIL != null && SelectedSIL.SILID != -1)
                    {
                        bsrSample.SILID = SelectedSIL.SILID;
                        bsrSample.SILNumber = SelectedSIL.SILNumber;
                    }

                    bsrSample.LabId = _labId;
                    bsrSample.MobId = SelectedMob.MobID;
                    bsrSample.MobName = SelectedMob.MobName;

                    // The individual id comes from the server response, not from anything typed
                    // locally.
                    bsrSample.IndividualId = individualLookup.IndividualID;
                    bsrSample.IndividualName = individualLookup.IndividualName;

                    bsrSample.DateSampleCollected = CollectionDate;

                    this.BSRSamples.Add(bsrSample);

                    // SelectAll is raised after every successful add, so subscribers are notified
                    // each time the list grows.
                    if (SelectAll != null)
                        SelectAll(this, EventArgs.Empty);
                }
                else
                {
                    MessageBox.Show("Please enter an individual name");
                    this.IndividualName = "";
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public event EventHandler SelectAll;

        /// <summary>
        /// Clears the selection after removal, so the removed item is no longer selected, and
        /// raises a change notice for BSRSamples.
        /// </summary>
        private void RemoveBSRSample()
        {
            this.BSRSamples.Remove(SelectedBSRSample);
            this.SelectedBSRSample = null;
            base.RaisePropertyChanged(() => BSRSamples);
        }

        #endregion 

        #region submit 

        public RelayCommand SubmitCommand
        {
            get { return _SubmitCommand; }
            set
            {
                _SubmitCommand = value;
                base.RaisePropertyChanged(() => SubmitCommand);
            }
        }

        private bool SubmitCommandCanExecute()
        {
            // Submitting requires at least one sample in the list.
            return BSRSamples != null && BSRSamples.Count > 0;
        }

        private void SubmitCommandExecute()
        {
            if (SubmitCommandCanExecute())
            {
                SubmitBSRSamples();
            }
            else
            {               
                // SamplesAdded is raised here as well, so subscribers are also notified when there
                // was nothing to submit.
                MessageBox.Show("No samples have been added");
                if (SamplesAdded != null)
                    SamplesAdded(this, EventArgs.Empty);
            }
    
        }

        /// <summary>
        /// The IsAddingSamples check makes repeated clicks during an upload show a message instead
        /// of sending the list again.
        /// </summary>
        private void SubmitBSRSamples()
        {
            if (IsAddingSamples)
            {
                MessageBox.Show("BSR Samples are currently being added.");
                return;
            }

            this.IsAddingSamples = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += wc_AddBSRSamples_UploadStringCompleted;


            // The whole collection is serialised as one JSON array and sent with
            // UploadStringAsync, which uses POST by default.
            wc.UploadStringAsync(WebFactory.BuildUri("api/Sample/addBSRSamples/"),
                JsonConvert.SerializeObject(BSRSamples));
        }

        private void wc_AddBSRSamples_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= wc_AddBSRSamples_UploadStringCompleted;

            if (e.Error == null)
            {
                // BSRSamples has no setter, so the field is replaced directly and a change notice
                // is raised by hand. The server's returned list replaces the local entries.
                this._BSRSamples = new ObservableCollection<BSRSampleCreate>(JsonConvert.DeserializeObject<IEnumerable<BSRSampleCreate>>(e.Result));
                base.RaisePropertyChanged(() => BSRSamples);
                MessageBox.Show("Samples has successfully been added");
                if (SamplesAdded != null)
                    SamplesAdded(this, EventArgs.Empty);
                // Cleared only after the success message and event, so another submit cannot start
                // while they run.
                this.IsAddingSamples = false;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                // Also cleared on failure, so the user can retry the submit.
                this.IsAddingSamples = false;
            }
            wc.Dispose();
        }

        public event EventHandler SamplesAdded;

        #endregion

        #region load 

        /// <summary>
        /// Fetches the lab's SIL list; its completion runs independently of the mob load started
        /// right after it.
        /// </summary>
        private void LoadSILs()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_SILNumbers_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnSILsByLabID/?LabId=" + _labId.ToString()));
        }

        private void wc_SILNumbers_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SILNumbers_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Replaces the whole SILs collection with the server's list.
                SILs = JsonConvert.DeserializeObject<ObservableCollection<SILLookup>>(e.Result);

                // Preselects the first entry whose SILID is null, if there is one; otherwise
                // SelectedSIL keeps its current value.
                IEnumerable<SILLookup> data = SILs.Where(v => !v.SILID.HasValue);

                if (data.Any())
                {
                    SelectedSIL = data.First();
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        private void LoadClientMobs()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += clientmobs_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnBSRMobsByLabID/?labID=" + _labId.ToString()));
        }

        private void clientmobs_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= clientmobs_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // Replaces the Mobs collection wholesale; SelectedMob is not touched here.
                Mobs = JsonConvert.DeserializeObject<ObservableCollection<MobLookup>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #endregion 


        #region public properties 

        public DateTime CollectionDate
        {
            get { return _CollectionDate; }
            set
            {
                _CollectionDate = value;
                base.RaisePropertyChanged(() => CollectionDate);
            }
        }

        public DateTime DisplayDateEnd
        {
            get { return _displayDateEnd; }
            set
            {
                _displayDateEnd = value;
                RaisePropertyChanged(() => DisplayDateEnd);
            }
        }

        public ObservableCollection<BSRSampleCreate> BSRSamples
        {
            get { return _BSRSamples; }
        }

        public BSRSampleCreate SelectedBSRSample
        {
            get { return _selectedBSRSample; }
            set
            {
                // Like the other setters below, this raises a change notice only when the value
                // actually differs.
                if (!Object.Equals(value, this.SelectedBSRSample))
                {
                    _selectedBSRSample = value;
                    base.RaisePropertyChanged(() => SelectedBSRSample);
                }
            }
        }

        public ObservableCollection<SILLookup> SILs
        {
            get { return _SILs; }
            set
            {
                if (!Object.Equals(value, this.SILs))
                {
                    _SILs = value;
                    base.RaisePropertyChanged(() => SILs);
                }
            }
        }

        public SILLookup SelectedSIL
        {
            get { return _selectedSIL; }
            set
            {
                if (!Object.Equals(value, this.SelectedSIL))
                {
                    _selectedSIL = value;
                    base.RaisePropertyChanged(() => SelectedSIL);
                    // ShowAddSIL is computed from SelectedSIL, so it has to be notified whenever
                    // the selection changes.
                    base.RaisePropertyChanged(() => ShowAddSIL);
                }
            }
        }

        /// <summary>
        /// True only when the selected SIL has id -1.
        /// </summary>
        public bool ShowAddSIL
        {
            get { return this.SelectedSIL != null && this.SelectedSIL.SILID == -1; }
        }

        public ObservableCollection<MobLookup> Mobs
        {
            get { return _mobs; }
            set
            {
                if (!Object.Equals(value, this.Mobs))
                {
                    _mobs = value;
                    base.RaisePropertyChanged(() => Mobs);
                }
            }
        }

        public MobLookup SelectedMob
        {
            get { return _selectedMob; }
            set
            {
                if (!Object.Equals(value, this.SelectedMob))
                {
                    _selectedMob = value;
                    base.RaisePropertyChanged(() => SelectedMob);
                    // ShowAddMob is computed from SelectedMob and is refreshed together with it.
                    base.RaisePropertyChanged(() => ShowAddMob);
                }
            }
        }

        public bool ShowAddMob
        {
            // True only when the selected mob has id -1.
            get { return this.SelectedMob != null && this.SelectedMob.MobID == -1; }
        }

        public string IndividualName
        {
            get { return _IndividualName; }
            set
            {
                if (!String.Equals(value, this.IndividualName))
                {
                    _IndividualName = value;
                    base.RaisePropertyChanged(() => IndividualName);
                }
            }
        }

        public string SILNumber
        {
            get { return _SILNumber; }
            set
            {
                if (!String.Equals(value, this.SILNumber))
                {
                    _SILNumber = value;
                    base.RaisePropertyChanged(() => SILNumber);
                }
            }
        }

        public string MobName
        {
            get { return _MobName; }
            set
            {
                if (!String.Equals(value, this.MobName))
                {
                    _MobName = value;
                    base.RaisePropertyChanged(() => MobName);
                }
            }
        }

        #endregion 

        /// <summary>
        /// Disposes the commands only on an explicit dispose, not on a finaliser pass.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                SubmitCommand.Dispose();

                AddBSRSampleCommand.Dispose();
                AddMobCommand.Dispose();
                AddSILNumberCommand.Dispose();
            }
        }
    }
}
