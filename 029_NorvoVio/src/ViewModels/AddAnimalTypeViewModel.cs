/*
 * Drives a dialog that adds one AnimalType by posting it as JSON to the lookup-maintenance
 * service. LoadNewAnimalType seeds both the edited item and a blank baseline, and HasChanges
 * compares the two to decide whether closing needs a save prompt. Saving runs asynchronously
 * through a WebClient, with IsSaving preventing overlapping saves. The completion handler swaps in
 * the server's copy, resets the baseline and raises AnimalTypeAdded.
 */
using System;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddAnimalTypeViewModel : ViewModelBase
    {
        private bool _closeSave;
        private RelayCommand _AddCommand;
        AnimalType _animalType;
        AnimalType _origAnimalType;
        private bool _IsSaving;

        public AddAnimalTypeViewModel()
        {
            SetupCommands();
        }

        private void SetupCommands()
        {
            AddCommand = new RelayCommand(AddCommandExecute);
        }
        /// <summary>
        /// Returns true when the caller may close right away, meaning nothing changed or the user
        /// chose No. It returns false while a save is running, after Yes (the save only starts here
        /// and finishes later), and on cancel.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving) return false;


            _closeSave = true;
            if (HasChanges() == false)
                return true;
            var result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",
                                               cancelEnabled: true);
            if (result == MessageBoxResult.No)
                return true;
            if (result == MessageBoxResult.Yes)
                AddAnimalType();
            return false;
        }
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigAnimalType, AnimalType);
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
        /// <summary>
        /// An item with a null or empty AnimalName is rejected, so the execute path shows a message
        /// instead of posting.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            if (AnimalType == null)
                return false;
            if (string.IsNullOrEmpty(AnimalType.AnimalName))
                return false;
            return true;
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute() == true)
            {
                AddAnimalType();
            }
            else
            {
                MessageBox.Show("Please enter an AnimalType name.");

            }
        }
        public AnimalType AnimalType
        {
            get
            {
                return _animalType;
            }
            set
            {
                if (!Equals(value, AnimalType))
                {
                    _animalType = value;
                    RaisePropertyChanged(() => AnimalType);
                }
            }
        }
        public AnimalType OrigAnimalType
        {
            get
            {
                return _origAnimalType;
            }
            set
            {
                if (!Equals(value, OrigAnimalType))
                {
                    _origAnimalType = value;
                    RaisePropertyChanged(() => OrigAnimalType);
                }
            }
        }
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }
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
        /// IsSaving stays true until the completion handler clears it, and until then a second call
        /// only shows a message. The handler is attached before UploadStringAsync so the completion
        /// cannot be missed.
        /// </summary>
        void AddAnimalType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            if (AnimalType == null) return;
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Addanimaltype_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addAnimalType/"), JsonConvert.SerializeObject(AnimalType));
            return;

        }

        /// <summary>
        /// Runs when the upload finishes or fails. IsSaving is cleared first so a later save can
        /// start even when the service returned an error, which is passed to WebErrorHelper
        /// instead.
        /// </summary>
        void Addanimaltype_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            // Detaching the handler before disposing leaves no subscription from this view model
            // on the client.
            wc.UploadStringCompleted -= Addanimaltype_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                var item = JsonConvert.DeserializeObject<AnimalType>(e.Result);
                // On success the edited item is replaced by the one the service returns, and a
                // separate copy of it becomes the baseline for change tracking.
                AnimalType = item;
                OrigAnimalType = JsonConvert.DeserializeObject<AnimalType>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            
            wc.Dispose();
            _closeSave = false;
            // The event fires after a successful upload when the current AnimalType has no
            // validation errors.
            if (e.Error == null && AnimalType.HasErrors == false)
                if (AnimalTypeAdded != null)
                    AnimalTypeAdded(this, EventArgs.Empty);
        }

        public event EventHandler AnimalTypeAdded;
        /// <summary>
        /// Only the command is released, and only when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing == true)
            {
                AddCommand.Dispose();

            }
        }

        /// <summary>
        /// Two separate new instances are used so edits to AnimalType do not alter the baseline
        /// that HasChanges compares against.
        /// </summary>
        public void LoadNewAnimalType()
        {
            AnimalType = new AnimalType();
            OrigAnimalType = new AnimalType() ;
        }
    }
}
