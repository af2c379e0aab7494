/*
 * Backs a WPF screen that maintains labels grouped under animal types, reading lookups and label
 * records from a web API as JSON through one-shot WebClient async calls and posting edits back.
 * The user picks an animal type, which loads its labels. Picking a label fetches it into Label,
 * the edited copy, and OrigLabel, the baseline, and HasChanges compares the two. Changing either
 * selection while edits are pending shows a save prompt. Yes parks the new choice until the upload
 * callback applies it after a good save, and Cancel restores the old selection. IsSaving blocks
 * overlapping uploads, and CloseSave, CloseView and LabelAdded let the owning window react to
 * saving and closing.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using ValvaRex.Validation;
using ObvoTia.Helpers;
using RalreTra.Models;
using RalreTra.ViewModels;
using Newtonsoft.Json;
using RalreTra.Shared;
using RalreTra.Controls;
using NorvoVio.Helpers;
using NorvoVio.Models;


namespace NorvoVio.ViewModels
{
    public class LabelViewModel : ViewModelBase
    {
        /// <summary>
        /// True from the moment an update or add upload starts until its completion handler runs;
        /// UpdateLabel, AddLabel and CloseSave refuse to go on while it is set.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _AddCommand;
        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set only by CloseSave just before an update, so the upload callback raises CloseView
        /// after a successful save; every path through that callback clears it again.
        /// </summary>
        private bool _closeSave;
        private RelayCommand _UpdateCommand;

        #region Constructor

        /// <summary>
        /// LoadAnimalTypes only starts an async download, so AnimalTypes is still null when the
        /// constructor returns and is filled later by the completion handler.
        /// </summary>
        public LabelViewModel()
        {
            SetupCommands();

            LoadLookups();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so commands and the animal type download are
        /// set up too, then starts a blank Label tied to the given type while OrigLabel stays null.
        /// </summary>
        public LabelViewModel(AnimalType animalType)
            : this()
        {
            Label = new Label();

            AnimalType = animalType;
            Label.AnimalTypeID = animalType.AnimalTypeID;
        }

        private void LoadLookups()
        {
            LoadAnimalTypes();
        }

        #endregion

        #region Commands

        /// <summary>
        /// Only execute delegates are given here; each execute method runs its own CanExecute check
        /// and shows a message box when that check fails.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        #region Properties

        #region IsSaving

        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // Compares with the current value so PropertyChanged is raised only on a real
                // change.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        #endregion

        #region AddCommand

        /// <summary>
        /// Command used to add a new label.
        /// </summary>
        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Determines if the label has changes
        /// </summary>
        /// <returns></returns>
        private bool AddCommandCanExecute()
        {
            if (!HasChanges())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Nothing is posted when Label and OrigLabel do not differ; otherwise AddLabel starts the
        /// upload and the result arrives in addLabel_wc_uploadStringCompleted.
        /// </summary>
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddLabel();
                return;
            }

            MessageBox.Show("No information detected");

            return;
        }

        #endregion

        #region AddNewWindowCommand

        /// <summary>
        /// Command used to open the window for adding a new label.
        /// </summary>
        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        /// <summary>
        /// Opens the add dialog modally with this same view model as its DataContext, so the dialog
        /// works on this instance's Label; ShowDialog blocks until the dialog closes, then
        /// LoadLabels clears Label and OrigLabel and refetches the list for the selected type.
        /// </summary>
        private void AddNewWindowCommandExecute()
        {
            if (!AddNewWindowCommandCanExecute())
            {
                MessageBox.Show("Please select an AnimalType first.");
                return;
            }

            var v = new TableMaintenanceWindows.AddLabelWindow(SelectedAnimalType) { DataContext = this };
            v.ShowDialog();
            LoadLabels();

            return;
        }

        private bool AddNewWindowCommandCanExecute()
        {
            if (SelectedAnimalType == null)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Returns true when the caller may close now. Saving in progress gives false. No pending
        /// edits gives true. No discards the edits and gives true. Yes on a stored label gives
        /// false now, and the update callback raises CloseView once the save succeeds. Yes on an
        /// unstored label starts AddLabel and gives false. Cancel gives false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            if (HasChanges() == false)
            {
                return true;
            }

            var msgResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (msgResult == MessageBoxResult.No)
            {
                return true;
            }


            if (msgResult == MessageBoxResult.Yes)
            {
                // A LabelID of zero or less is treated as not yet stored, so the add path is used
                // instead of the update path.
                if (Label.LabelID <= 0)
                {
                    AddLabel();
                    return false;
                }
                // Must be set before UpdateLabel starts, because the completion handler reads it
                // to decide whether to raise CloseView.
                _closeSave = true;
                UpdateLabel();
            }

            if (msgResult == MessageBoxResult.Cancel)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Leaves the comparison between the baseline and the edited label to ChangeTrackingHelper;
        /// after LoadLabels both are null, and the AnimalType constructor sets only Label.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigLabel, Label);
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

        /// <summary>
        /// Determines if the label has changes
        /// </summary>
        /// <returns></returns>
        private bool UpdateCommandCanExecute()
        {
            if (!HasChanges())
            {
                return false;
            }

            return true;
        }

        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateLabel();
                return;
            }

            MessageBox.Show("Changes not detected.");

            return;
        }

        #endregion

        #region Loading

        /// <summary>
        /// Clears the edited and baseline labels first, so nothing from the previous type stays
        /// behind. With no selected type the list is emptied and no request is made; otherwise the
        /// completion handler replaces Labels.
        /// </summary>
        private void LoadLabels()
        {
            OrigLabel = null;
            Label = null;

            if (SelectedAnimalType == null)
            {
                Labels = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();

            // The handler is attached before the request starts and detached inside it, so each
            // WebClient serves one request and is disposed there.
            wc.DownloadStringCompleted += LoadLabels_wc_DownloadStringCompleted;
            // The animal type id goes into the query string, and the response is read as a JSON
            // array of labels.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/label/returnAllLabelsByAnimalTypeID/?animalTypeId=" + SelectedAnimalType.AnimalTypeID));
        }

        /// <summary>
        /// On a failed call Labels is left as it was, because LoadLabels does not clear the list
        /// when a type is selected.
        /// </summary>
        void LoadLabels_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadLabels_wc_DownloadStringCompleted;

            // Did the service execute correctly?
            if (e.Error == null)
            {
                // Turn the JSON string into client objects
                Labels = JsonConvert.DeserializeObject<ObservableCollection<Label>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Tidy Up
            wc.Dispose();
        }

        public ObservableCollection<Label> Labels
        {
            get { return _Labels; }
            set
            {
                if (!Object.Equals(value, Labels))
                {
                    _Labels = value;
                    RaisePropertyChanged(() => Labels);
                }
            }
        }

        private ObservableCollection<Label> _Labels;

        /// <summary>
        /// Has no setter; the Label setter raises its change notification alongside its own.
        /// </summary>
        public Boolean LabelSelected
        {
            get { return Label != null; }
        }

        public Label Label
        {
            get { return _Label; }
            set
            {
                if (!Object.Equals(value, Label))
                {
                    _Label = value;
                    RaisePropertyChanged(() => Label);
                    RaisePropertyChanged(() => LabelSelected);
                }
            }
        }

        private Label _Label;

        /// <summary>
        /// Baseline used by HasChanges; it is deserialized separately from the same JSON as Label,
        /// so editing Label does not change it.
        /// </summary>
        public Label OrigLabel
        {
            get { return _OrigLabel; }
            set
            {
                if (!Object.Equals(value, OrigLabel))
                {
                    _OrigLabel = value;
                    RaisePropertyChanged(() => OrigLabel);
                }
            }
        }

        private Label _OrigLabel;

        /// <summary>
        /// Holds the label picked while the user answered Yes to the save prompt; the update
        /// callback applies it after a good save and clears it in every outcome.
        /// </summary>
        private Label newLabelSelection;

        /// <summary>
        /// With a previous selection and pending edits, the prompt decides. No applies the new
        /// label and loads it, dropping the edits. Yes leaves the selection unchanged, parks the
        /// choice and runs UpdateLabel. Cancel restores the old selection. Without edits, or when
        /// nothing was selected before, the new label applies at once and LoadLabel fetches its
        /// full record.
        /// </summary>
        public Label SelectedLabel
        {
            get { return _SelectedLabel; }
            set
            {
                if (!Object.Equals(value, SelectedLabel))
                {
                    if (SelectedLabel != null && HasChanges())
                    {
                        var msgResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (msgResult == MessageBoxResult.No)
                        {
                            // Writing the backing field rather than the property avoids running
                            // this setter again.
                            _SelectedLabel = value;
                            RaisePropertyChanged(() => SelectedLabel);
                            LoadLabel();
                            return;
                        }

                        if (msgResult == MessageBoxResult.Yes)
                        {
                            newLabelSelection = value;
                            UpdateLabel();
                            return;
                        }

                        if (msgResult == MessageBoxResult.Cancel)
                        {
                            ReselectLabel();
                        }
                    }
                    else
                    {
                        _SelectedLabel = value;
                        RaisePropertyChanged(() => SelectedLabel);
                        LoadLabel();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the selection to null and notifies, then about 125 ms later restores the previous
        /// label and notifies again. Going through null makes bindings see two real changes instead
        /// of one that leaves the value as it was. RunWorkerCompleted runs on the starting thread's
        /// synchronization context, normally the UI thread.
        /// </summary>
        private void ReselectLabel()
        {
            Label currLabel = SelectedLabel;
            _SelectedLabel = null;
            RaisePropertyChanged(() => SelectedLabel);

            var bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += (s, e) => { System.Threading.Thread.Sleep(125); };
            bgw.RunWorkerCompleted += (s, e) =>
            {
                _SelectedLabel = currLabel;
                RaisePropertyChanged(() => SelectedLabel);
            };
            bgw.RunWorkerAsync();
        }

        private Label _SelectedLabel;

        public string LabelName
        {
            get { return _LabelName; }
            set
            {
                if (!String.Equals(value, LabelName))
                {
                    _LabelName = value;
                    RaisePropertyChanged(() => LabelName);
                }
            }
        }

        private string _LabelName;

        /// <summary>
        /// Fetches the full record for the selected id; the handler fills both Label and OrigLabel
        /// from the response.
        /// </summary>
        private void LoadLabel()
        {
            if (SelectedLabel == null)
            {
                return;
            }

            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += Labels_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/label/returnLabel/?selectedLabelID=" + SelectedLabel.LabelID));
        }

        void Labels_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Labels_wc_DownloadStringCompleted;

            // Did the service execute correctly?
            if (e.Error == null)
            {
                // Turn the JSON string into client objects
                Label label = JsonConvert.DeserializeObject<Label>(e.Result);

                // Both objects come from the same string, so they start equal but are separate
                // instances; OrigLabel is set before Label.
                OrigLabel = JsonConvert.DeserializeObject<Label>(e.Result);
                Label = label;

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Tidy Up
            wc.Dispose();
        }

        /// <summary>
        /// Requests only active animal types; the result lands in AnimalTypes.
        /// </summary>
        private void LoadAnimalTypes()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_animalTypes_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveAnimalTypes/"));
        }

        /// <summary>
        /// Copies the selection into AnimalType and reloads the label list; when nothing is
        /// selected AnimalType is cleared and the list is left alone.
        /// </summary>
        private void LoadAnimalType()
        {
            if (SelectedAnimalType == null)
            {
                AnimalType = null;
                return;
            }
            AnimalType = SelectedAnimalType;

            LoadLabels();
        }

        private void wc_animalTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_animalTypes_DownloadStringCompleted;

            // Did the service execute correctly?
            if (e.Error == null)
            {
                // Turn the JSON string into client objects
                AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Tidy Up
            wc.Dispose();
        }

        public AnimalTypeCollection AnimalTypes
        {
            get { return _AnimalTypes; }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _AnimalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        private AnimalTypeCollection _AnimalTypes;

        public AnimalType AnimalType
        {
            get { return _AnimalType; }
            set
            {
                if (!Object.Equals(value, AnimalType))
                {
                    _AnimalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }

        private AnimalType _AnimalType;

        /// <summary>
        /// Holds the type chosen while the user answered Yes to the save prompt, applied by the
        /// update callback after a good save.
        /// </summary>
        private AnimalType newAnimalTypeSelection;

        /// <summary>
        /// Follows the same prompt pattern as SelectedLabel. No switches types and loads the new
        /// list. Yes parks the choice and saves first. Cancel restores the old type.
        /// </summary>
        public AnimalType SelectedAnimalType
        {
            get { return _SelectedAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalType))
                {
                    if (SelectedAnimalType != null && HasChanges())
                    {
                        var msgResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                        if (msgResult == MessageBoxResult.No)
                        {
                            _SelectedAnimalType = value;
                            // Makes the baseline refer to the edited label before LoadAnimalType
                            // reloads, and LoadLabels then clears both.
                            OrigLabel = Label;
                            RaisePropertyChanged(() => SelectedAnimalType);
                            LoadAnimalType();
                            return;
                        }

                        if (msgResult == MessageBoxResult.Yes)
                        {
                            newAnimalTypeSelection = value;
                            UpdateLabel();
                            return;
                        }

                        if (msgResult == MessageBoxResult.Cancel)
                        {
                            ReselectAnimalType();
                        }
                    }
                    else
                    {
                        _SelectedAnimalType = value;
                        RaisePropertyChanged(() => SelectedAnimalType);
                        LoadAnimalType();
                    }
                }
            }
        }

        private AnimalType _SelectedAnimalType;

        /// <summary>
        /// Same null-then-restore sequence as ReselectLabel, applied to the animal type selection.
        /// </summary>
        private void ReselectAnimalType()
        {
            AnimalType currAnimalType = SelectedAnimalType;
            _SelectedAnimalType = null;
            RaisePropertyChanged(() => SelectedAnimalType);

            var bgw = new System.ComponentModel.BackgroundWorker();
            bgw.DoWork += (s, e) => { System.Threading.Thread.Sleep(125); };
            bgw.RunWorkerCompleted += (s, e) =>
            {
                _SelectedAnimalType = currAnimalType;
                RaisePropertyChanged(() => SelectedAnimalType);
            };
            bgw.RunWorkerAsync();
        }

        #endregion

        #region Update/Save

        /// <summary>
        /// Serializes the whole edited Label and posts it. IsSaving is set before the request, so a
        /// second call during the upload only shows a message.
        /// </summary>
        private void UpdateLabel()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Label_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/label/updateLabel/"), JsonConvert.SerializeObject(Label));
        }

        /// <summary>
        /// Clears IsSaving first, so a parked selection applied below can prompt and save again. A
        /// good response without errors refreshes the baseline, swaps the list entry and applies
        /// any parked choice or close request. A response with HasErrors restores both selections.
        /// A transport error shows the error and restores both selections.
        /// </summary>
        void Label_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;

            // Extract the WebClient object from the sender object
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Label_wc_uploadStringCompleted;

            // Check to see if the Data Service Call worked ok
            if (e.Error == null)
            {
                // The message appears whenever the call itself succeeded, before HasErrors is
                // checked.
                Label label = JsonConvert.DeserializeObject<Label>(e.Result);
                MessageBox.Show("Label Updated");
                Label = label;
                if (label != null)
                {
                    if (label.HasErrors == false)
                    {
                        OrigLabel = JsonConvert.DeserializeObject<Label>(e.Result);
                        // The saved copy replaces the old entry at the same index, so the list
                        // keeps its order.
                        var selectedLabelIndex = Labels.IndexOf(SelectedLabel);
                        Labels.RemoveAt(selectedLabelIndex);
                        var newLabel = JsonConvert.DeserializeObject<Label>(e.Result);
                        Labels.Insert(selectedLabelIndex, newLabel);
                        // Label and OrigLabel were just read from the same response, so the
                        // selection is moved to the saved copy without reloading the label.
                        _SelectedLabel = newLabel;
                        RaisePropertyChanged(() => SelectedLabel);

                        if (newAnimalTypeSelection != null)
                        {
                            // Goes through the setter so the new type's labels load as for a
                            // normal selection.
                            SelectedAnimalType = newAnimalTypeSelection;
                            newAnimalTypeSelection = null;
                        }

                        if (newLabelSelection != null)
                        {
                            // Goes through the setter so LoadLabel fetches the parked label's full
                            // record.
                            SelectedLabel = newLabelSelection;
                            newLabelSelection = null;
                        }

                        if (_closeSave)
                        {
                            CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        // The server reported validation errors, so the selections are restored
                        // and the pending close request is dropped.
                        ReselectAnimalType();
                        ReselectLabel();
                        _closeSave = false;
                    }
                }
            }
            else
            {
                // The service return an error, so display it.
                WebErrorHelper.ProcessWebError(e.Error);
                ReselectAnimalType();
                ReselectLabel();
            }

            // Reset on every path, so a later plain save neither closes the view nor jumps to a
            // stale selection.
            _closeSave = false;
            newAnimalTypeSelection = null;
            newLabelSelection = null;

            // Tidy Up
            wc.Dispose();
        }

        /// <summary>
        /// Raised only after a successful update that CloseSave started.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Posts to the same endpoint as UpdateLabel but uses its own handler, which replaces Label
        /// with the response and does not touch Labels or OrigLabel.
        /// </summary>
        private void AddLabel()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addLabel_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/label/updateLabel/"), JsonConvert.SerializeObject(Label));
        }

        void addLabel_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            // Extract the WebClient object from the sender object
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= addLabel_wc_uploadStringCompleted;

            // Check to see if the Data Service Call worked ok
            if (e.Error == null)
            {
                Label label = JsonConvert.DeserializeObject<Label>(e.Result);
                Label = label;
                if (Label.HasErrors == false)
                {
                    if (LabelAdded != null)
                    {
                        LabelAdded(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                // The service return an error, so display it.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Tidy Up
            wc.Dispose();
        }

        /// <summary>
        /// Raised only when the add response deserializes to a label whose HasErrors is false.
        /// </summary>
        public event EventHandler LabelAdded;

        #endregion

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the three commands created in SetupCommands when called with disposing true;
        /// web requests still in flight are not affected here.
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
