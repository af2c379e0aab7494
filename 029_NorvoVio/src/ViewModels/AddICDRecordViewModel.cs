/*
 * A view model edits a new ICDRecord and posts it as JSON to the api/ICD/addICDRecord endpoint.
 * The constructor only builds the command, so LoadNewICDRecord must run first; while ICDRecord is
 * null, AddICDRecord sends nothing. OrigICDRecord is the change-tracking baseline, and HasChanges
 * compares it with ICDRecord. CloseSave uses that comparison to decide whether a window may close
 * or must first ask the user to save. After a successful upload both properties are set from the
 * service's reply, so unchanged edits are no longer seen as pending, and ICDRecordAdded is raised
 * when the stored record reports no errors.
 */
using System;
using System.Linq;
using System.Windows;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AddICDRecordViewModel : RalreTra.ViewModels.ViewModelBase
    {
        //memeber variables
        private bool _closeSave;

        private RalreTra.ViewModels.RelayCommand _AddCommand;
        private ICDRecord _ICDRecord;
        private ICDRecord _origICDRecord;
        private bool _IsSaving;

        //constructor
        public AddICDRecordViewModel()
        {
            SetupCommands();
        }//


        #region "Commands"
        //----------------------------------------------
        // General Commands
        //----------------------------------------------      
        private void SetupCommands()
        {
            AddCommand = new RalreTra.ViewModels.RelayCommand(AddCommandExecute);
        }  
 
        /// <summary>
        /// Returns whether the caller may close now. Tracing it: while saving it returns false.
        /// With no changes it returns true. If the user answers No it returns true and the edits
        /// are dropped. If the user answers Yes it starts a save and returns false, so the window
        /// stays open until the upload completes. Any other answer also returns false.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
                return false;
            _closeSave = true;
            if (HasChanges())
            {
                MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?",true, true);
                if (result == MessageBoxResult.No)
                {
                    return true;
                }
                else if (result == MessageBoxResult.Yes)                
                {
                    AddICDRecord();                                          
                }
                return false;
            }
            return true;  
        }

        public bool HasChanges()        

        {
            // The comparison is left to ChangeTrackingHelper, with OrigICDRecord as the baseline
            // and ICDRecord as the edited copy.
            return ObvoTia.Helpers.ChangeTrackingHelper.HasChanges<ICDRecord>(OrigICDRecord, ICDRecord);
        }

        public RalreTra.ViewModels.RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }
        /// <summary>
        /// Every press passes this check, so AddCommandExecute always goes straight to
        /// AddICDRecord.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return true;
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddICDRecord();
            }
            else
            {
                MessageBox.Show("Please enter a Cysavel ID.");
            }
        }
        #endregion

        #region "Public Properties"
        public ICDRecord ICDRecord
        {
            get { return _ICDRecord; }
            set
            {
                if (!object.Equals(value, ICDRecord))
                {
                    _ICDRecord = value;

                    RaisePropertyChanged(() => ICDRecord);
                }
            }
        }
        /// <summary>
        /// Only LoadNewICDRecord and a successful save set this baseline; edits made through
        /// bindings go to ICDRecord alone.
        /// </summary>
        public ICDRecord OrigICDRecord
        {
            get { return _origICDRecord; }
            set
            {
                if (!object.Equals(value, OrigICDRecord))
                {
                    _origICDRecord = value;

                    RaisePropertyChanged(() => OrigICDRecord);
                }
            }
        }
        /// <summary>
        /// Determines if the save function is busy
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
        #endregion   

        #region "Add ICDRecord"
        /// <summary>
        /// Add ICDRecord from web api
        /// </summary>
        private void AddICDRecord()
        {
            // Both AddCommand and CloseSave reach this point, so the guard also covers a Yes
            // answer that arrives while a save is already running.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return; 
            }
            // If LoadNewICDRecord has not run, nothing is sent and IsSaving stays false, so
            // CloseSave keeps working.
            if (ICDRecord == null)
                return;

            IsSaving = true;
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            // The handler is attached before the asynchronous upload begins and removes itself
            // when it runs.
            wc.UploadStringCompleted += AddICDRecord_wc_uploadStringCompleted;            
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/ICD/addICDRecord/"), Newtonsoft.Json.JsonConvert.SerializeObject(ICDRecord));
        }

        void AddICDRecord_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Cleared on both outcomes, so CloseSave and AddICDRecord accept new calls once the
            // reply arrives.
            IsSaving = false;
            System.Net.WebClient sendingWC = (System.Net.WebClient) sender; 
            sendingWC.UploadStringCompleted -= AddICDRecord_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                ICDRecord newICDRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                // A separate copy of the stored record becomes the baseline for change tracking.
                OrigICDRecord = Newtonsoft.Json.JsonConvert.DeserializeObject<ICDRecord>(e.Result);
                // The baseline is set before ICDRecord, so anything reacting to the ICDRecord
                // change already sees the matching OrigICDRecord and finds no changes.
                ICDRecord = newICDRecord; 
            }
            else
            {   
                // On error neither record changes, so HasChanges still reports the unsaved edits
                // and CloseSave will prompt again.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose(); 

            _closeSave = false;

            // The event is raised only when the upload succeeded and the stored record has no errors.
            if (e.Error == null && ICDRecord != null && !ICDRecord.HasErrors)
            {
                if (ICDRecordAdded != null)
                {
                    ICDRecordAdded(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ICDRecordAdded;
        #endregion

        #region "GetICDRecord"
        /// <summary>
        /// Two separate empty records are created, so edits to ICDRecord never reach the baseline
        /// object.
        /// </summary>
        public void LoadNewICDRecord()
        {
            ICDRecord = new ICDRecord();
            OrigICDRecord = new ICDRecord();
        }

        #endregion        

        #region "Dispose"
        //Overrides the RalreTra classes
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                //datacontext objects
                AddCommand.Dispose();
            }
        }
        #endregion
    }
}
