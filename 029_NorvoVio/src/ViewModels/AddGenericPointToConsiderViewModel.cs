/*
 * A view model creates a new GenericPointToConsider that carries the agent ID given to its
 * constructor and starts out active, and it lets AddCommand post it as JSON to the
 * lookup-maintenance endpoint. The validation step accepts every state, so each press goes to
 * AddGenericPointToConsider. IsSaving is set when the upload starts and cleared in the completion
 * handler, and while it is set further presses only show a wait message. On success the returned
 * object replaces the local one, and GenericPointToConsiderAdded is raised when that object
 * reports no errors. DoDispose releases the command.
 */
using System;
using System.Linq;
using System.Windows;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AddGenericPointToConsiderViewModel : RalreTra.ViewModels.ViewModelBase
    {
        //memeber variables
        private int AgentID;

        private RalreTra.ViewModels.RelayCommand _AddCommand;
        private GenericPointToConsider _GenericPointToConsider;

        /// <summary>
        /// Shared by AddGenericPointToConsider and its completion handler; it stays true for the
        /// whole time a request is in flight.
        /// </summary>
        private bool _IsSaving;

        //constructor
        public AddGenericPointToConsiderViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            SetupCommands();
            GenericPointToConsider = new GenericPointToConsider();
            // The constructor parameter and the field hold the same value here, so either one
            // gives the new note its agent.
            GenericPointToConsider.AgentID = AgentID;
            // New points start active, and that value is part of the JSON the service receives.
            GenericPointToConsider.Active = true;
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
            // No field is checked, so an empty point is sent as it stands.
            return true; 
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddGenericPointToConsider();
            }
            else
            {
                MessageBox.Show("Please enter a generic point to consider for reporting.");
            }
        }
        #endregion

        #region "Public Properties"
        public GenericPointToConsider GenericPointToConsider
        {
            get { return _GenericPointToConsider; }
            set
            {
                // The setter notifies bindings only when the reference or value actually changes,
                // by object.Equals.
                if (!object.Equals(value, GenericPointToConsider))
                {
                    _GenericPointToConsider = value; 

                    RaisePropertyChanged(() => GenericPointToConsider);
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

        #region "Add GenericPointToConsider"
        /// <summary>
        /// Add GenericPointToConsider from web api
        /// </summary>
        private void AddGenericPointToConsider()
        {
            // The guard makes double clicks harmless: only the first press starts a request until
            // the completion handler resets IsSaving.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return; //this is so we do not save twice
            }

            IsSaving = true;
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            // The handler is subscribed before the request starts and removed in the handler
            // itself, so each client is used for exactly one request.
            wc.UploadStringCompleted += addGenericPointToConsider_wc_uploadStringCompleted;                        
            // The point is serialized with Json.NET, and the service's reply is expected to be the
            // stored point in the same JSON shape.
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addGenericPointToConsider/"), Newtonsoft.Json.JsonConvert.SerializeObject(GenericPointToConsider));
        }
        
        void addGenericPointToConsider_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Reset before anything else in the handler so that an exception further down cannot
            // leave saving stuck at true.
            IsSaving = false;
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender; 
            // The handler is detached before the client is disposed, so the client holds no
            // reference back to this view model.
            sendingWC.UploadStringCompleted -= addGenericPointToConsider_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                GenericPointToConsider newGenericPointToConsider  = Newtonsoft.Json.JsonConvert.DeserializeObject<GenericPointToConsider>(e.Result);
                // The returned object replaces the local one and raises PropertyChanged, so the
                // form shows what the service stored.
                GenericPointToConsider = newGenericPointToConsider;
            }
            else
            {   
                // On a web error the local point keeps the user's input, and Add can be pressed
                // again.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose();

            // After a web error the event is not raised; otherwise it depends on the returned
            // note's HasErrors.
            if (e.Error == null && GenericPointToConsider != null && !GenericPointToConsider.HasErrors)
            {
                if (GenericPointToConsiderAdded != null)
                {
                    GenericPointToConsiderAdded(this, EventArgs.Empty);
                }
            }
        }
        /// <summary>
        /// Raised without arguments; listeners read GenericPointToConsider for the saved object.
        /// </summary>
        public event EventHandler GenericPointToConsiderAdded;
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
