/*
 * Edits one existing drench, identified by the ID given to the constructor. It fetches the record
 * from the lookup-maintenance API into two separately deserialized copies: Drench for editing and
 * OrigDrench as the baseline that HasChanges compares against. UpdateCommand and CloseSave post
 * the edited drench to the update endpoint, and IsSaving blocks overlapping uploads. The
 * completion handler refreshes the baseline and raises CloseView when the save was asked for on
 * closing. There is no add path and no selection here.
 */
using System;
using RalreTra.ViewModels;
using NorvoVio.Models;
using RalreTra.ExtensionMethods;
using RalreTra.Shared;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using NorvoVio.Helpers;
using System.Net;
using System.Windows;
using RalreTra.Controls;
using NorvoVio.TableMaintenanceWindows;

namespace NorvoVio.ViewModels
{
    public class EditClientDrenchViewModel : ViewModelBase
    {
        /// <summary>
        /// Read only by LoadDrench; updates post whatever ID the loaded Drench carries.
        /// </summary>
        int DrenchId;
        bool _IsSaving;
        public EditClientDrenchViewModel(int drenchId)
        {
            DrenchId = drenchId;
            SetupCommands();
            // The load finishes asynchronously, so Drench and OrigDrench stay null until the reply
            // arrives.
            LoadDrench();
        }

        void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            DrenchChemicalCommand = new RelayCommand(DrenchChemicalCommandExecute);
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
       

        bool _closeSave;
        /// <summary>
        /// Returns true to close now and false to stay open. No changes, or a No answer, closes at
        /// once. Yes starts the update and leaves closing to the completion handler, and any other
        /// answer cancels the close.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            // Set before prompting, so the update handler knows the save came from closing.
            _closeSave = true;
            if (!HasChanges())
                return true;

            MessageBoxResult Result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (Result == MessageBoxResult.No)
                return true;

            if (Result == MessageBoxResult.Yes)
                UpdateDrench();
            else
                _closeSave = false;

            

            return false;
        }

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges<Drench>(OrigDrench, Drench);
        }

        private RelayCommand _DrenchChemicalCommand;

        public RelayCommand DrenchChemicalCommand
        {
            get { return _DrenchChemicalCommand; }
            set
            {
                _DrenchChemicalCommand = value;
                RaisePropertyChanged(() => DrenchChemicalCommand);
            }
        }

        /// <summary>
        /// Opens the chemical maintenance window modally on the drench being edited.
        /// </summary>
        private void DrenchChemicalCommandExecute()
        {
            DrenchChemicalMaintenanceWindow Child = new DrenchChemicalMaintenanceWindow(Drench);
            Child.ShowDialog();
        }
        #region UpdateCommand

        private RelayCommand _UpdateCommand;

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
        /// Update posts only when HasChanges is true; otherwise it reports that nothing changed.
        /// </summary>
        bool UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateDrench();
            }
            else
            {
                MessageBox.Show("Changes not detected.");
            }
        }
        #endregion UpdateCommand
      
        /// <summary>
        /// For example, drench ID 12 is requested as api/lookupmaintenance/Drench/?DrenchID=12.
        /// </summary>
        void LoadDrench()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += Drenches_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/Drench/?DrenchID=" + DrenchId.ToString()));
        }

        void Drenches_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= Drenches_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // Two deserializations of one reply give separate objects, so edits to Drench do
                // not change the baseline.
                Drench d = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                OrigDrench = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                Drench = d;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

       

        

        #region Drench
        Drench _Drench;
        public Drench Drench
        {
            get { return _Drench; }
            set
            {
                if (!object.Equals(value, Drench))
                {
                    _Drench = value;
                    RaisePropertyChanged(() => Drench);
                }
            }
        }

        #endregion Drench

        #region OrigDrench
        Drench _origDrench;
        public Drench OrigDrench
        {
            get { return _origDrench; }
            set
            {
                if (!object.Equals(value, OrigDrench))
                {
                    _origDrench = value;
                    RaisePropertyChanged(() => OrigDrench);
                }
            }
        }
        #endregion OrigDrench

      
       
       
       
        /// <summary>
        /// Shows a wait message if an upload is pending; otherwise it posts the whole Drench as
        /// JSON.
        /// </summary>
        void UpdateDrench()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            // Set before the request, so CloseSave and this method refuse to start another upload.
            IsSaving = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += Drench_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateDrench/"), JsonConvert.SerializeObject(Drench));
        }

        /// <summary>
        /// Drench takes the reply even when it carries errors, so those errors are what the editor
        /// shows. The baseline moves only on an error-free reply, which keeps HasChanges true after
        /// a rejected save.
        /// </summary>
        void Drench_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first, so every path, including a failed request, frees the next save.
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Drench_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                Drench d = JsonConvert.DeserializeObject<Drench>(e.Result);
                Drench = d;
                if (d != null)
                {
                    if (d.HasErrors == false)
                    {
                        MessageBox.Show("Drench Updated");
                        OrigDrench = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                        d = OrigDrench;
                        
                    }
                    // Only an error-free reply to a save started from CloseSave closes the view.
                    if (d.HasErrors == false && _closeSave && CloseView != null)
                    {
                        CloseView(this, EventArgs.Empty);
                    }
                    
                }
                else
                {
                    // A null reply leaves Drench null and drops any pending close.
                    _closeSave = false;
                }
            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Cleared on every path, so a later ordinary save never closes the view.
            _closeSave = false;
            wc.Dispose();
        }

        /// <summary>
        /// Raised only after an error-free save that CloseSave asked for, and only when a handler
        /// is attached.
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Releases UpdateCommand only when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
            }
        }
    }
}
