/*
 * Edits one new Chemical and saves it through the lookup maintenance API. Adding requires a
 * non-blank chemical name. The chemical is uploaded as JSON, the bound Chemical is replaced with
 * the object the server returns, and ChemicalAdded is raised. IsSaving keeps a second upload from
 * starting while one is pending.
 */
using Newtonsoft.Json;
using System;
using System.Windows;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddChemicalViewModel : ViewModelBase
    {
        #region Fields 

        private RelayCommand _AddCommand;

        private Chemical _Chemical;

        /// <summary>
        /// Guards against overlapping saves; set before the upload starts and cleared when its
        /// callback runs.
        /// </summary>
        private bool _IsSaving;

        #endregion 

        #region Constructors 

        public AddChemicalViewModel()
        {
            // Starts with an empty Chemical so the view has an object to bind to.
            Chemical = new Chemical();
            SetupCommands();
        }

        #endregion 

        private void SetupCommands()
        {
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                base.RaisePropertyChanged(() => AddCommand);
            }
        }

        private bool AddCommandCanExecute()
        {
            return this.Chemical != null && !String.IsNullOrWhiteSpace(Chemical.ChemicalName);
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddChemical();
            }
            else
            {
                MessageBox.Show("Please enter a Chemical name.");
            }
        }

        public Chemical Chemical
        {
            get { return _Chemical; }
            set
            {
                if (!Object.Equals(value, this.Chemical))
                {
                    _Chemical = value;
                    base.RaisePropertyChanged(() => Chemical);
                }
            }
        }

        /// <summary>
        /// Public so the view can bind to it while a save is running.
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

        /// <summary>
        /// A click during a pending save shows a message and returns without sending anything.
        /// </summary>
        private void AddChemical()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. "
                    + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            System.Net.WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addChemical_wc_uploadStringCompleted;

            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addChemical/"), JsonConvert.SerializeObject(Chemical));
        }

        private void addChemical_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Cleared first in the callback, so a failed save also unlocks the command.
            IsSaving = false;
            System.Net.WebClient wc = (System.Net.WebClient)sender;
            wc.UploadStringCompleted -= addChemical_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                Chemical chemical = JsonConvert.DeserializeObject<Chemical>(e.Result);
                // The bound chemical is replaced with the server's version, so the view shows the
                // values the server returned.
                this.Chemical = chemical;

                if (ChemicalAdded != null)
                    ChemicalAdded(this, EventArgs.Empty);           
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        public event EventHandler ChemicalAdded;
      
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
            }
        }

    }
}
