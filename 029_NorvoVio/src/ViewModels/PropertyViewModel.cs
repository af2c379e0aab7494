/*
 * Loads one property record from the server, lets the view edit it and posts it back. It keeps two
 * copies deserialized from the same response text: Property, which the view edits, and
 * OrigProperty, the baseline that HasChanges compares it with. The constructor starts an
 * asynchronous download, and its completion handler fills both copies. UpdateCommand and CloseSave
 * both lead to UpdateProperty, whose completion handler replaces Property with the server's reply
 * and resets the baseline only when the reply has no errors. The _closeSave flag carries a close
 * request across the asynchronous save, so a save started from CloseSave raises CloseView once it
 * succeeds.
 */
using System;
using System.Net;
using System.Windows;
using Newtonsoft.Json;
using System.Linq.Expressions;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    public class PropertyViewModel : ViewModelBase
    {
        #region Constructors
        /// <summary>
        /// Returns before any data arrives, so Property and OrigProperty stay null until the
        /// download handler runs.
        /// </summary>
        public PropertyViewModel(Int32 propertyId)
        {
            LoadProperty(propertyId);
            SetupCommands();
        }

        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
        }
        #endregion

        #region public properties
        /// <summary>
        /// Blocks overlapping saves: UpdateProperty sets it before uploading, and each completion
        /// handler clears it first, on error as well.
        /// </summary>
        bool _IsSaving;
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
        /// Set by CloseSave before the prompt so that the upload handler knows to raise CloseView
        /// after a successful save; cleared again once every completion handler finishes.
        /// </summary>
        bool _closeSave = false;
        /// <summary>
        /// Returns true only when the caller may close at once, which means there are no changes or
        /// the user chose No. Yes starts an asynchronous save and returns false, and closing then
        /// happens through CloseView. Any other result clears the close request and returns false,
        /// and so does a save already in flight.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            _closeSave = true;
          
            if (HasChanges() == false)
            {
                return true;
            }
            else
            {
                MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                if (result == MessageBoxResult.No)
                {               
                    return true;
                }
                else if (result == MessageBoxResult.Yes)
                {
                    UpdateProperty();
                }
                else
                {
                    _closeSave = false;
                }
            }
            // Reached for Yes and for a cancelled prompt; in both cases the window must not close
            // yet.
            return false;
        }

        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigProperty, Property);
        }

        RelayCommand _UpdateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }
            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        /// <summary>
        /// Called only from UpdateCommandExecute; it is not passed to the RelayCommand constructor.
        /// </summary>
        private Boolean UpdateCommandCanExecute()
        {
            return HasChanges();
        }

        /// <summary>
        /// With no changes, the user is told so and CloseView is raised, just as after a successful
        /// save.
        /// </summary>
        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute() == true)
            {
                UpdateProperty();
            }
            else
            {
                MessageBox.Show("No changes made");
                if (CloseView != null)
                    CloseView(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Edits that bindings make on the current object change it in place and do not pass
        /// through this setter; only whole replacements raise the notification.
        /// </summary>
        Property _Property;
        public Property Property
        {
            get
            {
                return _Property;
            }
            set
            {
                if (!Object.Equals(value, Property))
                {
                    _Property = value;
                    RaisePropertyChanged(() => Property);
                }
            }
        }

        /// <summary>
        /// A separate deserialization of the same JSON, so it never shares an instance with
        /// Property and edits to Property leave the baseline untouched.
        /// </summary>
        Property _OrigProperty;
        public Property OrigProperty
        {
            get
            {
                return _OrigProperty;
            }
            set
            {
                if (!Object.Equals(value, OrigProperty))
                {
                    _OrigProperty = value;
                    RaisePropertyChanged(() => OrigProperty);
                }
            }
        }
        #endregion

        #region UpdateProperty
        private void UpdateProperty()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the client is created, so a second call during the upload hits the guard
            // above.
            IsSaving = true;
                
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(Property_wc_uploadStringCompleted);
            // Sends the current Property as JSON; the reply is read back as a Property whose
            // HasErrors flag decides the outcome.
            wc.UploadStringAsync(WebFactory.BuildUri("api/client/updateClientProperty/"), JsonConvert.SerializeObject(Property));
        }

        /// <summary>
        /// Property takes the reply even when it reports errors, so the view shows the server's
        /// version. A null reply leaves Property null, shows no message and does not close.
        /// </summary>
        void Property_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= Property_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                Property result = JsonConvert.DeserializeObject<Property>(e.Result);
                Property = result;

                if (result != null)
                {
                    if (!result.HasErrors)
                    {
                        // Deserialized again rather than assigned from result, so that the
                        // baseline stays a distinct object.
                        OrigProperty = JsonConvert.DeserializeObject<Property>(e.Result);
                        MessageBox.Show("Property Updated");

                        if(_closeSave)
                        {
                            if (CloseView != null)
                                CloseView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        _closeSave = false;
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Clears the close request after every outcome, so a failed save leaves the window
            // open and a later save will not close it unless CloseSave runs again.
            _closeSave = false;
            // Each save creates its own client, so its handler is detached and the client is
            // disposed here.
            wc.Dispose();
        }
        #endregion

        #region load property
        private void LoadProperty(Int32 propertyId)
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(LoadProperty_wc_downloadStringCompleted);
            // The id is appended as decimal text; for example, 42 gives
            // "api/client/ClientProperty/?propertyId=42".
            wc.DownloadStringAsync(WebFactory.BuildUri("api/client/ClientProperty/?propertyId=" + propertyId.ToString()));
        }

        void LoadProperty_wc_downloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadProperty_wc_downloadStringCompleted;

            if (e.Error == null)
            {
                // Both copies come from the same text and start with the same values; on error,
                // both keep their previous values.
                Property = JsonConvert.DeserializeObject<Property>(e.Result);
                OrigProperty = JsonConvert.DeserializeObject<Property>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            _closeSave = false;
            wc.Dispose();
        }
        #endregion

        #region Close parent view windows
        /// <summary>
        /// Raised after a successful save that CloseSave requested, or when the update command runs
        /// with no changes.
        /// </summary>
        public event EventHandler CloseView;
        #endregion

        #region Dispose
        protected override void DoDispose(Boolean disposing)
        {
            if (disposing)
            {
                // The constructor always creates this command through SetupCommands.
                UpdateCommand.Dispose();
            }
        }
        #endregion
    }
}
