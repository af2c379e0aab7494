/*
 * Loads one sample's particle counts, particle types and multipliers from a web API, lets the user
 * edit and save the counts, and shows totals derived from them. EnterSampleResults stores the
 * sample id and starts five independent asynchronous downloads. Each completion handler
 * unsubscribes itself, fills one property or passes the error to WebErrorHelper, and disposes its
 * WebClient. Edits reach the totals in two ways: SampleParticleTypeCountItemViewModel items
 * refresh PGTotal when they change, and string properties parse text into SampleResult. Saving
 * posts the count data as JSON, and on success JSON copies of the current state become the new
 * baseline. Closing with changes prompts first, and if a save starts, the upload completion closes
 * the view.
 */
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ViewModelBase = RalreTra.ViewModels.ViewModelBase;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Call EnterSampleResults first, because every request URL and every added count item use the
    /// sampleId it stores. Until the counts and PG multiplier downloads finish, the save command
    /// does nothing.
    /// </summary>
    class EnterSampleResultsViewModel : ViewModelBase
    {
        #region Member Variables

        /// <summary>
        /// Stays true for the length of one upload. SaveSampleResults refuses a second upload while
        /// it is true, and the upload completion clears it whether or not the upload failed.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _CloseCommand;
        private RelayCommand _SaveCommand;
        /// <summary>
        /// Read and then cleared by the upload completion handler. It is true only for a save
        /// started from CloseSave.
        /// </summary>
        private bool _closeSave;
        /// <summary>
        /// The id passed to EnterSampleResults. It is used in every request URL and written onto
        /// the Data of each count item added to SampleParticleTypeCounts after load.
        /// </summary>
        private int sampleId;
        private bool _ShowAvgCountMessage;
        private SampleResult _SampleResult;
        private SampleResult _OrigSampleResult;
        private ObservableCollection<ParticleType> _particleTypes;
        private List<ParticleTypeMultiplier> _ParticleTypeMultipliers;
        /// <summary>
        /// Baseline copy of the counts, taken from the download and again after each successful
        /// save. It holds objects separate from the wrapped ones, so edits do not reach it.
        /// </summary>
        private ObservableCollection<SampleParticleTypeCount> _origSampleParticleTypeCounts;
        /// <summary>
        /// Editable wrappers around each count. Their Data objects are what gets uploaded.
        /// </summary>
        private ObservableCollection<Shared.ViewModels.SampleParticleTypeCountItemViewModel> _sampleParticleTypeCounts;
        /// <summary>
        /// Baseline that HasChanges compares PGMultiplier against. It is a separate object from
        /// PGMultiplier, so edits to that one do not alter it.
        /// </summary>
        private SampleParticleTypeMultiplier _origPGMultiplier;
        private SampleParticleTypeMultiplier _pgMultiplier;
        #endregion

        #region Constructor, Destructors and Finalizers

        public EnterSampleResultsViewModel()
        {
            SetupCommands();
        }
        #endregion

        #region Commands

        void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            SaveCommand = new RelayCommand(SaveCommandExecute);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is saving.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is saving; otherwise, <c>false</c>.
        /// </value>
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
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        public bool HasError()
        {
            // Any count item with a non-empty Error blocks saving. Before the counts have loaded
            // there is none.
            return SampleParticleTypeCounts != null && SampleParticleTypeCounts.Where(particleCount => !string.IsNullOrEmpty(particleCount.Error)).Any();
        }

        public bool HasChanges()
        {
            // True when any count item reports its own changes or the PG multiplier differs from
            // the copy taken at load or last save. Counts that have not loaded hold no changes.
            return (SampleParticleTypeCounts != null && SampleParticleTypeCounts.Where(particleCount => particleCount.HasChanges).Any()) || ChangeTrackingHelper.HasChanges(OrigPGMultiplier, PGMultiplier);
        }

        /// <summary>
        /// With no CloseView subscriber nothing happens, not even the save prompt, because the
        /// check short-circuits before CloseSave.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (CloseView != null && CloseSave())
            {
                CloseView(this, EventArgs.Empty);
            }

        }

        #endregion

        public event EventHandler CloseView;

        // Kept apart so the results save (e.g. under test) where the window types cannot be loaded.
        private Action<string> ShowMessage = message => MessageBox.Show(message);
        #region SaveCommand
        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        private bool SaveCommandCanExecute()
        {
            // Nothing is saved until the counts and the PG multiplier have loaded.
            return SampleParticleTypeCounts != null && PGMultiplier != null;
        }

        private void SaveCommandExecute()
        {
            // Before the counts and PG multiplier have loaded, the command silently does nothing.
            if (SaveCommandCanExecute())
            {
                if (HasError())
                {
                    ShowMessage("Please correct the errors");
                    return;
                }
                SaveSampleResults();
            }
        }

        /// <summary>
        /// Returns true when the caller may close at once. Returns false when the view must stay
        /// open: the prompt was cancelled, errors remain, or an upload was started, whose
        /// completion handler closes the view itself once the save succeeds.
        /// </summary>
        public bool CloseSave()
        {
           
            // A pending error alone also triggers the prompt. Choosing No then closes with the
            // invalid entries unsaved.
            if (!HasChanges() && !HasError())
            { 
                return true;
            }
            // Any answer other than Yes or No falls through to the final return and keeps the view
            // open.
            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (result == MessageBoxResult.No)
                return true;
            if (result == MessageBoxResult.Yes)
            {
                if (HasError())
                {
                    ShowMessage("Please correct the errors");
                    return false;
                }
                // Set only for this save, so the upload completion knows it came from closing.
                _closeSave = true;
                SaveSampleResults();
            }
            // After a save starts this still returns false. The view closes from
            // SaveSampleResults_wc_UploadStringCompleted once the upload succeeds.
            return false;
        }

        public void SaveSampleResults()
        {
            // A second request while one is pending is refused. IsSaving is cleared only in the
            // upload completion handler.
            if (IsSaving)
            {
                ShowMessage("Save in progress. " + System.Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;

            // The handler is attached before the upload starts. The handler removes itself again
            // and disposes this client.
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += SaveSampleResults_wc_UploadStringCompleted;

            // Only each item's Data is sent, as a JSON array. The sample id and the PG
            // multiplier's IsCompleted flag travel in the query string, so the multiplier itself
            // is not in the body. SampleParticleTypeCounts and PGMultiplier must already have
            // loaded.
            var particleCounts = SampleParticleTypeCounts.Select(particleCount => particleCount.Data);
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/Sample/UpdateSampleParticleTypeCounts/?sampleid=" + sampleId + "&isCompleted=" + PGMultiplier.IsCompleted), (JsonConvert.SerializeObject(particleCounts)));
        }

        void SaveSampleResults_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first, so a further save is allowed even after a failed upload.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= SaveSampleResults_wc_UploadStringCompleted;

            if (e.Error == null)
            {
                var particleCounts = SampleParticleTypeCounts.Select(particleCount => particleCount.Data);

                // A serialize-then-deserialize round trip yields new objects, so later edits to
                // the live items leave this baseline as it was saved.
                OrigSampleParticleTypeCounts = new ObservableCollection<SampleParticleTypeCount>(JsonConvert.DeserializeObject<IEnumerable<SampleParticleTypeCount>>(JsonConvert.SerializeObject(particleCounts)));
                // The same round trip is used for the multiplier. After a save, HasChanges
                // therefore compares the edited multiplier against a fresh copy of its saved
                // state.
                OrigPGMultiplier = JsonConvert.DeserializeObject<SampleParticleTypeMultiplier>(JsonConvert.SerializeObject(PGMultiplier));
                ShowMessage("Results Saved.");
            }

            else
            {
                // On failure no baseline is updated, so the edits still count as unsaved and the
                // view stays open.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();

            // The view is closed only when the save asked for on closing succeeded; a plain save
            // or a failed one keeps it open with the edits.
            if (_closeSave && e.Error == null && CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
            // Reset on every completion so that a later plain save does not close the view.
            _closeSave = false;
        }

        /// <summary>
        /// PGTotal returns a value only once both this result and the counts are present. The
        /// ParticleTypeMultipliers setter raises PGTotal when this result arrives.
        /// </summary>
        private void LoadParticleTypeMultipliersForSample()
        {
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadParticleTypeMultipliersForSample_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/sample/ParticleTypeMultipliersForSample/?sampleId=" + sampleId));
        }

        void LoadParticleTypeMultipliersForSample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadParticleTypeMultipliersForSample_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                ParticleTypeMultipliers = JsonConvert.DeserializeObject<List<ParticleTypeMultiplier>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        private void LoadSampleParticleTypeMultipliers()
        {
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadSampleParticleTypeMultipliers_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/sample/SampleParticleTypeMultipliers/?sampleId=" + sampleId));
        }

        void LoadSampleParticleTypeMultipliers_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadSampleParticleTypeMultipliers_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The same text is deserialized twice so that the baseline and the edited
                // multiplier are distinct objects. Edits to PGMultiplier then leave
                // OrigPGMultiplier untouched.
                OrigPGMultiplier = JsonConvert.DeserializeObject<SampleParticleTypeMultiplier>(e.Result);
                PGMultiplier = JsonConvert.DeserializeObject<SampleParticleTypeMultiplier>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        private void LoadParticleTypes()
        {
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SampleAvailableParticleTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/markup/SampleAvailableParticleTypes/?sampleId=" + sampleId));
        }

        private void SampleAvailableParticleTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SampleAvailableParticleTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var particleTypes = JsonConvert.DeserializeObject<IEnumerable<ParticleType>>(e.Result);
                // A JSON null body deserializes to null and clears the list rather than leaving an
                // empty one.
                if (particleTypes != null)
                {
                    ParticleTypes = new ObservableCollection<ParticleType>(particleTypes);
                }
                else
                {
                    ParticleTypes = null;
                }
            }

            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// The five requests run in parallel, and their completions may arrive in any order. Each
        /// property they fill stays null until its own response lands, which is why PGTotal and
        /// SaveCommandCanExecute check for null.
        /// </summary>
        public void EnterSampleResults(int sampleId)
        {
            this.sampleId = sampleId;
            LoadParticleTypes();
            LoadSampleParticleTypeMultipliers();
            LoadParticleTypeMultipliersForSample();
            // Starts a request whose answer is stored in ShowAvgCountMessage.
            IsAvgCountRequired();

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SampleParticleTypeCounts_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/Sample/SampleParticleTypeCounts/?sampleId=" + sampleId));
        }

        void SampleParticleTypeCounts_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SampleParticleTypeCounts_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var sampleParticleCounts = JsonConvert.DeserializeObject<IEnumerable<SampleParticleTypeCount>>(e.Result); ;
                // When the body deserializes to null, the counts keep their previous value. On
                // first load this means they stay null and saving stays disabled.
                if (sampleParticleCounts != null)
                {
                    // The empty collection is assigned first so that the setter subscribes
                    // CollectionChanged. Each Add below then runs
                    // SampleParticleTypeCounts_CollectionChanged, which hooks the item's
                    // PropertyChanged, stamps sampleId onto its Data and refreshes PGTotal.
                    SampleParticleTypeCounts = new ObservableCollection<Shared.ViewModels.SampleParticleTypeCountItemViewModel>();
                    foreach (var sampleParticlCount in sampleParticleCounts)
                    {
                        SampleParticleTypeCounts.Add(new Shared.ViewModels.SampleParticleTypeCountItemViewModel(sampleParticlCount));
                    }
                    
                    // A second deserialization of the same response yields baseline objects
                    // separate from those wrapped above.
                    OrigSampleParticleTypeCounts = new ObservableCollection<SampleParticleTypeCount>(JsonConvert.DeserializeObject<IEnumerable<SampleParticleTypeCount>>(e.Result));
                }

            }

            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void IsAvgCountRequired()
        {
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += IsAvgCountRequired_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/Sample/IsAvgCountRequired/?sampleId=" + sampleId));
        }

        void IsAvgCountRequired_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= IsAvgCountRequired_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The response body is a JSON boolean.
                ShowAvgCountMessage = JsonConvert.DeserializeObject<bool>(e.Result);
            }

            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public bool ShowAvgCountMessage
        {
            get { return _ShowAvgCountMessage; }
            set
            {
                if (!object.Equals(value, ShowAvgCountMessage))
                {
                    _ShowAvgCountMessage = value;
                    RaisePropertyChanged(() => ShowAvgCountMessage);
                }
            }
        }

        public SampleResult SampleResult
        {
            get { return _SampleResult; }
            set
            {
                // Replacing the result refreshes every text property derived from it, because
                // their getters read SampleResult directly.
                if (!object.Equals(value, SampleResult))
                {
                    _SampleResult = value;
                    RaisePropertyChanged(() => SampleResult);
                    RaisePropertyChanged(() => StrongyleValue);
                    RaisePropertyChanged(() => NematodirusValue);
                    RaisePropertyChanged(() => EPG);
                    RaisePropertyChanged(() => SPGValue);
                }
            }
        }

        public SampleResult OrigSampleResult
        {
            get { return _OrigSampleResult; }
            set
            {
                if (!object.Equals(value, OrigSampleResult))
                {
                    _OrigSampleResult = value;
                    RaisePropertyChanged(() => OrigSampleResult);
                }
            }
        }

        public string StrongyleValue
        {
            get
            {
                return (SampleResult != null && SampleResult.Strongyle.HasValue) ? SampleResult.Strongyle.Value.ToString() : null;
            }
            set
            {
                // Setting the same text again does nothing. The getter returns null for a missing
                // count, so assigning null when there is none is a no-op.
                if (!object.Equals(value, StrongyleValue))
                {
                    // With no SampleResult the entry is dropped and no change is raised.
                    if (SampleResult == null)
                        return;

                    double parsedValue;
                    // Parsing uses the current culture. Text that does not parse, including empty
                    // or null text, clears the count and also SampleResult.EPG.
                    if (double.TryParse(value, out parsedValue))
                    {
                        SampleResult.Strongyle = parsedValue;
                    }
                    else
                    {
                        SampleResult.Strongyle = null;
                        SampleResult.EPG = null;
                    }

                    RaisePropertyChanged(() => StrongyleValue);
                    // EPG is computed from both counts, so it is refreshed with every edit to
                    // either of them.
                    RaisePropertyChanged(() => EPG);
                }
            }
        }

        public string NematodirusValue
        {
            get
            {
                return (SampleResult != null && SampleResult.Nematodirus.HasValue) ? SampleResult.Nematodirus.Value.ToString() : null;
            }
            set
            {
                if (!object.Equals(value, NematodirusValue))
                {
                    if (SampleResult == null)
                        return;

                    double parsedValue;
                    if (double.TryParse(value, out parsedValue))
                    {
                        SampleResult.Nematodirus = parsedValue;
                    }
                    else
                    {
                        SampleResult.Nematodirus = null;
                        SampleResult.EPG = null;
                    }

                    RaisePropertyChanged(() => NematodirusValue);
                    RaisePropertyChanged(() => EPG);
                }
            }
        }

        public string EPG
        {
            get
            {
                // With no result the text is empty. With a result but neither count set, the
                // getter returns null.
                if (SampleResult == null)
                {
                    return String.Empty;
                }
                else
                {


                    // The getter derives the total from the two counts rather than reading
                    // SampleResult.EPG, and a missing count adds nothing. Example: Nematodirus 2,
                    // Strongyle 3 and EPGMultiplier 50 give (2 + 3) * 50 = 250; with only
                    // Strongyle 3 it gives 150.
                    if (SampleResult.Nematodirus != null || SampleResult.Strongyle != null)
                    {
                        double tempTotal = 0;
                        if (SampleResult.Nematodirus != null)
                        {
                            tempTotal = tempTotal + SampleResult.Nematodirus.Value;
                        }
                        if (SampleResult.Strongyle != null)
                        {
                            tempTotal = tempTotal + SampleResult.Strongyle.Value;
                        }

                        return (tempTotal * SampleResult.EPGMultiplier).ToString();
                    }
                }
                    return null;
            }
        }

        public string SPGValue
        {
            get
            {
                // The stored SPG is scaled: the text shows SPG divided by SPGMultiplier, and the
                // setter multiplies back. Example: typing 4 with SPGMultiplier 25 stores SPG 100,
                // which displays again as 4.
                return (SampleResult != null && SampleResult.SPG.HasValue) ? (SampleResult.SPG / SampleResult.SPGMultiplier).ToString() : null;
            }
            set
            {
                if (!object.Equals(value, SPGValue))
                {
                    if (SampleResult == null)
                        return;

                    double parsedValue = 0;
                    if (double.TryParse(value, out parsedValue))
                    {
                        // Text that does not parse, including empty text, clears SPG. Unlike the
                        // count setters, it leaves EPG alone.
                        SampleResult.SPG = parsedValue * SampleResult.SPGMultiplier;
                    }
                    else
                    {
                        SampleResult.SPG = null;
                    }

                    RaisePropertyChanged(() => SPGValue);
                }
            }
        }

        public ObservableCollection<ParticleType> ParticleTypes
        {
            get { return _particleTypes; }
            set
            {
                if (!object.Equals(value, ParticleTypes))
                {
                    _particleTypes = value;
                    RaisePropertyChanged(() => ParticleTypes);
                }
            }
        }

        public ObservableCollection<Shared.ViewModels.SampleParticleTypeCountItemViewModel> SampleParticleTypeCounts
        {
            get { return _sampleParticleTypeCounts; }
            set
            {
                // Handlers are detached from the old collection and its items before every
                // assignment and attached to the current one after it. Assigning the same
                // collection again therefore leaves one subscription per item.
                if (SampleParticleTypeCounts != null)
                {
                    foreach (var item in SampleParticleTypeCounts)
                    {
                        item.PropertyChanged -= SampleParticleTypeCount_PropertyChanged;
                    }
                    SampleParticleTypeCounts.CollectionChanged -= SampleParticleTypeCounts_CollectionChanged;
                }
                // Notification is raised only when the reference actually changes, but the detach
                // and reattach above still run.
                if (!object.Equals(value, SampleParticleTypeCounts))
                {
                    _sampleParticleTypeCounts = value;
                    RaisePropertyChanged(() => SampleParticleTypeCounts);
                }
                // Items already in the assigned collection are hooked here. Items added later are
                // hooked in SampleParticleTypeCounts_CollectionChanged.
                if (SampleParticleTypeCounts != null)
                {
                    foreach (var item in SampleParticleTypeCounts)
                    {
                        item.PropertyChanged += SampleParticleTypeCount_PropertyChanged;
                    }
                    SampleParticleTypeCounts.CollectionChanged += SampleParticleTypeCounts_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// A change to any property of any item recomputes PGTotal, not only a change to the count.
        /// </summary>
        void SampleParticleTypeCount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(() => PGTotal);
        }
        void SampleParticleTypeCounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items added later are hooked and given this view model's sampleId, so they are saved
            // against this sample.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (Shared.ViewModels.SampleParticleTypeCountItemViewModel item in e.NewItems)
                {
                    item.PropertyChanged += SampleParticleTypeCount_PropertyChanged;
                    item.Data.SampleID = sampleId;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                
                // Removed items are unhooked so they no longer refresh PGTotal. Any other action
                // only refreshes PGTotal.
                foreach (Shared.ViewModels.SampleParticleTypeCountItemViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= SampleParticleTypeCount_PropertyChanged;
                }
            }
            RaisePropertyChanged(() => PGTotal);
        }

        public ObservableCollection<SampleParticleTypeCount> OrigSampleParticleTypeCounts
        {
            get { return _origSampleParticleTypeCounts; }
            set
            {
                if (!object.Equals(value, OrigSampleParticleTypeCounts))
                {
                    _origSampleParticleTypeCounts = value;
                    RaisePropertyChanged(() => OrigSampleParticleTypeCounts);
                }
            }
        }

        public string PGTotal
        {
            get
            {
                // Returns null until both the counts and the multipliers have downloaded.
                if(SampleParticleTypeCounts == null || ParticleTypeMultipliers == null) return null;

                // Performs an inner join on particle type id. A count with no matching multiplier
                // is left out, and a type listed twice among the multipliers is counted twice.
                // Example: counts of 3 for type 1 and 5 for type 2, with multipliers 50 and 10,
                // give 3*50 + 5*10 = "200".
                return SampleParticleTypeCounts.Join(ParticleTypeMultipliers, v => v.Data.ParticleTypeID, pm => pm.ParticleTypeId, (v, pm) => v.Data.ParticleCount * pm.Multipler).Sum().ToString();
            }
        }

        public List<ParticleTypeMultiplier> ParticleTypeMultipliers
        {
            get { return _ParticleTypeMultipliers; }
            set
            {
                // Raises only PGTotal, the value computed from this list.
                if (!object.Equals(value, ParticleTypeMultipliers))
                {
                    _ParticleTypeMultipliers = value;
                    RaisePropertyChanged(() => PGTotal);
                }
            }
        }

        public SampleParticleTypeMultiplier OrigPGMultiplier
        {
            get { return _origPGMultiplier; }
            set
            {
                // Raises no change notification. It serves only as the baseline that HasChanges
                // compares against.
                if (!object.Equals(value, OrigPGMultiplier))
                {
                    _origPGMultiplier = value;
                    
                }
            }
        }

        public SampleParticleTypeMultiplier PGMultiplier
        {
            get { return _pgMultiplier; }
            set
            {
                if (!object.Equals(value, PGMultiplier))
                {
                    _pgMultiplier = value;
                    RaisePropertyChanged(()=>PGMultiplier);

                }
            }
        }


        #endregion  

        protected override void DoDispose(bool disposing)
        {
            // Only the two commands are released here. Each WebClient is disposed in its own
            // completion handler.
            if (disposing)
            {
                CloseCommand.Dispose();
                SaveCommand.Dispose();
            }
        }
    }
}
