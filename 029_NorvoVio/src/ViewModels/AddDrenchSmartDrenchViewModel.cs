/*
 * Creates a DrenchSmart drench for an agent and posts it to the lookup maintenance add endpoint,
 * loading the list of animal types for the screen at the same time. The constructor creates the
 * drench with the agent ID, wires AddCommand and starts the animal type download. That download
 * runs concurrently, so AnimalTypes stays null until its reply arrives. Saving validates the
 * drench name and starts one upload, guarded by IsSaving. The completion handler replaces the
 * drench with the server's copy and raises DrenchSmartDrenchAdded on success. Messages on this
 * screen go straight to MessageBox.Show.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddDrenchSmartDrenchViewModel : ViewModelBase
    {
        /// <summary>
        /// Agent ID copied into the new drench at construction.
        /// </summary>
        private int AgentID;

        /// <summary>
        /// AddCommand RelayCommand
        /// </summary>
        private RelayCommand _AddCommand;

        /// <summary>
        /// DrenchSmartDrench property
        /// </summary>
        private DrenchSmartDrench _drenchSmartDrench;

        /// <summary>
        /// Animal types downloaded from the server; null until the lookup reply arrives or if it
        /// fails.
        /// </summary>
        private AnimalTypeCollection _animalTypes;
        //AnimalType property
        private AnimalType _selectedAnimalType;

        /// <summary>
        /// IsSaving property
        /// </summary>
        private Boolean _IsSaving;

        public AddDrenchSmartDrenchViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            DrenchSmartDrench = new DrenchSmartDrench();
            // Set on the instance just assigned, so the property setter's change notification has
            // already fired before the agent ID is filled in.
            DrenchSmartDrench.AgentID = this.AgentID;

            SetupCommands();
            // Starts an asynchronous download, so the constructor returns before animal types are
            // available.
            LoadLookups();

        }

        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }

        private void LoadLookups()
        {
            LoadAnimalTypes();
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

        private Boolean AddCommandCanExecute()
        {
            // Only null fails here: an empty string passes, while a drench whose name was never
            // set is rejected.
            return (DrenchSmartDrench != null && DrenchSmartDrench.DrenchName != null);
        }

        private void AddCommandExecute()
        {
            // The command has no can-execute delegate, so this check runs on each click instead.
            if (AddCommandCanExecute())
            {
                AddDrenchSmartDrench();
            }
            else
            {
                MessageBox.Show("Please enter a drench name.");
            }
        }

        #region Properties

        /// <summary>
        /// DrenchSmartDrench property
        /// </summary>
        public DrenchSmartDrench DrenchSmartDrench
        {
            get { return _drenchSmartDrench; }
            set
            {
                if (!Object.Equals(value, DrenchSmartDrench))
                {
                    _drenchSmartDrench = value;
                    RaisePropertyChanged(() => DrenchSmartDrench);
                }
            }
        }

        /// <summary>
        /// AnimalType property
        /// </summary>
        public AnimalTypeCollection AnimalTypes
        {
            get { return _animalTypes; }
            set
            {
                if (!Object.Equals(value, AnimalTypes))
                {
                    _animalTypes = value;
                    RaisePropertyChanged(() => AnimalTypes);
                }
            }
        }

        /// <summary>
        /// Holds the animal type chosen on screen for binding.
        /// </summary>
        public AnimalType SelectedAnimalType
        {
            get { return _selectedAnimalType; }
            set
            {
                if (!Object.Equals(value, SelectedAnimalType))
                {
                    _selectedAnimalType = value;
                    RaisePropertyChanged(() => SelectedAnimalType);
                }
            }
        }

        private void LoadAnimalTypes()
        {
            var animaltypes_wc = WebFactory.ReturnWebClient();
            animaltypes_wc.DownloadStringCompleted += animaltypes_wc_DownloadStringCompleted;
            // Fetches the full animal type list; the reply is handled in
            // animaltypes_wc_DownloadStringCompleted.
            animaltypes_wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/AnimalTypes/"));
        }

        void animaltypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The handler is detached and the client disposed once the reply has been handled.
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= animaltypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The whole collection is replaced, which raises one change notification for the
                // list.
                AnimalTypes = JsonConvert.DeserializeObject<AnimalTypeCollection>(e.Result);
            }
            else
            {
                // On failure AnimalTypes keeps its previous value, which is null on first load.
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        #region IsSaving Property

        /// <summary>
        /// IsSaving property
        /// </summary>
        public Boolean IsSaving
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
        #endregion

        #endregion

        #region Private Methods
        private void AddDrenchSmartDrench()
        {
            // While an upload is pending, a further click only shows this message.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
            }
            else
            {
                // Set before the request starts and cleared first thing in the completion handler.
                IsSaving = true;

                WebClient addDrenchSmartDrench_wc = WebFactory.ReturnWebClient();
                addDrenchSmartDrench_wc.UploadStringCompleted += addDrenchSmartDrench_wc_uploadStringCompleted;
                addDrenchSmartDrench_wc.UploadStringAsync(
                    WebFactory.BuildUri("api/lookupmaintenance/addDrenchSmartDrench/"),
                    JsonConvert.SerializeObject(DrenchSmartDrench));
            }
        }

        private void addDrenchSmartDrench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before the reply is examined so saving is possible again after success or
            // failure.
            IsSaving = false;

            WebClient addStore_wc = (WebClient)sender;
            addStore_wc.UploadStringCompleted -= addDrenchSmartDrench_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                DrenchSmartDrench drenchSmartDrench = JsonConvert.DeserializeObject<DrenchSmartDrench>(e.Result);

                // On success the server's copy replaces the edited drench. On failure the edited
                // drench stays and the added event is not raised.
                DrenchSmartDrench = drenchSmartDrench;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            addStore_wc.Dispose();

            // The event needs an error-free reply whose drench is non-null and has HasErrors
            // false; a null reply drench blocks it.
            if (e.Error == null && this.DrenchSmartDrench != null && !this.DrenchSmartDrench.HasErrors && DrenchSmartDrenchAdded != null)
                DrenchSmartDrenchAdded(this, EventArgs.Empty);
        }

        public event EventHandler DrenchSmartDrenchAdded;
        #endregion

        #region Dispose
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // The command created in SetupCommands is disposed with the view model.
                this.AddCommand.Dispose();
            }
        }
        #endregion
    }
}
