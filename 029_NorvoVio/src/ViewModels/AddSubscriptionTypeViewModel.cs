/*
 * Backs a form that creates one subscription type. LoadNewSubscriptionType supplies an edited
 * object and a separate baseline object, and HasChanges compares the two through
 * ChangeTrackingHelper. AddCommand checks that a name is present, then posts the serialized object
 * to the server without blocking. The completion handler replaces both objects with the server's
 * copy and raises SubscriptionTypeAdded on success. IsSaving is set before the upload and cleared
 * when it completes; while it is set, any further save or close is refused.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using NorvoVio.Helpers;
using NorvoVio.Models;
using LorvaTec.Shared;

using ObvoTia.Helpers;


using RalreTra.Shared;
using RalreTra.ViewModels;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    public class AddSubscriptionTypeViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// A countryId of zero or less leaves _countryID null, so the saved type is sent with a
        /// null CountryID. Commands are set up in either case.
        /// </summary>
        public AddSubscriptionTypeViewModel(int countryId)
        {
            if (countryId > 0)
                _countryID = countryId;
            SetupCommands();
        }

        #endregion Constructor

        #region Fields

        /// <summary>
        /// Copied onto SubscriptionType.CountryID on every save, so the constructor's value
        /// replaces whatever the object already held.
        /// </summary>
        int? _countryID = null;

        bool _closeSave = false;
        #endregion Fields

        #region Setup

        void SetupCommands()
        {
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        #endregion Setup

        #region Methods

        /// <summary>
        /// Returns true only when the caller may close now, meaning nothing has changed or the user
        /// chose No. It returns false while a save is running, after Yes, or for any other prompt
        /// result.
        /// </summary>
        public bool CloseSave()
        {
            if (IsSaving)
            {
                return false;
            }
            _closeSave = true;

            if (!HasChanges())
            {
                return true;
            }

            MessageBoxResult saveResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
            if (saveResult == MessageBoxResult.No)
            {
                return true;
            }
            else if (saveResult == MessageBoxResult.Yes)
            {
                // Yes only starts an upload that does not block, so CloseSave still returns false
                // and the window stays open while it runs.
                AddSubscriptionType();
            }
            return false;
        }

        /// <summary>
        /// Both objects are replaced together by LoadNewSubscriptionType and after each successful
        /// save, so changes are counted from the last load or save.
        /// </summary>
        public bool HasChanges()
        {
            return ChangeTrackingHelper.HasChanges(OrigSubscriptionType, SubscriptionType);
        }
        #endregion

        #region Commands


        #region AddCommand

        RelayCommand _AddCommand;

        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Needs a non-null object with a non-empty name. A name of only spaces still passes.
        /// </summary>
        bool AddCommandCanExecute()
        {
            return SubscriptionType != null && !string.IsNullOrEmpty(SubscriptionType.Name);
        }

        /// <summary>
        /// The RelayCommand is built with only an execute delegate, so validation happens here and
        /// bad input shows a message instead of disabling the command.
        /// </summary>
        void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddSubscriptionType();
            }
            else
            {
                MessageBox.Show("Please enter an SubscriptionType name.");
            }

        }

        #endregion AddCommand

        #endregion Commands

        #region Properties

        #region SubscriptionType

        SubscriptionType _SubscriptionType;

        public SubscriptionType SubscriptionType
        {
            get
            {
                return _SubscriptionType;
            }
            set
            {
                if (!Object.Equals(value, SubscriptionType))
                {
                    _SubscriptionType = value;
                    RaisePropertyChanged(() => SubscriptionType);
                }
            }
        }

        SubscriptionType _origSubscriptionType;
        public SubscriptionType OrigSubscriptionType
        {
            get
            {
                return _origSubscriptionType;
            }
            set
            {
                if (!Object.Equals(value, OrigSubscriptionType))
                {
                    _origSubscriptionType = value;
                    RaisePropertyChanged(() => OrigSubscriptionType);
                }
            }
        }
        #endregion Property

        #region IsSaving

        bool _IsSaving = false;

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
        #endregion IsSaving

        #endregion Properties

        #region Functions

        /// <summary>
        /// IsSaving is set before the upload and cleared only in the completion handler, which
        /// keeps a second click from starting an overlapping request.
        /// </summary>
        void AddSubscriptionType()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            if (SubscriptionType == null)
            {
                return;
            }

            IsSaving = true;
            SubscriptionType.CountryID = _countryID;

            // The handler is detached and the client disposed in the completion handler, so each
            // save uses a fresh client.
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += AddSubscriptiontype_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/subscriptionmaintenance/createSubscriptionType/"), JsonConvert.SerializeObject(SubscriptionType));
        }

        /// <summary>
        /// Runs whether the upload succeeded or failed. IsSaving is cleared first, so a failed save
        /// can be retried. On error the edited object keeps the user's values, and the baseline
        /// does not move.
        /// </summary>
        void AddSubscriptiontype_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= AddSubscriptiontype_wc_uploadStringCompleted;
            if (e.Error == null)
            {
                // If the response body is the JSON literal null, SubscriptionType becomes null and
                // the SubscriptionTypeAdded condition below is false.
                SubscriptionType _SubscriptionType = JsonConvert.DeserializeObject<NorvoVio.Models.SubscriptionType>(e.Result);

                SubscriptionType = _SubscriptionType;
                // A separate copy of the stored type becomes the baseline for change tracking.
                OrigSubscriptionType = JsonConvert.DeserializeObject<NorvoVio.Models.SubscriptionType>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();


            _closeSave = false;


            // The event is raised only when the upload succeeded.
            if (e.Error == null && SubscriptionType != null && !SubscriptionType.HasErrors && SubscriptionTypeAdded != null)
            {
                SubscriptionTypeAdded(this, EventArgs.Empty);
            }
        }

        public event EventHandler SubscriptionTypeAdded;

        /// <summary>
        /// Call this before editing. It gives the form an object to bind to and a separate object
        /// to compare against.
        /// </summary>
        public void LoadNewSubscriptionType()
        {
            SubscriptionType = new SubscriptionType();
            OrigSubscriptionType = new SubscriptionType();
        }
        #endregion


        #region IDisposable Support

        /// <summary>
        /// AddCommand is assigned in the constructor through SetupCommands, so it is non-null here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose();
            }
        }



        #endregion IDisposable Support

    }
}
