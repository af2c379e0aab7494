/*
 * Backs a window that creates, edits or views one lab sample, keeping the edited Sample beside an
 * OrigSample copy so unsaved changes can be detected. Setting or loading a sample starts
 * asynchronous WebClient requests for lookup lists. Each completion handler deserializes JSON and
 * reselects the entry whose id matches the value already stored on Sample. Selection setters write
 * the chosen ids back onto Sample, and some start further loads, such as mob to individuals, or
 * drench plus sample type to a DrenchSmart sample id. Saves and quick-adds run one at a time
 * behind busy flags, and results reach the owner through SampleAdded, SampleEdited and CloseView.
 */
using FecpakG2DataSync.Entities.Shared;
using NorvoVio.Helpers;
using NorvoVio.Models;
using Mob = NorvoVio.Models.Mob;
using AnimalType = NorvoVio.Models.AnimalType;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using MarkupWindowLibrary;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Models;
using RalreTra.Shared;
using RalreTra.ViewModels;
using System.Web;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Many setters here compare against the current value before storing, so rebinding the same
    /// value raises no notification; those without such a check are noted where they occur.
    /// </summary>
    public class SampleViewModel : ViewModelBase
    {
        #region can add private fields

        /// <summary>
        /// Set when a close has been requested. The update completion handler raises CloseView only
        /// while this is true. Cancelling the prompt, a failed or rejected update, label printing
        /// and the add path all clear it.
        /// </summary>
        private bool _closeSave;
        /// <summary>
        /// True from the moment an add or update request starts until its completion handler
        /// finishes; CloseSave, UpdateSample and AddSample refuse to begin while it is set.
        /// </summary>
        private bool _IsSaving;
        /// <summary>
        /// Each IsAdding flag covers one quick-add request. UpdateSample will not save while any of
        /// the four is set, and AddSample will not save while the mob, drench or individual flag is
        /// set.
        /// </summary>
        private bool _IsAddingMob;
        private bool _IsAddingDrench;
        private bool _IsAddingPaddock;
        private bool _IsAddingIndividual;

        #endregion

        #region can edit private fields RelayCommands

        /// <summary>
        /// Backing fields for the commands, assigned in SetupCommands; the public properties also
        /// allow replacement, and each replacement raises a change notification.
        /// </summary>
        RelayCommand _EditDrenchWindowCommand;

        RelayCommand _addSampleCommand;
        RelayCommand _addIndividualCommand;
        RelayCommand _addDrenchCommand;
        RelayCommand _addPaddockCommand;
        RelayCommand _addMobCommand;
        RelayCommand _UpdateCommand;
        RelayCommand _OpenTestSubmissionCommand;
        RelayCommand _PrintLabelCommand;
        RelayCommand _AddPhotoCommand;
        RelayCommand _RecommendationCommand;
        RelayCommand _EnterCountsCommand;
        RelayCommand _ReviewMarkupCommand;

        #endregion

        #region can edit private fields

        /// <summary>
        /// Free text typed for the quick-add commands. Each is cleared when an existing entry with
        /// the same name is reused, or when the server returns no usable entry.
        /// </summary>
        private string _IndividualName;
        private string _MobName;
        private string _drenchName;
        private string _paddockName;
        /// <summary>
        /// Backs LabID, which only LoadDrenchSmartDrenches reads; the other requests use
        /// Sample.LabID instead.
        /// </summary>
        int _labId;
        private Sample _sample;
        DrenchSmartSample _drenchSmartSample;
        DrenchSmartDrench _selectedDrenchSmartDrench;
        private DrenchSmartDrenchCollection _drenchSmartDrenches;
        /// <summary>
        /// Snapshot that HasChanges compares with Sample. It comes from a second deserialization of
        /// the same server response, or is a blank Sample for a new one, so edits to Sample never
        /// reach it.
        /// </summary>
        private Sample _origSample;
        private IEnumerable<SampleTypeLookup> _sampletypes;
        private SampleTypeLookup _selectedSampletype;
        private ObservableCollection<StockCondition> _StockConditions;
        private StockCondition _SelectedStockCondition;
        private ObservableCollection<Paddock> _paddocks;
        private ObservableCollection<DrenchLookup> _drenches;
        private DrenchLookup _selectedDrench;
        private MobCollection _mobs;
        private Mob _selectedMob;
        private Paddock _selectedPaddock;
        private ObservableCollection<IndividualLookupItemViewModel> _individuals;
        private IndividualLookupItemViewModel _selectedIndividual;
        private AnimalType _animalType;
        private ObservableCollection<int> _Years;
        private ObservableCollection<Gender> _Genders;
        private Gender _selectedGender;
        private IEnumerable<StockClassLookup> _stockClasses;
        private StockClassLookup _selectedStockClass;
        private string _TestSubmissionComment;
        /// <summary>
        /// True from the start of LoadMobs until its response is handled; while set, assigning
        /// SelectedMob skips the individual-only check and the individuals reload.
        /// </summary>
        private bool loadingMobs;
        /// <summary>
        /// Holds the current label request so that a newer LoadLabels call can cancel one that is
        /// still running.
        /// </summary>
        private WebClient wcLabels;
        private ObservableCollection<Label> _Labels;
        private IEnumerable<SampleParticleTypeGroupTotalResult> _SampleParticleTypeGroupTotal;

        #endregion

        #region can not edit fields
        /// <summary>
        /// Starts true, so constructing with isWritable true raises no notifications.
        /// </summary>
        private bool _IsNotReadonly = true;
        #endregion


        /// <summary>
        /// The writable flag affects the whole view model: HasChanges and CanEdit are always false
        /// when read-only, and WindowTitle and IsIndividialEnabled follow it.
        /// </summary>
        public SampleViewModel(bool isWritable = true)
        {
            IsNotReadonly = isWritable;
            SetupCommands();
        }

        /// <summary>
        /// Today's date with the time set to midnight, recomputed on every read.
        /// </summary>
        public DateTime MaxDate => DateTime.Now.Date;

        /// <summary>
        /// OrigSample is a blank Sample, so HasChanges measures the new sample against default
        /// values; NotTreated starts as true. Assigning Sample runs that setter's side loads, and
        /// then LoadLookups requests the lookup lists for the lab.
        /// </summary>
        public void NewSample(int labId)
        {
            OrigSample = new Sample();

            var sample = new Sample { LabID = labId, NotTreated = true };
            Sample = sample;

            LoadLookups();
        }

        /// <summary>
        /// Clearing both first resets the state the Sample setter derives (particle totals, test
        /// submission comment, individual-only flag). Until the response arrives, commands that
        /// need Sample show a message or do nothing.
        /// </summary>
        public void LoadExistingSample(int sampleId)
        {
            OrigSample = null;
            Sample = null;

            LoadSample(sampleId);
        }

        /// <summary>
        /// Returns true when the window may close at once. Example: an existing sample has unsaved
        /// edits and the user picks Yes. UpdateSample starts and this method returns false; later
        /// the update completion raises CloseView because _closeSave is still set. Any answer other
        /// than Yes or No cancels the close.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            
            // Set before the change check, so a later update completion knows a close is pending.
            _closeSave = true;

            if (!HasChanges)
                return true;

            var mbr = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            switch (mbr)
            {
                case MessageBoxResult.No:
                    return true;
                case MessageBoxResult.Yes:
                    // A SampleID of zero or less marks a sample that has not been stored yet, so
                    // it goes to the add endpoint. On success the add completion clears _closeSave
                    // and raises SampleAdded, not CloseView.
                    if (Sample.SampleID <= 0)
                        AddSample();
                    else
                        UpdateSample();
                    break;
                default:
                    _closeSave = false;
                    break;
            }

            return false;
        }

        /// <summary>
        /// Only the constructor changes this, through the private setter. WindowTitle and
        /// IsIndividialEnabled are derived from it, so they are notified as well.
        /// </summary>
        public bool IsNotReadonly
        {
            get { return _IsNotReadonly; }
            private set
            {
                if (value != _IsNotReadonly)
                {
                    _IsNotReadonly = value;
                    RaisePropertyChanged(() => IsNotReadonly);
                    RaisePropertyChanged(() => WindowTitle);
                    RaisePropertyChanged(()=>IsIndividialEnabled);
                }
            }
        }

        /// <summary>
        /// Compares OrigSample with Sample through ChangeTrackingHelper, and also counts pending
        /// edits on the selected individual; a read-only view always reports no changes.
        /// </summary>
        public bool HasChanges { get { return IsNotReadonly && (ChangeTrackingHelper.HasChanges(OrigSample, Sample) || (SelectedIndividual != null && SelectedIndividual.HasChanges)); } }

        #region Private Loading Functions

        /// <summary>
        /// Each loader starts its own asynchronous request and returns at once, so responses can
        /// arrive in any order. Most loaders return early when Sample is null; LoadDrenches,
        /// LoadLabels and LoadGenders have no such check.
        /// </summary>
        private void LoadLookups()
        {
            LoadMobs();
            LoadAnimalType();
            LoadSampleTypes();
            LoadDrenches();
            LoadLabels();
            LoadPaddocks();
            LoadStockConditions();
            LoadGenders();
            LoadStockClasses();
        }

        #endregion


        #region Commands Setup

        

        /// <summary>
        /// Each RelayCommand here receives only an execute action, so most Execute methods test
        /// their own condition and either show a message or do nothing when it fails. The last two
        /// commands are created through the base class's SetupCommand helper with a property
        /// expression.
        /// </summary>
        private void SetupCommands()
        {
            UpdateSampleCommand = new RelayCommand(UpdateSampleCommandExecute);
            AddSampleCommand = new RelayCommand(AddSampleCommandExecute);
            AddDrenchCommand = new RelayCommand(AddDrenchCommandExecute);
            AddPaddockCommand = new RelayCommand(AddPaddockCommandExecute);
            AddMobCommand = new RelayCommand(AddMobCommandExecute);
            AddIndividualCommand = new RelayCommand(AddIndividualCommandExecute);

            PrintLabelCommand = new RelayCommand(PrintLabelCommandExecute);
            OpenTestSubmissionCommand = new RelayCommand(OpenTestSubmissionCommandExecute);
            AddPhotoCommand = new RelayCommand(AddPhotoCommandExecute);
            RecommendationCommand = new RelayCommand(RecommendationCommandExecute);
            EnterCountsCommand = new RelayCommand(EnterCountsCommandExecute);
            ReviewMarkupCommand = new RelayCommand(ReviewMarkupCommandExecute);

            EditDrenchWindowCommand = new RelayCommand(EditDrenchWindowCommandExecute);

            SetupCommand(() => CaptureLogsCommand, CaptureLogsCommandExecute);
            SetupCommand(() => AuditMarkupCommand, AuditMarkupCommandExecute);
        }

        public RelayCommand AuditMarkupCommand { get; set; }
        /// <summary>
        /// Opens MarkupWindow for the current sample with both flags true;
        /// ReviewMarkupCommandExecute passes false as the last flag.
        /// </summary>
        void AuditMarkupCommandExecute()
        {
            var markupWindow = new MarkupWindow(Sample.SampleID, true, true);
            // A factory rather than an instance: each call builds a new comments window for
            // MarkupWindow.
            markupWindow.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
            markupWindow.ShowDialog();
        }

        public RelayCommand CaptureLogsCommand { get; set; }
        void CaptureLogsCommandExecute()
        {
            var viewer = new LogViewerWindow();
            // The page number and page size placeholders are left unformatted here, and LoadLogs
            // receives the template with them in place.
            viewer.LoadLogs("/api/Sample/ReturnSampleCaptureLogs/?sampleId=" + Sample.SampleID + "&pageNumber={0}&pageSize={1}");
            viewer.Show();
        }

        /// <summary>
        /// True only for a stored client drench: DrenchID is present and not -1, and ClientID is
        /// present. The add-new entry carries -1, and the entry that NotTreated selects has a null
        /// DrenchID, so the edit command opens neither.
        /// </summary>
        public bool DrenchSelected => SelectedDrench != null && SelectedDrench.DrenchID.HasValue && SelectedDrench.DrenchID.Value != -1 && SelectedDrench.ClientID.HasValue;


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

        public bool IsAddingMob
        {
            get { return _IsAddingMob; }
            set
            {
                if (value != IsAddingMob)
                {
                    _IsAddingMob = value;
                    RaisePropertyChanged(() => IsAddingMob);
                }
            }
        }

        public bool IsAddingDrench
        {
            get { return _IsAddingDrench; }
            set
            {
                if (value != IsAddingDrench)
                {
                    _IsAddingDrench = value;
                    RaisePropertyChanged(() => IsAddingDrench);
                }
            }
        }

        public bool IsAddingPaddock
        {
            get { return _IsAddingPaddock; }
            set
            {
                if (value != IsAddingPaddock)
                {
                    _IsAddingPaddock = value;
                    RaisePropertyChanged(() => IsAddingPaddock);
                }
            }
        }

        public bool IsAddingIndividual
        {
            get { return _IsAddingIndividual; }
            set
            {
                if (value != IsAddingIndividual)
                {
                    _IsAddingIndividual = value;
                    RaisePropertyChanged(() => IsAddingIndividual);
                }
            }
        }

        public RelayCommand EditDrenchWindowCommand
        {
            get { return _EditDrenchWindowCommand; }
            set
            {
                _EditDrenchWindowCommand = value;
                RaisePropertyChanged(() => EditDrenchWindowCommand);
            }
        }
        /// <summary>
        /// After the dialog, LoadDrenches replaces the list asynchronously. The reassignment below
        /// runs before that response arrives, and it does nothing when the selection still equals
        /// currentlySelected. Once the response lands, the completion handler reselects from the
        /// new list.
        /// </summary>
        private void EditDrenchWindowCommandExecute()
        {
            if (DrenchSelected)
            {
                var currentlySelected = SelectedDrench;
                var editDrench = new TestSubmissionWindows.EditClientDrenchWindow(SelectedDrench.DrenchID.Value);
                editDrench.ShowDialog();
                LoadDrenches();
                SelectedDrench = currentlySelected;
            }
        }

        public RelayCommand AddSampleCommand
        {
            get { return _addSampleCommand; }
            set
            {
                _addSampleCommand = value;
                RaisePropertyChanged(() => AddSampleCommand);
            }
        }

        /// <summary>
        /// Unlike the other commands, this shows no message when there are no changes.
        /// </summary>
        private void AddSampleCommandExecute()
        {
            if (HasChanges)
                AddSample();
        }

        public RelayCommand AddIndividualCommand
        {
            get { return _addIndividualCommand; }
            set
            {
                _addIndividualCommand = value;
                RaisePropertyChanged(() => AddIndividualCommand);
            }
        }

        /// <summary>
        /// Rejects only null or empty text. AddClientIndividual checks again with
        /// IsNullOrWhiteSpace, so a name made of spaces passes here and is refused there with the
        /// same message.
        /// </summary>
        private bool AddIndividualCommandCanExecute()
        {
            return !string.IsNullOrEmpty(IndividualName);
        }

        private void AddIndividualCommandExecute()
        {
            if (AddIndividualCommandCanExecute())
                AddClientIndividual();
            else
                MessageBox.Show("Please enter the individuals name");
        }

        public RelayCommand AddDrenchCommand
        {
            get { return _addDrenchCommand; }
            set
            {
                _addDrenchCommand = value;
                RaisePropertyChanged(() => AddDrenchCommand);
            }
        }

        private bool AddDrenchCommandCanExecute()
        {
            return !string.IsNullOrEmpty(DrenchName);
        }

        private void AddDrenchCommandExecute()
        {
            if (AddDrenchCommandCanExecute())
                AddClientDrench();
            else
                MessageBox.Show("Please enter the drench name");
        }

        public RelayCommand AddPaddockCommand
        {
            get { return _addPaddockCommand; }
            set
            {
                _addPaddockCommand = value;
                RaisePropertyChanged(() => AddPaddockCommand);
            }
        }

        private bool AddPaddockCommandCanExecute()
        {
            return !string.IsNullOrEmpty(PaddockName);
        }

        private void AddPaddockCommandExecute()
        {
            if (AddPaddockCommandCanExecute())
                AddPaddock();
            else
                MessageBox.Show("Please enter the paddock name");
        }

        public RelayCommand AddMobCommand
        {
            get { return _addMobCommand; }
            set
            {
                _addMobCommand = value;
                RaisePropertyChanged(() => AddMobCommand);
            }
        }
        private bool AddMobCommandCanExecute()
        {
            return !string.IsNullOrEmpty(MobName);
        }

        private void AddMobCommandExecute()
        {
            if (AddMobCommandCanExecute())
                AddClientMob();
            else
                MessageBox.Show("Please enter the mob name");
        }

        public RelayCommand UpdateSampleCommand
        {
            get { return _UpdateCommand; }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateSampleCommand);
            }
        }

        private bool UpdateSampleCommandCanExecute()
        {
            return HasChanges;
        }

        /// <summary>
        /// HasChanges is always false in read-only mode, so a read-only view always gets the "not
        /// detected" message here.
        /// </summary>
        private void UpdateSampleCommandExecute()
        {
            if (UpdateSampleCommandCanExecute())
                UpdateSample();
            else
                MessageBox.Show("Changes were not detected");
        }

        public RelayCommand OpenTestSubmissionCommand
        {
            get { return _OpenTestSubmissionCommand; }
            set
            {
                _OpenTestSubmissionCommand = value;
                RaisePropertyChanged(() => OpenTestSubmissionCommand);
            }
        }

        /// <summary>
        /// Returns true when nothing is unsaved; otherwise it asks the user to save first. The
        /// dialog commands call this first, so none of their dialogs opens while edits are unsaved.
        /// </summary>
        private bool NoChanges()
        {
            if (HasChanges)
            {
                MessageBox.Show("Please save the modified changes first.");
                return false;
            }
            return true;
        }

        private bool OpenTestSubmissionCommandCanExecute()
        {
            return Sample != null;
        }

        /// <summary>
        /// Opens the test submission editor for the sample's lab, not for the sample itself.
        /// </summary>
        private void OpenTestSubmissionCommandExecute()
        {
            if (NoChanges())
            {
                if (OpenTestSubmissionCommandCanExecute())
                {
                    var editTS = new EditTestWindow(Sample.LabID);
                    editTS.ShowDialog();
                }
            }
        }

        public RelayCommand PrintLabelCommand
        {
            get { return _PrintLabelCommand; }
            set
            {
                _PrintLabelCommand = value;
                RaisePropertyChanged(() => PrintLabelCommand);
            }
        }

        private bool PrintLabelCommandCanExecute()
        {
            return Sample != null;
        }

        private void PrintLabelCommandExecute()
        {
            if (NoChanges())
            {
                if (PrintLabelCommandCanExecute())
                {
                    PrintLabel();
                }
            }
        }


        public RelayCommand AddPhotoCommand
        {
            get { return _AddPhotoCommand; }
            set
            {
                _AddPhotoCommand = value;
                RaisePropertyChanged(() => AddPhotoCommand);
            }
        }

        /// <summary>
        /// Example: a completed sample accepts photos only when the signed-in staff member has
        /// MarkupControllerPerm; a sample that is not completed accepts them from anyone.
        /// </summary>
        private bool AddPhotoCommandCanExecute()
        {
            return Sample != null && (!Sample.Date_Completed.HasValue || WebFactory.Staff.MarkupControllerPerm);
        }
        /// <summary>
        /// Prompted save for callers outside this class. Yes on a new sample adds it. Yes on a
        /// stored sample requires a Date Collected that parses as a date; it then starts the
        /// update, pauses the calling thread for 300 ms and returns true before the update
        /// completes. No returns true, and any other answer returns false.
        /// </summary>
        public bool IsSampleEdited()
        {
            var mbr = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            switch (mbr)
            {
                case MessageBoxResult.No:
                    return true;
                case MessageBoxResult.Yes:
                    if (Sample.SampleID <= 0)
                        AddSample();
                    else
                    {
                        // The date is turned into text and parsed back; a value that cannot be
                        // parsed stops the save with a message and returns false.
                        if (DateTime.TryParse(Sample.DateSampleCollected.ToString(), out DateTime dt))
                        {
                            UpdateSample();
                            // The update is asynchronous, so this pause does not wait for it; the
                            // result still arrives through UpdateSample_wc_uploadStringCompleted.
                            Thread.Sleep(300);
                        }
                        else
                        {
                            MessageBox.Show("Please enter a valid date for Date Collected.");
                            return false;
                        }
                    }
                    return true;
            }
            return false;
        }
        /// <summary>
        /// NoChanges has already passed, so the CloseSave call after the dialog finds nothing to
        /// save and returns true unless a save is running. The sample is reloaded afterwards in
        /// every case, so Sample reflects the server's copy after the dialog.
        /// </summary>
        private void AddPhotoCommandExecute()
        {
            if (NoChanges())
            {
                if (AddPhotoCommandCanExecute())
                {
                    var addPhotos = new AddSamplePhotoWindow(Sample.SampleID, Sample.AllPhotosAdded);
                    addPhotos.ShowDialog();
                    // Either flag from the dialog ends editing. CloseSave marks the close and,
                    // with no pending changes, returns true, so CloseView is raised straight away.
                    if (addPhotos.AllPhotosAddedClicked || addPhotos.AddingViaMicroI100)
                    {
                        if (CloseView != null && CloseSave())
                            CloseView(this, EventArgs.Empty);
                    }
                    LoadSample(Sample.SampleID);
                }
                else
                {
                    // These messages cover the two ways CanExecute can fail; a completed sample
                    // opened by staff without the permission reaches the second one.
                    if (Sample == null)
                        MessageBox.Show("Sample has not yet fully loaded", "Sample Loading");
                    else if (Sample.Date_Completed.HasValue)
                        MessageBox.Show("Sample has been completed, images cannot be attached",
                            "Sample Completed");
                }
            }
        }


        public RelayCommand RecommendationCommand
        {
            get { return _RecommendationCommand; }
            set
            {
                _RecommendationCommand = value;
                RaisePropertyChanged(() => RecommendationCommand);
            }
        }

        private bool RecommendationCommandCanExecute()
        {
            return Sample != null;
        }

        /// <summary>
        /// If the owner subscribes to CloseView, it is raised after the recommendations dialog
        /// closes, whatever happened inside the dialog.
        /// </summary>
        private void RecommendationCommandExecute()
        {
            if (NoChanges())
            {
                if (RecommendationCommandCanExecute())
                {
                    var recommendation = new RecommendationsWindow();
                    recommendation.LoadSampleRecommendations(Sample.SampleID);
                    recommendation.ShowDialog();
                    if (CloseView != null)
                        CloseView(this, EventArgs.Empty);
                }
            }
        }

        public RelayCommand EnterCountsCommand
        {
            get { return _EnterCountsCommand; }
            set
            {
                _EnterCountsCommand = value;
                RaisePropertyChanged(() => EnterCountsCommand);
            }
        }

        private bool EnterCountsCommandCanExecute()
        {
            return Sample != null;
        }

        /// <summary>
        /// The Closed handler and the line after ShowDialog each request a reload, so two
        /// returnSample requests run. Each response replaces Sample and OrigSample and starts the
        /// lookup loads again.
        /// </summary>
        private void EnterCountsCommandExecute()
        {
            if (NoChanges())
            {
                if (EnterCountsCommandCanExecute())
                {
                    var enterSampleResults = new EnterSampleResultsWindow(Sample.SampleID);
                    enterSampleResults.Closed += enterSampleResults_Closed;
                    enterSampleResults.ShowDialog();
                    LoadSample(Sample.SampleID);
                }
            }
        }

        /// <summary>
        /// Detaches itself so the closed window's Closed event no longer refers to this view model,
        /// then reloads if a sample is present.
        /// </summary>
        void enterSampleResults_Closed(object sender, EventArgs e)
        {
            var enterSampleResults = sender as EnterSampleResultsWindow;

            if(enterSampleResults != null)
                enterSampleResults.Closed -= enterSampleResults_Closed;

            if (Sample != null)
                LoadSample(Sample.SampleID);
        }


        public RelayCommand ReviewMarkupCommand
        {
            get { return _ReviewMarkupCommand; }
            set
            {
                _ReviewMarkupCommand = value;
                RaisePropertyChanged(() => ReviewMarkupCommand);
            }
        }

        private bool ReviewMarkupCommandCanExecute()
        {
            return true;
        }

        /// <summary>
        /// Sample is checked before CanExecute because the markup window needs SampleID. A true
        /// dialog result opens another edit window for the id that MarkupWindow reports, which can
        /// be a different sample; afterwards the current sample reloads.
        /// </summary>
        private void ReviewMarkupCommandExecute()
        {
            if (NoChanges())
            {
                if (Sample == null)
                {
                    MessageBox.Show("Please wait for sample to load, or close the window and reopen the sample.");
                    return;
                }
                if (ReviewMarkupCommandCanExecute())
                {
                    var markupWindow = new MarkupWindow(Sample.SampleID, true, false);
                    markupWindow.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
                    if (markupWindow.ShowDialog().Value)
                    {
                        var editSample = new EditSampleWindow(true);
                        editSample.LoadExistingSample(markupWindow.SampleId);
                        editSample.ShowDialog();
                    }
                    markupWindow = null;

                    LoadSample(Sample.SampleID);
                }
            }
        }

        #endregion

        #region Action Functions

        /// <summary>
        /// Starts the label data request and returns; printing happens in the completion handler
        /// once the JSON arrives.
        /// </summary>
        private void PrintLabel()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += PrintLabel_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/SampleLabelData/" + Sample.SampleID.ToString()));
        }

        /// <summary>
        /// A null list, for example from a JSON response of null, is reported as sample not found.
        /// After printing, the sample reloads. _closeSave is reset whether or not the request
        /// succeeded.
        /// </summary>
        private void PrintLabel_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= PrintLabel_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var sdList = JsonConvert.DeserializeObject<ObservableCollection<SampleLabelData>>(e.Result);
                if (sdList == null)
                {
                    MessageBox.Show("Sample could not be found.");
                }
                else
                {
                    var print = new PrintHandler(sdList, true, false);
                    print.Print();
                    LoadSample(Sample.SampleID);
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// Refuses to start while a quick-add is running, because those adds write ids onto Sample
        /// only when their responses arrive. IsSaving then blocks a second save until the
        /// completion handler clears it.
        /// </summary>
        private void UpdateSample()
        {
            if (IsAddingMob)
            {
                MessageBox.Show("Adding Mob in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsAddingDrench)
            {
                MessageBox.Show("Adding Drench in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsAddingIndividual)
            {
                MessageBox.Show("Adding Individual in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsAddingPaddock)
            {
                MessageBox.Show("Adding Paddock in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;

            // The individual update is sent on its own client and is not awaited; the sample
            // upload starts straight after it.
            UpdateIndividual();

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += UpdateSample_wc_uploadStringCompleted;
            // The whole Sample object is serialized as JSON and posted; the completion handler
            // reads the response as the stored sample.
            wc.UploadStringAsync(WebFactory.BuildUri("api/sample/updateSample/"), JsonConvert.SerializeObject(Sample));
        }

        /// <summary>
        /// The server's sample replaces Sample even when it reports errors. Only an error-free
        /// result refreshes OrigSample, shows the success message, raises SampleEdited and, if a
        /// close was requested, raises CloseView. Errors and failures clear _closeSave, so the
        /// window stays open. IsSaving is cleared last on every path.
        /// </summary>
        private void UpdateSample_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= UpdateSample_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                Sample = JsonConvert.DeserializeObject<Sample>(e.Result);
                if (!Sample.HasErrors)
                {
                    // Deserialized a second time so that OrigSample is a separate object from
                    // Sample, and later edits show up as changes.
                    OrigSample = JsonConvert.DeserializeObject<Sample>(e.Result);
                    MessageBox.Show("Sample Updated");
                    if (SampleEdited != null)
                        SampleEdited(this, EventArgs.Empty);
                    if (_closeSave && CloseView != null)
                        CloseView(this, EventArgs.Empty);
                }
                else
                {
                    _closeSave = false;
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
                _closeSave = false;
            }
            wc.Dispose();
            IsSaving = false;
        }

        /// <summary>
        /// SampleEdited follows a successful update. CloseView asks the owner to close the window;
        /// it is raised from the update completion and from the photo and recommendation commands.
        /// </summary>
        public event EventHandler SampleEdited;
        public event EventHandler CloseView;

        /// <summary>
        /// Runs only when the selected individual has a gender; its Data is posted to the
        /// individual endpoint.
        /// </summary>
        private void UpdateIndividual()
        {
            if (SelectedIndividual != null && SelectedIndividual.GenderId.HasValue)
            {
                var wc = WebFactory.ReturnWebClient();
                wc.UploadStringCompleted += UpdateIndividual_wc_UploadStringCompleted;
                var data = SelectedIndividual.Data;
                wc.UploadStringAsync(WebFactory.BuildUri("api/sample/updateClientIndividual/"), JsonConvert.SerializeObject(data));
            }
        }

        /// <summary>
        /// On success, the posted data is handed back to the same item through UpdateData; errors
        /// are not reported here.
        /// </summary>
        void UpdateIndividual_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            if(e.Error == null && SelectedIndividual != null)
                SelectedIndividual.UpdateData(SelectedIndividual.Data);
        }

        /// <summary>
        /// Checks the mob, drench and individual add flags and IsSaving, and reports through
        /// ShowMessage instead of MessageBox.
        /// </summary>
        private void AddSample()
        {
            if (IsAddingMob)
            {
                ShowMessage("Adding Mob in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsAddingDrench)
            {
                ShowMessage("Adding Drench in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsAddingIndividual)
            {
                ShowMessage("Adding Individual in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;

            UpdateIndividual();

            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += AddSample_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/sample/addSample/"), JsonConvert.SerializeObject(Sample));
        }

        /// <summary>
        /// A successful add replaces Sample with the server's stored copy; its SampleID then
        /// decides between update and add in CloseSave and IsSampleEdited. OrigSample is refreshed
        /// and SampleAdded is raised. _closeSave and IsSaving are cleared on every path, so an add
        /// never raises CloseView.
        /// </summary>
        private void AddSample_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= AddSample_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var addedSample = JsonConvert.DeserializeObject<Sample>(e.Result);
                Sample = addedSample;
                if (Sample != null && !Sample.HasErrors)
                {
                    OrigSample = JsonConvert.DeserializeObject<Sample>(e.Result);
                    IsSaving = false;
                    SampleAdded?.Invoke(this, EventArgs.Empty);
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            _closeSave = false;
            IsSaving = false;
            wc.Dispose();
        }
        public event EventHandler SampleAdded;

        // Kept apart so the sample's commands run (e.g. under test) where the window types cannot
        // be loaded.
        protected virtual void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Quick-add steps, repeated for paddocks, drenches and individuals: set the busy flag,
        /// require a non-blank name, reuse an existing entry whose name matches ignoring case, and
        /// otherwise ask the server to create one for the sample's lab. Example: typing "North"
        /// when "north" exists selects that mob and clears the text without sending a request.
        /// </summary>
        private void AddClientMob()
        {
            if (IsAddingMob)
            {
                MessageBox.Show("Adding Mob progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsAddingMob = true;

            if (Sample == null)
                return;

            if (string.IsNullOrWhiteSpace(MobName))
            {
                MessageBox.Show("Please enter the mob name");
                IsAddingMob = false;
                return;
            }

            // Both sides are lowercased, so names that differ only in letter case count as the
            // same mob.
            var existingMobs = Mobs.Where(v => v.MobName.ToLower() == MobName.ToLower());

            if (existingMobs.Any())
            {
                SelectedMob = existingMobs.First();
                MobName = "";
                IsAddingMob = false;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addMob_wc_DownloadStringCompleted;
            // The name goes into the query string, so it is URL-encoded; spaces or ampersands
            // would otherwise break the parameters.
            var mobName = HttpUtility.UrlEncode(MobName);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientMob/?labID=" + Sample.LabID.ToString() + "&MobName=" + mobName));
        }

        /// <summary>
        /// A returned mob with a blank name is treated as a rejection and reported as a missing
        /// name. A usable mob is added to the list and selected, which writes its id onto Sample
        /// and, for an individual sample, loads that mob's individuals. IsAddingMob is cleared on
        /// every path.
        /// </summary>
        private void addMob_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addMob_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var mob = JsonConvert.DeserializeObject<Mob>(e.Result);
                if (mob != null && !string.IsNullOrWhiteSpace(mob.MobName))
                {
                    Mobs.Add(mob);
                    SelectedMob = mob;
                }
                else
                {
                    MessageBox.Show("Please enter the mob name");
                    MobName = "";
                    IsAddingMob = false;
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();

            IsAddingMob = false;
        }

        private void AddPaddock()
        {
            if (IsAddingPaddock)
            {
                MessageBox.Show("Adding Paddock in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsAddingPaddock = true;

            if (Sample == null)
                return;

            if (string.IsNullOrWhiteSpace(PaddockName))
            {
                MessageBox.Show("Please enter the paddock name");
                IsAddingPaddock = false;
                return;
            }

            var existingPaddocks = Paddocks.Where(v => v.PaddockName.ToLower() == PaddockName.ToLower());

            if (existingPaddocks.Any())
            {
                SelectedPaddock = existingPaddocks.First();
                PaddockName = "";
                IsAddingPaddock = false;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addPaddock_wc_DownloadStringCompleted;
            var paddockName = HttpUtility.UrlEncode(PaddockName);
            // Paddock creation follows the mob steps; the new paddock is appended and selected,
            // which writes its id to Sample.PaddockID.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientPaddock/?labID=" + Sample.LabID.ToString() + "&paddockName=" + paddockName));
        }

        private void addPaddock_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addPaddock_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var paddock = JsonConvert.DeserializeObject<Paddock>(e.Result);
                if (paddock != null && !string.IsNullOrWhiteSpace(paddock.PaddockName))
                {
                    Paddocks.Add(paddock);
                    SelectedPaddock = paddock;
                }
                else
                {
                    MessageBox.Show("Please enter the paddock name");
                    PaddockName = "";
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();

            IsAddingPaddock = false;
        }

        private void AddClientDrench()
        {
            if (IsAddingDrench)
            {
                MessageBox.Show("Adding Drench in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsAddingDrench = true;

            if (Sample == null)
                return;

            if (string.IsNullOrWhiteSpace(DrenchName))
            {
                MessageBox.Show("Please enter the drench name");
                IsAddingDrench = false;
                return;
            }

            // Drench names match ignoring case. A match is selected directly, which writes its
            // DrenchID onto Sample and may start the DrenchSmart sample lookup.
            var existingDrenches = Drenches.Where(v => v.DrenchName.ToLower() == DrenchName.ToLower());
            if(existingDrenches.Any())
            {
                SelectedDrench = existingDrenches.First();
                DrenchName = "";
                IsAddingDrench = false;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addDrench_wc_DownloadStringCompleted;
            var drenchName = HttpUtility.UrlEncode(DrenchName);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientDrench/?labID=" + Sample.LabID.ToString() + "&drenchName=" + drenchName));
        }

        private void addDrench_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addDrench_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var drench = JsonConvert.DeserializeObject<DrenchLookup>(e.Result);
                if (drench != null && !string.IsNullOrWhiteSpace(drench.DrenchName))
                {
                    Drenches.Add(drench);
                    SelectedDrench = drench;
                }
                else
                {
                    MessageBox.Show("Please enter the drench name");
                    DrenchName = "";
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();

            IsAddingDrench = false;
        }

        /// <summary>
        /// New individuals belong to the selected mob, so SelectedMob.MobID goes into the request.
        /// IndividualEnabled is true only when a mob whose id is not -1 is selected and CanEdit
        /// holds.
        /// </summary>
        private void AddClientIndividual()
        {
            if (IsAddingIndividual)
            {
                MessageBox.Show("Adding Individual in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsAddingIndividual = true;

            if (Sample == null)
                return;

            if(string.IsNullOrWhiteSpace(IndividualName))
            {
                MessageBox.Show("Please enter the individuals name");
                IsAddingIndividual = false;
                return;
            }

            // Compares against the wrapped lookup's IndividualName, ignoring case.
            var existingSampleIndividuals = Individuals.Where(v => v.Data.IndividualName.ToLower() == IndividualName.ToLower());

            if(existingSampleIndividuals.Any())
            {
                SelectedIndividual = existingSampleIndividuals.First();
                IndividualName = "";
                IsAddingIndividual = false;
                return;
            }

            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += addIndividual_wc_DownloadStringCompleted;
            var individualName = HttpUtility.UrlEncode(IndividualName);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/addClientIndividual/?labID=" + Sample.LabID.ToString() + "&MobID="+ SelectedMob.MobID.ToString() +"&IndividualName=" + individualName));
        }

        /// <summary>
        /// The returned lookup is wrapped in a new item view model before it joins the list and
        /// becomes the selection.
        /// </summary>
        private void addIndividual_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= addIndividual_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var individual = JsonConvert.DeserializeObject<IndividualLookup>(e.Result);

                if (individual != null && !string.IsNullOrWhiteSpace(individual.IndividualName))
                {
                    var item = new IndividualLookupItemViewModel(individual);
                    Individuals.Add(item);
                    SelectedIndividual = item;
                    RaisePropertyChanged(()=>SelectedIndividual);
                }
                else
                {
                    MessageBox.Show("Please enter the individuals name");
                    IndividualName = "";
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();

            IsAddingIndividual = false;
        }


        #endregion

        #region Public Properties

        /// <summary>
        /// Backed by Sample.Rejected rather than a field: with no Sample the getter returns false
        /// and a set value is dropped. CanEdit reads this value, so it is notified too.
        /// </summary>
        public bool IsRejected
        {
            get
            {
                if (Sample == null)
                    return false;
                return Sample.Rejected;
            }
            set
            {
                if (value != IsRejected)
                {
                    if (Sample != null)
                        Sample.Rejected = value;

                    RaisePropertyChanged(() => CanEdit);
                    RaisePropertyChanged(() => IsRejected);
                }
            }
        }

        /// <summary>
        /// Example: with no mob selected, with the add-new mob (id -1), or with a read-only or
        /// locked sample, individual entry is disabled.
        /// </summary>
        public bool IndividualEnabled
        {
            get { return SelectedMob != null && SelectedMob.MobID != -1 && CanEdit; }
        }

        public string IndividualName
        {
            get { return _IndividualName; }
            set
            {
                if (!string.Equals(value, IndividualName))
                {
                    _IndividualName = value;
                    RaisePropertyChanged(() => IndividualName);
                }
            }
        }

        public string MobName
        {
            get { return _MobName; }
            set
            {
                if (!string.Equals(value, MobName))
                {
                    _MobName = value;
                    RaisePropertyChanged(() => MobName);
                }
            }
        }

        public string DrenchName
        {
            get { return _drenchName; }
            set
            {
                if (!string.Equals(value, DrenchName))
                {
                    _drenchName = value;
                    RaisePropertyChanged(() => DrenchName);
                }
            }
        }

        public string PaddockName
        {
            get { return _paddockName; }
            set
            {
                if (!string.Equals(value, PaddockName))
                {
                    _paddockName = value;
                    RaisePropertyChanged(() => PaddockName);
                }
            }
        }

        /// <summary>
        /// Backed by Sample.IsIndividual. Switching it off clears the sample's IndividualID and the
        /// selection. Either way, if a mob is selected LoadIndividuals runs: it clears the list
        /// when the flag is off and fetches the mob's individuals when it is on.
        /// </summary>
        public bool IsIndividual
        {
            get
            {
                if (Sample == null)
                    return false;
                return Sample.IsIndividual;
            }
            set
            {
                if (value != IsIndividual)
                {
                    if (Sample != null)
                    {
                        Sample.IsIndividual = value;

                        if (!Sample.IsIndividual)
                        {
                            Sample.IndividualID = null;
                            SelectedIndividual = null;
                        }
                    }
                    RaisePropertyChanged(() => IsIndividual);
                    RaisePropertyChanged(() => ShowIndividual);
                    if (SelectedMob != null)
                        LoadIndividuals();
                }
            }
        }

        /// <summary>
        /// A null value on Sample, or no Sample at all, reads as false.
        /// </summary>
        public bool StockPerformanceConcern
        {
            get
            {
                if (Sample != null && Sample.StockPerformanceConcern.HasValue)
                    return Sample.StockPerformanceConcern.Value;
                return false;
            }
            set
            {
                Sample.StockPerformanceConcern = value;
                RaisePropertyChanged(() => StockPerformanceConcern);
            }
        }

        public bool ShowIndividual
        {
            get
            {
                return IsIndividual;
            }
        }

        /// <summary>
        /// Each ShowAdd property is true when the selected entry carries id -1; the quick-add
        /// handlers replace that selection with the created item.
        /// </summary>
        public bool ShowAddIndividual { get { return SelectedIndividual != null && SelectedIndividual.Data.IndividualID == -1; } }

        /// <summary>
        /// DrenchID is nullable, and GetValueOrDefault makes a null id compare as 0, not -1.
        /// </summary>
        public bool ShowAddDrench { get { return SelectedDrench != null && SelectedDrench.DrenchID.GetValueOrDefault() == -1; } }

        public bool ShowAddMob { get { return SelectedMob != null && SelectedMob.MobID == -1; } }

        public bool ShowAddPaddock { get { return SelectedPaddock != null && SelectedPaddock.PaddockID == -1; } }

        public int LabID
        {
            get { return _labId; }
            set
            {
                if (value != LabID)
                {
                    _labId = value;
                    RaisePropertyChanged(() => LabID);
                }
            }
        }

        /// <summary>
        /// Replacing the sample refreshes what depends on it. CanEdit, IsRejected and
        /// StockPerformanceConcern are notified, particle totals and the test submission comment
        /// reload for the new sample, and IndividualOnly is recomputed against Mobs. Assigning null
        /// clears the totals, the comment and IndividualOnly.
        /// </summary>
        public Sample Sample
        {
            get { return _sample; }
            set
            {
                if (!Equals(value, Sample))
                {
                    _sample = value;
                    RaisePropertyChanged(() => Sample);
                    RaisePropertyChanged(() => CanEdit);
                    RaisePropertyChanged(() => IsRejected);
                    RaisePropertyChanged(() => StockPerformanceConcern);
                    LoadSampleParticleTypeGroupTotal();
                    LoadTestSubmissionComment();

                    SetupIndividualForMob();
                }
            }
        }

        public DrenchSmartSample DrenchSmartSample
        {
            get { return _drenchSmartSample; }
            set
            {
                if (!Equals(value, DrenchSmartSample))
                {
                    _drenchSmartSample = value;
                    RaisePropertyChanged(() => DrenchSmartSample);
                }
            }
        }

        public DrenchSmartDrench SelectedDrenchSmartDrench
        {
            get { return _selectedDrenchSmartDrench; }
            set
            {
                if (!Equals(value, SelectedDrenchSmartDrench))
                {
                    _selectedDrenchSmartDrench = value;
                    RaisePropertyChanged(() => SelectedDrenchSmartDrench);
                }
            }
        }

        public DrenchSmartDrenchCollection DrenchSmartDrenches
        {
            get { return _drenchSmartDrenches; }
            set
            {
                if (!Equals(value, DrenchSmartDrenches))
                {
                    _drenchSmartDrenches = value;
                    RaisePropertyChanged(() => DrenchSmartDrenches);
                }
            }
        }

        public Sample OrigSample
        {
            get { return _origSample; }
            set
            {
                if (!Equals(value, OrigSample))
                {
                    _origSample = value;
                    RaisePropertyChanged(() => OrigSample);
                }
            }
        }

        public IEnumerable<SampleTypeLookup> SampleTypes
        {
            get
            {
                return _sampletypes;
            }
            set
            {
                if (!Equals(value, SampleTypes))
                {
                    _sampletypes = value;
                    RaisePropertyChanged(() => SampleTypes);
                }
            }
        }

        /// <summary>
        /// Together with the SelectedDrench setter, this starts the DrenchSmart sample lookup once
        /// the sample has no DrenchSmartSampleID and both a sample type and a drench with a
        /// DrenchSmartDrenchID are known; whichever of the two is selected second starts it. Sample
        /// must be set.
        /// </summary>
        public SampleTypeLookup SelectedSampleType
        {
            get { return _selectedSampletype; }
            set
            {
                if (!Equals(value, SelectedSampleType))
                {
                    _selectedSampletype = value;
                    RaisePropertyChanged(() => SelectedSampleType);

                    if (Sample.DrenchSmartSampleID == null && SelectedDrench != null && SelectedDrench.DrenchSmartDrenchID != null)
                        LoadDrenchSmartSample();
                }
            }
        }

        public ObservableCollection<StockCondition> StockConditions
        {
            get{return _StockConditions;}
            set { _StockConditions = value; RaisePropertyChanged(() => StockConditions);}
        }

        /// <summary>
        /// There is no equality check, so every assignment notifies. A null selection leaves
        /// Sample.StockConditionID as it was.
        /// </summary>
        public StockCondition SelectedStockCondition
        {
            get { return _SelectedStockCondition; }
            set { _SelectedStockCondition = value;
                RaisePropertyChanged(() => SelectedStockCondition);

                if (value != null)
                    Sample.StockConditionID = value.StockConditionId;
            }
        }

        public ObservableCollection<Paddock> Paddocks
        {
            get
            {
                return _paddocks;
            }
            set
            {
                if (!Equals(value, Paddocks))
                {
                    _paddocks = value;
                    RaisePropertyChanged(() => Paddocks);
                }
            }
        }

        public ObservableCollection<DrenchLookup> Drenches
        {
            get
            {
                return _drenches;
            }
            set
            {
                if (!Equals(value, Drenches))
                {
                    _drenches = value;
                    RaisePropertyChanged(() => Drenches);
                }
            }
        }

        /// <summary>
        /// A non-null drench writes its DrenchID onto the sample; null leaves Sample.DrenchID
        /// unchanged. DrenchSelected and ShowAddDrench depend on the selection, so they are
        /// notified too.
        /// </summary>
        public DrenchLookup SelectedDrench
        {
            get { return _selectedDrench; }
            set
            {
                if (!Equals(value, SelectedDrench))
                {
                    _selectedDrench = value;
                    if (value != null)
                    {
                        Sample.DrenchID = value.DrenchID;

                        if (Sample.DrenchSmartSampleID == null && SelectedSampleType != null)
                        {
                            if (value.DrenchSmartDrenchID != null)
                                LoadDrenchSmartSample();
                        }
                    }

                    RaisePropertyChanged(() => SelectedDrench);
                    RaisePropertyChanged(() => DrenchSelected);
                    RaisePropertyChanged(() => ShowAddDrench);
                }
            }
        }

        /// <summary>
        /// A new mob list recomputes IndividualOnly against the sample's MobID.
        /// </summary>
        public MobCollection Mobs
        {
            get { return _mobs; }
            set
            {
                if (!Equals(value, Mobs))
                {
                    _mobs = value;
                    RaisePropertyChanged(() => Mobs);
                    SetupIndividualForMob();
                }
            }
        }

        /// <summary>
        /// There is no equality check, so reassigning the same mob still writes Sample.MobID and
        /// notifies; null writes 0. While loadingMobs is set, the individual-only check and the
        /// individuals reload are skipped. The mob handler clears loadingMobs before it restores
        /// the selection, so that restore does run them.
        /// </summary>
        public Mob SelectedMob
        {
            get { return _selectedMob; }
            set 
            { 
                _selectedMob = value;
                if (SelectedMob != null)
                    Sample.MobID =SelectedMob.MobID;
                else
                    Sample.MobID = 0;
                
                RaisePropertyChanged(() => SelectedMob);
                RaisePropertyChanged(() => ShowAddMob);
                RaisePropertyChanged(() => IndividualEnabled);
                
                if (!loadingMobs)
                {
                    SetupIndividualForMob();
                    if (IsIndividual)
                        LoadIndividuals();
                }
            }
        }

        /// <summary>
        /// Only non-null selections are copied to Sample.PaddockID; clearing the selection keeps
        /// the stored id.
        /// </summary>
        public Paddock SelectedPaddock
        {
            get { return _selectedPaddock; }
            set 
            {
                if (!Equals(value, SelectedPaddock))
                {
                    _selectedPaddock = value;

                    if(value != null)
                        Sample.PaddockID = value.PaddockID;

                    RaisePropertyChanged(() => SelectedPaddock);
                    RaisePropertyChanged(() => ShowAddPaddock);
                }
            }
        }
        
        public ObservableCollection<IndividualLookupItemViewModel> Individuals
        {
            get { return _individuals; }
            set
            {
                if (!Equals(value, Individuals))
                {
                    _individuals = value;
                    RaisePropertyChanged(() => Individuals);
                }
            }
        }

        /// <summary>
        /// GenderEnabled depends on the selected individual's shared flag, so it is notified with
        /// the selection.
        /// </summary>
        public IndividualLookupItemViewModel SelectedIndividual
        {
            get { return _selectedIndividual; }
            set
            {
                if (!Equals(value, SelectedIndividual))
                {
                    _selectedIndividual = value;
                    RaisePropertyChanged(() => SelectedIndividual);
                    RaisePropertyChanged(() => ShowAddIndividual);
                    RaisePropertyChanged(()=>GenderEnabled);
                }
            }
        }


        /// <summary>
        /// False when nothing is selected, or when the individual's data is marked as shared.
        /// </summary>
        public bool GenderEnabled
        {
            get { return SelectedIndividual != null && !SelectedIndividual.Data.IsShared; }
        }



        public AnimalType AnimalType
        {
            get { return _animalType; }
            set
            {
                if (!Equals(value, AnimalType))
                {
                    _animalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }

        /// <summary>
        /// Built once, on the first read: eleven entries from ten years before the current year up
        /// to the current year, oldest first. The list is not rebuilt if the year changes later.
        /// </summary>
        public ObservableCollection<int> Years
        {
            get
            {
                if (_Years == null)
                {
                    _Years = new ObservableCollection<int>();
                    var currentYear = DateTime.Now.Year;
                    for (var i = 10; i >= 0; i--)
                    {
                        _Years.Add(currentYear - i);
                    }
                }
                return _Years;
            }
        }

        public ObservableCollection<Gender> Genders
        {
            get { return _Genders; }
            set
            {
                if (!Equals(value, Genders))
                {
                    _Genders = value;
                    RaisePropertyChanged(() => Genders);
                }
            }
        }

        public Gender SelectedGender
        {
            get { return _selectedGender; }
            set
            {
                if (!Equals(value, SelectedGender))
                {
                    _selectedGender = value;
                    RaisePropertyChanged(() => SelectedGender);
                }
            }
        }


        public IEnumerable<StockClassLookup> StockClasses
        {
            get { return _stockClasses; }
            set {

                if (!Equals(value, StockClasses))
                {
                    _stockClasses = value;
                    RaisePropertyChanged(() => StockClasses);
                }
            }
        }

        /// <summary>
        /// Unlike the paddock and drench setters, a null selection here clears Sample.StockClassId.
        /// </summary>
        public StockClassLookup SelectedStockClass
        {
            get { return _selectedStockClass; }
            set
            {
                if(!Equals(value, SelectedStockClass))
                {
                    _selectedStockClass = value;

                    if (value != null)
                        Sample.StockClassId = value.StockClassID;
                    else
                        Sample.StockClassId = null;

                    RaisePropertyChanged(() => SelectedStockClass);
                }
            }
        }
        #endregion

        #region Loading Functions

        /// <summary>
        /// The sample id goes straight into the query string; the result arrives in
        /// wc_sample_DownloadStringCompleted.
        /// </summary>
        private void LoadSample(int sampleId)
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_sample_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnSample/?sampleID=" + sampleId));
        }

        /// <summary>
        /// Deserializes the same JSON twice, so Sample and OrigSample start as two separate objects
        /// holding the same data. IsIndividual and ShowIndividual read through Sample and have no
        /// backing field, so they are notified explicitly. The lookups then load for the sample's
        /// lab.
        /// </summary>
        private void wc_sample_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_sample_DownloadStringCompleted;
            if (e.Error == null)
            {
                Sample = JsonConvert.DeserializeObject<Sample>(e.Result);
                OrigSample = JsonConvert.DeserializeObject<Sample>(e.Result);
                RaisePropertyChanged(() => IsIndividual);
                RaisePropertyChanged(() => ShowIndividual);

                LoadLookups();
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        public string TestSubmissionComment
        {
            get { return _TestSubmissionComment; }
            set { if (!string.Equals(value, TestSubmissionComment))
            {
                _TestSubmissionComment = value;
                RaisePropertyChanged(()=>TestSubmissionComment);
            }
            }
        }

        /// <summary>
        /// With no sample, the comment is cleared; otherwise it is fetched by the sample's lab id,
        /// and the response is a JSON string. A failed request also clears the comment.
        /// </summary>
        private void LoadTestSubmissionComment()
        {
            if (Sample == null)
            {
                TestSubmissionComment = null;
                return;
            }
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_LoadTestSubmissionComment_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/TestSubmissionComment/?labId=" + Sample.LabID));
        }

        void wc_LoadTestSubmissionComment_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_LoadTestSubmissionComment_DownloadStringCompleted;

            if (e.Error == null)
            {
                TestSubmissionComment = JsonConvert.DeserializeObject<string>(e.Result);
            }
            else
            {
                TestSubmissionComment = null;
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Needs a sample, a drench and a sample type. The query combines the lab, the drench's
        /// DrenchSmartDrenchID and whether the type is a larval culture.
        /// </summary>
        private void LoadDrenchSmartSample()
        {
            if (Sample == null || SelectedDrench == null || SelectedSampleType == null)
                return;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_dssample_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnDrenchSmartSamplesByLabIdDsdIdandBoolean/?labId=" + Sample.LabID +"&DrenchSmartDrenchID="+ SelectedDrench.DrenchSmartDrenchID + " &islarvalculture=" + SelectedSampleType.isLarvalCulture));
        }

        /// <summary>
        /// Stores the returned nullable id directly on Sample, and no property is notified. Once
        /// the id is non-null, the drench and sample type setters stop requesting it.
        /// </summary>
        private void wc_dssample_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_dssample_DownloadStringCompleted;
            if (e.Error == null)
                Sample.DrenchSmartSampleID = JsonConvert.DeserializeObject<int?>(e.Result);
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        /// <summary>
        /// Returns the started client, or null when there is no sample; LoadLookups ignores the
        /// return value.
        /// </summary>
        private WebClient LoadPaddocks()
        {
            if (Sample == null)
                return null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += paddocks_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnPaddocksByLabId/?labId=" + Sample.LabID));
            return wc;
        }

        /// <summary>
        /// The sample's PaddockID is read when the response arrives; then the list is replaced and
        /// the matching paddock is reselected. With no match, the selection stays as it was.
        /// </summary>
        private void paddocks_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= paddocks_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var paddockId = Sample.PaddockID;
                var paddocks = JsonConvert.DeserializeObject<List<Paddock>>(e.Result);
                Paddocks = new ObservableCollection<Paddock>(paddocks);

                if (paddockId.HasValue)
                {
                    var findPaddock = Paddocks.Where(v => v.PaddockID == paddockId.Value);
                    if (findPaddock.Any())
                        SelectedPaddock = findPaddock.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private WebClient LoadStockConditions()
        {
            if (Sample == null)
                return null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += stockConditions_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/stockconditions/"));
            return wc;
        }

        /// <summary>
        /// Same steps as the paddocks: capture the stored id, replace the list, and reselect by
        /// StockConditionId when it is found.
        /// </summary>
        private void stockConditions_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= stockConditions_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var StockConditionID = Sample.StockConditionID;
                var stockConditions = JsonConvert.DeserializeObject<List<StockCondition>>(e.Result);
                StockConditions = new ObservableCollection<StockCondition>(stockConditions);

                if (StockConditionID.HasValue)
                {
                    var findStockCondition = StockConditions.Where(v => v.StockConditionId == StockConditionID.Value);
                    if (findStockCondition.Any())
                        SelectedStockCondition = findStockCondition.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        #region Mobs

        /// <summary>
        /// loadingMobs is set before the request, so selection changes during the load skip
        /// individual loading.
        /// </summary>
        private WebClient LoadMobs()
        {
            if (Sample == null)
            {
                return null;
            }
            loadingMobs = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += mobs_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnMobsByLabID/?labID=" + Sample.LabID));
            return wc;
        }

        /// <summary>
        /// The MobID is captured before Mobs is replaced. The Mobs setter recomputes
        /// IndividualOnly, loadingMobs is cleared, and then the matching mob is selected, which
        /// reloads individuals for an individual sample.
        /// </summary>
        private void mobs_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= mobs_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                int? mobId = Sample.MobID;
                Mobs = JsonConvert.DeserializeObject<MobCollection>(e.Result);
                loadingMobs = false;

                if (mobId.HasValue)
                {
                    var mobs = Mobs.Where(v => v.MobID == mobId.Value);
                    if (mobs.Any())
                        SelectedMob = mobs.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
        #endregion

        #region Animal Type

        /// <summary>
        /// The lab's animal type replaces the previous value as a whole.
        /// </summary>
        private WebClient LoadAnimalType()
        {
            if (Sample == null)
                return null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += AnimalType_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnAnimalTypeByLabID/?labID=" + Sample.LabID));
            return wc;
        }

        private void AnimalType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= AnimalType_wc_DownloadStringCompleted;
            if (e.Error == null)
                AnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        #endregion

        /// <summary>
        /// Example: a selected mob with id 12 fetches active individuals for that mob and the
        /// sample's lab. A selected mob with id -1 or 0 clears the list. With no mob selected but
        /// Sample.MobID 7, the endpoint keyed by mob alone is used.
        /// </summary>
        private void LoadIndividuals()
        {
            if (!IsIndividual)
            {
                Individuals = null;
                SelectedIndividual = null;
                return;
            }

            if (SelectedMob != null)
            {
                if(SelectedMob.MobID > 0)
                {
                    var wc = WebFactory.ReturnWebClient();
                    wc.DownloadStringCompleted += individuals_wc_DownloadStringCompleted;
                    wc.DownloadStringAsync(
                        WebFactory.BuildUri(
                            $"api/sample/returnActiveIndividualsByMobLabId/?MobID={SelectedMob.MobID}&LabId={Sample.LabID}"));
                }
                else
                {
                    Individuals = null;
                    SelectedIndividual = null;
                }
                return;
            }
            if (Sample.MobID > 0)
            {
                var wc = WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += individuals_wc_DownloadStringCompleted;
                wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnActiveIndividualsByMob/?MobID=" + Sample.MobID));
                return;
            }
            Individuals = null;
            SelectedIndividual = null;
        }

        /// <summary>
        /// Restores the sample's IndividualID when it is in the list. Otherwise it picks the second
        /// entry when the list has more than one, or else the only entry; for example, [A, B, C]
        /// with no match selects B. An empty list leaves the selection unchanged.
        /// </summary>
        private void individuals_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= individuals_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var individualId = Sample.IndividualID;
                var individualLookups = JsonConvert.DeserializeObject<IEnumerable<IndividualLookup>>(e.Result);
                Individuals = new ObservableCollection<IndividualLookupItemViewModel>(individualLookups.Select(v => new IndividualLookupItemViewModel(v)));

                if (individualId.HasValue)
                {
                    var findIndividual = Individuals.Where(v => v.Data.IndividualID == individualId.Value);
                    if (findIndividual.Any())
                        SelectedIndividual = findIndividual.First();
                    else if (Individuals.Any())
                    {
                        if (Individuals.Count > 1)
                            SelectedIndividual = Individuals.Skip(1).First();
                        else
                            SelectedIndividual = Individuals.First();
                    }
                }
                else if (Individuals.Any())
                {
                    if (Individuals.Count > 1)
                        SelectedIndividual = Individuals.Skip(1).First();
                    else
                        SelectedIndividual = Individuals.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private WebClient LoadSampleTypes()
        {
            if (Sample == null)
                return null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Sampletypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/returnSampleTypesByLabID/?labID=" + Sample.LabID));
            return wc;
        }

        /// <summary>
        /// For a stored sample (SampleID above zero), types flagged SplitToFECFSC are dropped. The
        /// sample's type is then reselected, falling back to the first type; the selection may
        /// start the DrenchSmart lookup.
        /// </summary>
        private void Sampletypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Sampletypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var sampleTypeId = Sample.SampleTypeID;
                var samples = JsonConvert.DeserializeObject<IEnumerable<SampleTypeLookup>>(e.Result);
                if (Sample != null && Sample.SampleID > 0) {
                    samples = samples.Where(v => !v.SplitToFECFSC);
                }
                SampleTypes = samples.ToList();

                var findSampleTypes = SampleTypes.Where(v => v.SampleTypeID == sampleTypeId);
                if (findSampleTypes.Any())
                    SelectedSampleType = findSampleTypes.First();
                else if (SampleTypes.Any())
                    SelectedSampleType = SampleTypes.First();
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private WebClient LoadDrenches()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Drenches_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/DrenchesByLabIDandSampleID/?labID=" + Sample.LabID + "&SampleId=" + Sample.SampleID));
            return wc;
        }

        /// <summary>
        /// If the first drench carries a DrenchSmartSampleID, that drench is selected outright;
        /// otherwise the drench matching the sample's DrenchID is selected when it is present.
        /// </summary>
        private void Drenches_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Drenches_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var drenchId = Sample.DrenchID;
                var data = JsonConvert.DeserializeObject<List<DrenchLookup>>(e.Result);
                Drenches = new ObservableCollection<DrenchLookup>(data);

                if (Drenches.Any())
                {
                    if (Drenches.First().DrenchSmartSampleID != null)
                        SelectedDrench = Drenches.First();
                    else
                    {
                        var findDrench = Drenches.Where(v => v.DrenchID == drenchId);
                        if (findDrench.Any())
                            SelectedDrench = findDrench.First();
                    }
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        /// <summary>
        /// Keyed on this view model's LabID rather than Sample.LabID, with the lab id as a path
        /// segment.
        /// </summary>
        private void LoadDrenchSmartDrenches()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += DrenchSmartDrenches_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/DrenchSmartDrenchesByLabID/" + LabID));
        }

        /// <summary>
        /// A blank response gives a null collection and is not deserialized.
        /// </summary>
        private void DrenchSmartDrenches_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= DrenchSmartDrenches_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                if (string.IsNullOrWhiteSpace(e.Result))
                    DrenchSmartDrenches = null;
                else
                    DrenchSmartDrenches = JsonConvert.DeserializeObject<DrenchSmartDrenchCollection>(e.Result);
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        /// <summary>
        /// A request that is still running is cancelled before the new one starts, and the handler
        /// drops cancelled results, so an older response cannot overwrite newer labels.
        /// </summary>
        private void LoadLabels()
        {
            if (wcLabels != null && wcLabels.IsBusy)
            {
                wcLabels.CancelAsync();
            }

            wcLabels = WebFactory.ReturnWebClient(); 
            wcLabels.DownloadStringCompleted += Labels_wc_DownloadStringCompleted;
            wcLabels.DownloadStringAsync(WebFactory.BuildUri("api/label/returnActiveLabelsByLabID/?LabID=" + Sample.LabID));
        }

        /// <summary>
        /// Cancelled clients are still detached and disposed here.
        /// </summary>
        private void Labels_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Labels_wc_DownloadStringCompleted;

            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    var data = JsonConvert.DeserializeObject<IEnumerable<Label>>(e.Result);
                    Labels = new ObservableCollection<Label>(data);
                }
                else
                    WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public ObservableCollection<Label> Labels
        {
            get { return _Labels; }
            set
            {
                if (!Equals(value, Labels))
                {
                    _Labels = value;
                    RaisePropertyChanged(() => Labels);
                }
            }
        }

        /// <summary>
        /// Clears the totals first, so the previous sample's figures disappear at once and stay
        /// cleared when Sample is null.
        /// </summary>
        private WebClient LoadSampleParticleTypeGroupTotal()
        {
            SampleParticleTypeGroupTotal = null;
            if (Sample == null)
                return null;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += SampleParticleTypeGroupTotal_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/SampleParticleTypeGroupTotal/?sampleId=" + Sample.SampleID));

            return wc;
        }

        void SampleParticleTypeGroupTotal_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= SampleParticleTypeGroupTotal_wc_DownloadStringCompleted;
            if (e.Error == null)
                SampleParticleTypeGroupTotal = JsonConvert.DeserializeObject<IEnumerable<SampleParticleTypeGroupTotalResult>>(e.Result);
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        public IEnumerable<SampleParticleTypeGroupTotalResult> SampleParticleTypeGroupTotal
        {
            get { return _SampleParticleTypeGroupTotal; }
            set { if (!Equals(SampleParticleTypeGroupTotal, value))
            {
                _SampleParticleTypeGroupTotal = value;
                RaisePropertyChanged(()=>SampleParticleTypeGroupTotal);
            }
            }
        }

        /// <summary>
        /// The genders list does not depend on the sample or the lab.
        /// </summary>
        private void LoadGenders()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Genders_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/OfflineDataSync/Genders"));
        }

        /// <summary>
        /// The gender is restored from the selected individual's GenderId only if the individuals
        /// have already loaded when this response arrives; otherwise SelectedGender stays unset.
        /// </summary>
        private void Genders_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Drenches_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                int? genderId = null;
                if (SelectedIndividual != null)
                    genderId = SelectedIndividual.GenderId;

                var genders = JsonConvert.DeserializeObject<List<Gender>>(e.Result);
                Genders = new ObservableCollection<Gender>(genders);
                if (genderId != null)
                {
                    var gender = Genders.Where(v=> v.Id == genderId);
                    if (gender.Any())
                        SelectedGender = gender.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        private void LoadStockClasses()
        {
            if (Sample == null)
                return;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += StockClasses_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/staffsubmission/AnimalStockClassesByLabId/?labID=" + Sample.LabID));
        }

        /// <summary>
        /// The blank entry is inserted at index 0 before the list is published; the sample's
        /// StockClassId is then matched by id.
        /// </summary>
        private void StockClasses_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= StockClasses_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var stockClasses = JsonConvert.DeserializeObject<IList<StockClassLookup>>(e.Result);
                stockClasses.Insert(0, new StockClassLookup());//makes it so null can be chosen
                var stockClassId = Sample.StockClassId;
                StockClasses = stockClasses;

                if(stockClassId.HasValue)
                {
                    var stockClasss = StockClasses.Where(v => v.StockClassID == stockClassId.Value);
                    if (stockClasss.Any())
                        SelectedStockClass = stockClasss.First();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
       
        #endregion

        #region can edit
        // A sample that has been completed or rejected can not have changes made,
        // unless a user with special permissions selects it.
        public bool CanEdit { get { return IsNotReadonly && Sample != null && (!Sample.Date_Completed.HasValue && !IsRejected || (WebFactory.Staff != null && WebFactory.Staff.MarkupControllerPerm)); } }
        #endregion

        #region IndividualOnly
        /// <summary>
        /// Uses the sample's MobID, not SelectedMob. A mob flagged IndividualOnly forces
        /// IsIndividual on, which loads individuals when a mob is selected. With no match, no mobs
        /// or no sample, the flag is false; turning the flag off does not reset IsIndividual.
        /// </summary>
        private void SetupIndividualForMob()
        {
            if(Mobs == null || Sample == null)
            {
                IndividualOnly = false;
                return;
            }
            var mobs = Mobs.Where(v => v.MobID == Sample.MobID);
            if (mobs.Any())
            {
                var mob = mobs.First();
                IndividualOnly = mob.IndividualOnly.HasValue && mob.IndividualOnly.Value;
                if (IndividualOnly)
                    IsIndividual = true;
            }
            else
            {
                IndividualOnly = false;
            }
        }

        private bool _IndividualOnly;

        /// <summary>
        /// IsIndividialEnabled is derived from this flag, so it is notified too.
        /// </summary>
        public bool IndividualOnly
        {
            get { return _IndividualOnly; }
            set
            {
                if (value != IndividualOnly)
                {
                    _IndividualOnly = value;
                    RaisePropertyChanged("IndividualOnly");
                    RaisePropertyChanged(()=>IsIndividialEnabled);
                }
            }
        }

        /// <summary>
        /// False when the mob requires individual sampling, which keeps IsIndividual fixed, or when
        /// the view is read-only.
        /// </summary>
        public bool IsIndividialEnabled => !IndividualOnly && IsNotReadonly;

        #endregion

        public string WindowTitle => IsNotReadonly ? "Edit Sample" : "View Sample";


        /// <summary>
        /// Null only when there is no sample; a sample's null NotTreated reads as false. Setting
        /// true clears Last_Treated and selects the drench that has no DrenchID, so Drenches must
        /// already be loaded. If no such drench exists, FirstOrDefault gives null, and that null
        /// selection leaves Sample.DrenchID unchanged.
        /// </summary>
        public bool? NotTreated
        {
            get
            {
                if (Sample == null)
                    return null;
                return Sample.NotTreated == null ? false : Sample.NotTreated;
            }
            set
            {
                if (Sample == null)
                    return;

                Sample.NotTreated = value;
                if(value.HasValue && value.Value)
                {
                    Last_Treated = null;
                    var firstDrench = Drenches.Where(d => d.DrenchID == null);
                    SelectedDrench = firstDrench.FirstOrDefault();
                }
                RaisePropertyChanged("NotTreated");
            }
        }

        /// <summary>
        /// Backed by Sample: with no sample it reads as null and ignores sets.
        /// </summary>
        public DateTime? Last_Treated
        {
            get
            {
                if (Sample == null)
                    return null;
                return Sample.Last_Treated;
            }
            set
            {
                if (Sample == null)
                    return;

                Sample.Last_Treated = value;
                RaisePropertyChanged("Last_Treated");
            }
        }

        #region Dispose

        /// <summary>
        /// The commands are disposed only on explicit disposal, when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateSampleCommand.Dispose();
                AddSampleCommand.Dispose();
                AddDrenchCommand.Dispose();
                AddMobCommand.Dispose();
                AddIndividualCommand.Dispose();

                PrintLabelCommand.Dispose();
                OpenTestSubmissionCommand.Dispose();
                AddPhotoCommand.Dispose();
                RecommendationCommand.Dispose();
                EnterCountsCommand.Dispose();
                ReviewMarkupCommand.Dispose();

            }
        }
        #endregion
    }
}
