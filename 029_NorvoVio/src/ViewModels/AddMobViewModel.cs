/*
 * A view model creates a new Mob and lets AddCommand post it as JSON to the lookup-maintenance
 * addMob endpoint. AddCommandExecute saves only when the mob has a non-blank name; otherwise it
 * shows a prompt. AddMob sets IsSaving and starts an asynchronous upload, and while IsSaving is
 * set further presses only show a wait message. The completion handler clears IsSaving, puts the
 * returned mob in place of the local one and raises MobAdded for any reply without a web error,
 * then disposes the client.
 */
using System;
using System.Linq;
using System.Windows;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    public class AddMobViewModel : RalreTra.ViewModels.ViewModelBase
    {
        private RalreTra.ViewModels.RelayCommand _AddCommand;
        private Mob _mob;

        private bool _IsSaving;

        //constructor
        public AddMobViewModel()
        {            
            // The mob exists before the command is built, so validation has an object to check
            // from the first press.
            Mob = new Mob();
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
            // A null mob or a blank name such as "  " fails, and then only the prompt is shown.
            return (Mob != null && !string.IsNullOrWhiteSpace(Mob.MobName));
        }
        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddMob();
            }
            else
            {
                MessageBox.Show("Please enter a mob name.");
            }
        }
        #endregion

        #region "Public Properties"
        public Mob Mob
        {
            get { return _mob; }
            set
            {
                // Raises PropertyChanged only when the value differs by object.Equals.
                if (!object.Equals(value, Mob))
                {
                    _mob = value; 

                    RaisePropertyChanged(() => Mob);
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

        #region "Add Mob"
        /// <summary>
        /// Add Mob from web api
        /// </summary>
        private void AddMob()
        {
            // The guard stops a second upload while the first is still pending.
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return; //this is so we do not save twice
            }

            IsSaving = true;
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += addMob_wc_uploadStringCompleted;                        
            // The serialized mob is the request body, and the reply is read back as a Mob.
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addMob/"), Newtonsoft.Json.JsonConvert.SerializeObject(Mob));
        }
        
        void addMob_wc_uploadStringCompleted(object sender, System.Net.UploadStringCompletedEventArgs e)
        {
            // Cleared on both outcomes so another save can begin.
            IsSaving = false;
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender; 
            sendingWC.UploadStringCompleted -= addMob_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                Mob newMob  = Newtonsoft.Json.JsonConvert.DeserializeObject<Mob>(e.Result);
                // Replacing the mob notifies bindings, so the form shows what the service stored.
                Mob = newMob;
                // Raised for every reply without a transport error, after Mob is replaced, so
                // subscribers read the returned object; the returned object is not checked for
                // errors first.
                if (MobAdded != null)
                    MobAdded(this, EventArgs.Empty); 
            }
            else
            {   
                // On error the local mob keeps the user's input and MobAdded is not raised.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose(); 
        }
        public event EventHandler MobAdded;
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
