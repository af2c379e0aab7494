/*
 * Lists submissions that still need photos, from the web API or, when offline, from the local sync
 * store, and lets the user pick one, delete one, open a new form or close the view. The user ID
 * for the list comes from whichever of the rep, client or staff logins WebFactory holds, checked
 * in that order. Picking, deleting, opening a form and closing are passed to the owning view
 * through events. The view model itself only reloads Samples after construction, a refresh or a
 * delete.
 */
using ClientSyncData = FecpakG2DataSync.Sync.ClientSyncData;
using DataSyncEntities = FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace ImageCaptureLibrary.ViewModels
{
    /// <summary>
    /// ViewModel for the Select Submission View, use this to search for submissions.
    /// </summary>
    public class SelectSubmissionViewModel : ViewModelBase
    {
        /// <summary>
        /// Flag to show that the form should be using the offline database
        /// </summary>
        public bool UseOfflineData { get; set; }

        /// <summary>
        /// Get the text for showing on the Attach images button
        /// </summary>
        public string AttachImagesButtonText { get { return "Complete Submission"; } }

        public SelectSubmissionViewModel(bool useOfflineData)
        {
            // Set before LoadSamples runs, because LoadSamples reads it to choose between the
            // local store and the web API.
            UseOfflineData = useOfflineData;
            SetupCommands();
            LoadSamples();
        }


        private void SetupCommands()
        {
            CloseCommand = new RelayCommand(CloseCommandExecute);
            AttachImagesCommand = new RelayCommand(AttachImagesCommandExecute);
            RefreshCommand = new RelayCommand(RefreshCommandExecute);
            OpenSubmissionFormCommand = new RelayCommand(OpenSubmissionFormCommandExecute);
            SetupCommand(() => DeleteSubmissionCommand, DeleteSubmissionCommandExecute);
        }

        private RelayCommand _RefreshCommand;

        public RelayCommand RefreshCommand
        {
            get { return _RefreshCommand; }
            set
            {
                _RefreshCommand = value;
                RaisePropertyChanged(() => RefreshCommand);
            }
        }

        private bool RefreshCommandCanExecute()
        {
            return true;
        }

        private void RefreshCommandExecute()
        {
            if (RefreshCommandCanExecute())
            {
                LoadSamples();
            }
        }

        private RelayCommand _OpenSubmissionFormCommand;

        public RelayCommand OpenSubmissionFormCommand
        {
            get { return _OpenSubmissionFormCommand; }
            set
            {
                _OpenSubmissionFormCommand = value;
                RaisePropertyChanged(() => OpenSubmissionFormCommand);
            }
        }

        private bool OpenSubmissionFormCommandCanExecute()
        {
            return true;
        }

        private void OpenSubmissionFormCommandExecute()
        {
            if (OpenSubmissionFormCommandCanExecute())
            {
                if (OpenSubmissionForm != null)
                {
                    OpenSubmissionForm(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler OpenSubmissionForm;

        private RelayCommand _AttachImagesCommand;

        public RelayCommand AttachImagesCommand
        {
            get { return _AttachImagesCommand; }
            set
            {
                _AttachImagesCommand = value;
                RaisePropertyChanged(() => AttachImagesCommand);
            }
        }

        private bool AttachImagesCommandCanExecute()
        {
            // Checked inside the execute method because the command is built without a can-execute
            // delegate. With nothing selected, the user gets a prompt instead.
            return SelectedSample != null;
        }

        private void AttachImagesCommandExecute()
        {
            if (AttachImagesCommandCanExecute())
            {
                AttachImages();
            }
            else
            {
                System.Windows.MessageBox.Show("Please select a sample to add photos to.");
            }
        }

        public RelayCommand DeleteSubmissionCommand { get; set; }
        private void DeleteSubmissionCommandExecute()
        {
            if (SelectedSample == null)
            {
                System.Windows.MessageBox.Show("Please select a Submission to delete.");
                return;
            }
            // Only an explicit No stops the delete.
            if (System.Windows.MessageBox.Show("Are you sure you want to delete the selected submission?",
                "Delete Submission", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
            {
                return;
            }
            // The local delete runs only for a client login. Once the user has confirmed, the list
            // is reloaded and SubmissionDeleted is raised in either case.
            if (WebFactory.Client != null)
            {
                ClientSyncData.Instance.DeleteSubmission(SelectedSample.SampleID.Value);
            }
              
            LoadSamples();
            if (SubmissionDeleted != null)
            {
                SubmissionDeleted(this, EventArgs.Empty);
            }
        }

        private void AttachImages()
        {
            if (SampleSelectedForImages != null)
            {
                SampleSelectedForImages(this, EventArgs.Empty);
            }
        }

        private RelayCommand _CloseCommand;
        /// <summary>
        /// Command to close the form.
        /// </summary>
        public RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }

        private bool CloseCommandCanExecute()
        {
            return true;
        }

        private void CloseCommandExecute()
        {
            if (CloseCommandCanExecute())
            {
                Close();
            }
        }

        private void Close()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }

        public event EventHandler CloseView;
        public event EventHandler SampleSelectedForImages;
        public event EventHandler SubmissionDeleted;

        /// <summary>
        /// Load the submissions that still need photos
        /// </summary>
        public void LoadSamples()
        {
            // Priority order: a rep login wins over a client, and a client over staff. With none
            // of them set, forUserId stays null and the list is left as it was.
            int? forUserId = null;
            if (WebFactory.Rep != null)
            {
                forUserId = WebFactory.RepClientId;
            }
            else if (WebFactory.Client != null)
            {
                forUserId = WebFactory.Client.ClientID;
            }
            else if (WebFactory.Staff != null)
            {
                forUserId = WebFactory.StaffClientId;
            }
            if (forUserId != null)
            {
                // Offline data is read only for a client login. An offline rep or staff user keeps
                // the current list.
                if (UseOfflineData)
                {
                    if (WebFactory.Client != null)
                    {
                        // The local query takes no user ID, so here forUserId only shows that
                        // someone is logged in.
                        Samples = ClientSyncData.Instance.ReturnTestSubmissionsRequiringPhotos();
                    }
                }
                else
                {
                    var wc = WebFactory.ReturnWebClient();
                    wc.DownloadStringCompleted += LoadSamples_wc_DownloadStringCompleted;
                    // Example: a client with ClientID 42 requests
                    // api/submission/SubmissionsNeedPhotos/42. The answer arrives in
                    // LoadSamples_wc_DownloadStringCompleted.
                    wc.DownloadStringAsync(WebFactory.BuildUri("api/submission/SubmissionsNeedPhotos/" + forUserId.Value.ToString()));
                }
            }
        }

        void LoadSamples_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // The handler is detached and the client disposed after each response, so each load
            // uses its own web client.
            wc.DownloadStringCompleted -= this.LoadSamples_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // On error, Samples keeps its previous value and the error goes to WebErrorHelper.
                Samples = JsonConvert.DeserializeObject<IEnumerable<DataSyncEntities.SampleStatus>>(e.Result);
            }
            else { WebErrorHelper.ProcessWebError(e.Error); }

            wc.Dispose();
        }

        private DataSyncEntities.SampleStatus _SelectedSample;

        /// <summary>
        /// The users selected sample.
        /// </summary>
        public DataSyncEntities.SampleStatus SelectedSample
        {
            get { return _SelectedSample; }
            set
            {
                if (!object.Equals(value, SelectedSample))
                {
                    _SelectedSample = value;
                    RaisePropertyChanged(() => SelectedSample);
                    // SubmissionSelected is derived from SelectedSample, so it is announced
                    // alongside it for bindings that use it.
                    RaisePropertyChanged(() => SubmissionSelected);
                }
            }
        }

        /// <summary>
        /// Is a submission selected
        /// </summary>
        public bool SubmissionSelected
        {
            get
            {
                return SelectedSample != null;
            }
        }

        private IEnumerable<DataSyncEntities.SampleStatus> _Samples;

        /// <summary>
        /// Available samples that the user can upload photos to
        /// </summary>
        public IEnumerable<DataSyncEntities.SampleStatus> Samples
        {
            get { return _Samples; }
            set
            {
                // A freshly deserialized list is a new object, so each web load is assigned and
                // announced even if its contents match the old one.
                if (!object.Equals(value, Samples))
                {
                    _Samples = value;
                    RaisePropertyChanged(() => Samples);
                }
            }
        }

        #region disposing

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // Only CloseCommand is disposed here.
                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                }
            }
        }

        #endregion

        public bool CanCreateSubmission
        {
            get
            {
                // Creating a submission is always allowed; no login or data check is made.
                return true;
            }
        }
    }
}
