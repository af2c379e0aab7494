/*
 * A view model creates a new Drench stamped with the agent ID given to its constructor and lets
 * AddCommand post it as JSON to the lookup-maintenance addDrench endpoint. AddCommandExecute saves
 * only when the drench has a non-blank name; otherwise it shows a prompt. AddDrench sets IsSaving
 * and starts an asynchronous upload, and IsSaving blocks a second upload until the completion
 * handler clears it. The completion handler swaps in the drench the service returned and raises
 * DrenchAdded. DoDispose releases the command.
 */
using System;
using System.Linq;
using System.Windows;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AddDrenchViewModel : RalreTra.ViewModels.ViewModelBase
    {
        //memeber variables
        private int AgentID;

        private RalreTra.ViewModels.RelayCommand _AddCommand;
        private Drench _drench;

        /// <summary>
        /// True from the start of an upload until its completion handler runs, whether the upload
        /// succeeds or fails.
        /// </summary>
        private bool _IsSaving;

        //constructor
        public AddDrenchViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            Drench = new Drench();
            // The agent ID is copied onto the new drench so the object sent to the service carries
            // its owning agent.
            Drench.AgentID = this.AgentID;
        }//

        #region "Commands"
        //----------------------------------------------
        // General Commands
        //----------------------------------------------      
        private void SetupCommands()
        {
            AddCommand = new RalreTra.ViewModels.RelayCommand(AddCommandExecute);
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
        private bool AddCommandCanExecute()
        {
            // A null drench or a name such as "" or "   " fails this check, so AddCommandExecute
            // shows the prompt and nothing is sent.
            return (Drench != null && !string.IsNullOrWhiteSpace(Drench.DrenchName));
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddDrench();
            }
            else
            {
                MessageBox.Show("Please enter a drench name.");
            }
        }
        #endregion

        #region "Public Properties"
        public Drench Drench
        {
            get { return _drench; }
            set
            {
                // PropertyChanged is raised only when the new value differs by object.Equals, so
                // assigning the same instance again notifies nobody.
                if (!object.Equals(value, Drench))
                {
                    _drench = value; 

                    RaisePropertyChanged(() => Drench);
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

        #region "Add Drench"
        /// <summary>
        /// Add Drench from web api
        /// </summary>
        private void AddDrench()
        {
            // Each press reaches this point, so the guard is what stops a second upload while the
            // first is still pending.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return; //this is so we do not save twice
            }

            IsSaving = true;
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            // The handler is attached before the upload starts so the completion cannot be missed;
            // the handler detaches itself.
            wc.UploadStringCompleted += addDrench_wc_uploadStringCompleted;                        
            // Json.NET serializes the whole drench as the request body, and the response is read
            // back as a drench of the same shape.
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addDrench/"), Newtonsoft.Json.JsonConvert.SerializeObject(Drench));
        }
        
        void addDrench_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // IsSaving is cleared first, for both success and error, so a later press can start a
            // new save.
            IsSaving = false;
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender; 
            // The handler is detached before the client is disposed, so the client keeps no
            // reference to this view model.
            sendingWC.UploadStringCompleted -= addDrench_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                Drench newDrench  = Newtonsoft.Json.JsonConvert.DeserializeObject<Drench>(e.Result);
                // Assigning the returned drench raises PropertyChanged, so bound views show the
                // values the service sent back.
                Drench = newDrench;
            }
            else
            {   
                // On error Drench keeps the edited local object, so the user can correct it and
                // press Add again.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose();

            // After a web error Drench is still the local object, so the event is raised only when
            // the service answered and the returned drench has no errors.
            if (e.Error == null && Drench != null && !Drench.HasErrors)
            {
                if (DrenchAdded != null)
                {
                    DrenchAdded(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// The event carries no data; subscribers read Drench to get the stored object.
        /// </summary>
        public event EventHandler DrenchAdded;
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
