/*
 * A view model that fetches two lists of sample orders, referred and rejected, from web API
 * endpoints, and offers commands that act on the selected sample in each list. Each load follows
 * the same path: it creates a fresh web client and subscribes a completion handler. It starts an
 * asynchronous download; the handler then unsubscribes itself, deserializes the JSON into
 * SampleProcessOrder items, replaces the bound collection, selects the first item and disposes the
 * client. Opening a markup dialog that returns true leads into an edit window, and afterwards both
 * lists are reloaded. The client-contacted update is guarded by IsSaving, and its response
 * replaces the rejected list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class MarkupControllerViewModel : ViewModelBase
    {
        /// <summary>
        /// Set true when a client-contacted request starts and cleared in its completion handler,
        /// so a second request is refused while one is pending.
        /// </summary>
        private bool _IsSaving;
        private bool _openingSample;
        #region Commands
        #region Referred Samples
        private ObservableCollection<SampleProcessOrder> _ReferredSamples;
        private SampleProcessOrder _SelectedReferredSample;
        private RelayCommand _OpenReferredSampleMarkupCommand;
        #endregion
        #region Rejected Samples
        private ObservableCollection<SampleProcessOrder> _RejectedSamples;
        private SampleProcessOrder _SelectedRejectedSample;
        private RelayCommand _OpenRejectedSampleMarkupCommand;
        private RelayCommand _ViewClientWindowCommand;
        private RelayCommand _ClientContactedCommand;

        #endregion
        #endregion
        #region constructor
        /// <summary>
        /// Commands are created before the loads start. The loads are asynchronous, so both
        /// collections stay null until their completion handlers run.
        /// </summary>
        public MarkupControllerViewModel()
        {
            SetupCommands();
            LoadReferredSamples();
            LoadRejectedSamples();
        }
        #endregion
        #region methods
        /// <summary>
        /// Only the Execute methods are passed in, so each Execute method checks the selection
        /// itself and shows a message box when nothing is selected.
        /// </summary>
        void SetupCommands()
        {
            OpenReferredSampleMarkupCommand = new RelayCommand(OpenReferredSampleMarkupCommandExecute);
            OpenRejectedSampleMarkupCommand = new RelayCommand(OpenRejectedSampleMarkupCommandExecute);
            ViewClientWindowCommand = new RelayCommand(ViewClientWindowCommandExecute);
            ClientContactedCommand = new RelayCommand(ClientContactedCommandExecute);
        }
        #endregion
        #region properties
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // Comparing against the current value means PropertyChanged is raised only on a
                // real change.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        public bool OpeningSample
        {
            get { return _openingSample; }
            set
            {
                if (value != OpeningSample)
                {
                    _openingSample = value;
                    RaisePropertyChanged(() => OpeningSample);
                }
            }
        }
        #endregion
        #region Commands
        #region Referred Samples
        public ObservableCollection<SampleProcessOrder> ReferredSamples
        {
            get
            {
                return _ReferredSamples;
            }
            set
            {
                // ObservableCollection keeps reference equality, so any newly built collection
                // raises a notification even if it holds the same items.
                if (!Equals(value, ReferredSamples))
                {
                    _ReferredSamples = value;
                    RaisePropertyChanged(() => ReferredSamples);
                }
            }
        }

        public SampleProcessOrder SelectedReferredSample
        {
            get
            {
                return _SelectedReferredSample;
            }

            set
            {
                // The static Equals accepts null on either side, so clearing the selection or
                // setting it from null works without a null check.
                if (!Equals(value, SelectedReferredSample))
                {
                    _SelectedReferredSample = value;
                    RaisePropertyChanged(() => SelectedReferredSample);
                }
            }
        }

        /// <summary>
        /// Returns before any data arrives. Each call makes its own client, so overlapping calls
        /// complete independently and whichever finishes last sets the list.
        /// </summary>
        void LoadReferredSamples()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ReferredSamples_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/ReferredSamples/"));
        }

        void ReferredSamples_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = ((WebClient)sender);
            // Detaching the handler first keeps the client from holding a reference to this view
            // model after the download is done.
            wc.DownloadStringCompleted -= ReferredSamples_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // A JSON body of "null" gives a null sequence and clears the list. A body of "[]"
                // gives an empty collection, and the selection keeps its previous value because
                // nothing reassigns it.
                var iob = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<SampleProcessOrder>>(e.Result);
                if (iob != null)
                {
                    ReferredSamples = new ObservableCollection<SampleProcessOrder>(iob);
                    // The selection moves to the first item only when there is one, so a non-empty
                    // reply always replaces the previous selection.
                    if (iob.Any())
                        SelectedReferredSample = ReferredSamples.First();
                }
                else
                    ReferredSamples = null;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            // Reached on both the success and the error path, so the client is disposed either
            // way.
            wc.Dispose();
        }

        /// <summary>
        /// Unlike the data properties, this setter raises PropertyChanged without checking whether
        /// the value changed.
        /// </summary>
        public RelayCommand OpenReferredSampleMarkupCommand
        {
            get
            {
                return _OpenReferredSampleMarkupCommand;
            }
            set
            {
                _OpenReferredSampleMarkupCommand = value;
                RaisePropertyChanged(() => OpenReferredSampleMarkupCommand);
            }
        }

        bool OpenReferredSampleMarkupCommandCanExecute()
        {
            return SelectedReferredSample != null;
        }

        void OpenReferredSampleMarkupCommandExecute()
        {
            if (OpenReferredSampleMarkupCommandCanExecute())
            {
                // ShowDialog blocks here until the markup window closes. The comments-window
                // factory is assigned before that, so the window can create the comments view on
                // demand.
                MarkupWindowLibrary.MarkupWindow mw = new MarkupWindowLibrary.MarkupWindow(SelectedReferredSample.SampleID, true, false);
                mw.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
                // ShowDialog returns a nullable bool, and only true opens the edit window. The
                // edit window loads the ID the markup window reports, not the ID of the current
                // selection.
                if (mw.ShowDialog() == true)
                {
                    TestSubmissionWindows.EditSampleWindow ewin = new TestSubmissionWindows.EditSampleWindow(true);
                    ewin.LoadExistingSample(mw.SampleId);
                    ewin.ShowDialog();
                }
                mw = null;
                // Both lists are reloaded after the dialogs close, whether or not the edit window
                // was shown, so the lists match the server again.
                LoadReferredSamples();
                LoadRejectedSamples();
            }
            else
                System.Windows.MessageBox.Show("Please select a referred sample");
        }
        #endregion
        #region Rejected Samples
        public ObservableCollection<SampleProcessOrder> RejectedSamples
        {
            get
            {
                return _RejectedSamples;
            }
            set
            {
                if (!Equals(value, RejectedSamples))
                {
                    _RejectedSamples = value;
                    RaisePropertyChanged(() => RejectedSamples);
                }
            }
        }

        public SampleProcessOrder SelectedRejectedSample
        {
            get
            {
                return _SelectedRejectedSample;
            }

            set
            {
                if (!Equals(value, SelectedRejectedSample))
                {
                    _SelectedRejectedSample = value;
                    RaisePropertyChanged(() => SelectedRejectedSample);
                }
            }
        }

        void LoadRejectedSamples()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += RejectedSamples_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/RejectedSamples/"));
        }

        void RejectedSamples_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = ((WebClient) sender);
            wc.DownloadStringCompleted -= RejectedSamples_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var iob = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<SampleProcessOrder>>(e.Result);
                if (iob != null)
                {
                    // A new collection is built even when the rows are the same, so bound views
                    // always refresh after a reload.
                    RejectedSamples = new ObservableCollection<SampleProcessOrder>(iob);
                    if (iob.Any())
                        SelectedRejectedSample = RejectedSamples.First();
                }
                else
                    RejectedSamples = null;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }

        public RelayCommand OpenRejectedSampleMarkupCommand
        {
            get
            {
                return _OpenRejectedSampleMarkupCommand;
            }
            set
            {
                _OpenRejectedSampleMarkupCommand = value;
                RaisePropertyChanged(() => OpenRejectedSampleMarkupCommand);
            }
        }

        bool OpenRejectedSampleMarkupCommandCanExecute()
        {
            return SelectedRejectedSample != null;
        }

        void OpenRejectedSampleMarkupCommandExecute()
        {
            if (OpenRejectedSampleMarkupCommandCanExecute())
            {
                // Same flow as the referred case, but the window opens for the selected rejected
                // sample.
                MarkupWindowLibrary.MarkupWindow mw = new MarkupWindowLibrary.MarkupWindow(SelectedRejectedSample.SampleID, true, false);
                mw.SampleCommentsWindow = () => new NorvoVio.Markup.ViewSampleCommentsWindow();
                if (mw.ShowDialog() == true)
                {
                    TestSubmissionWindows.EditSampleWindow ewin = new TestSubmissionWindows.EditSampleWindow(true);
                    ewin.LoadExistingSample(mw.SampleId);
                    ewin.ShowDialog();
                }
                mw = null;
                LoadRejectedSamples();
                // The reload order here is the reverse of the referred case. Both downloads are
                // asynchronous, so their completion order is not fixed either way.
                LoadReferredSamples();
            }
            else
                System.Windows.MessageBox.Show("Please select a sample with issues");
        }

        public RelayCommand ViewClientWindowCommand
        {
            get
            {
                return _ViewClientWindowCommand;
            }
            set
            {
                _ViewClientWindowCommand = value;
                RaisePropertyChanged(() => ViewClientWindowCommand);
            }
        }

        bool ViewClientWindowCommandCanExecute()
        {
            return SelectedRejectedSample != null;
        }

        void ViewClientWindowCommandExecute()
        {
            if (ViewClientWindowCommandCanExecute())
            {
                // The client window is keyed by the LabID of the selected rejected sample, not by
                // its SampleID.
                TestSubmissionWindows.ViewClientWindow win = new TestSubmissionWindows.ViewClientWindow(SelectedRejectedSample.LabID);
                win.ShowDialog();
            }
            else
                System.Windows.MessageBox.Show("Please select a sample with issues");
        }

        public RelayCommand ClientContactedCommand
        {
            get
            {
                return _ClientContactedCommand;
            }
            set
            {
                _ClientContactedCommand = value;
                RaisePropertyChanged(() => ClientContactedCommand);
            }
        }

        bool ClientContactedCommandCanExecute()
        {
            return SelectedRejectedSample != null;
        }

        void ClientContactedCommandExecute()
        {
            if (ClientContactedCommandCanExecute())
            {
                ClientContacted();
            }
            else
                System.Windows.MessageBox.Show("Please select a sample with issues");
        }

        void ClientContacted()
        {
            // Refuses a second request while IsSaving is true. The flag is set before the download
            // starts, so a repeated click cannot start another request.
            if (IsSaving)
            {
                System.Windows.MessageBox.Show("Updating sample in progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ClientContacted_wc_DownloadStringCompleted;
            // The sample ID goes into the query string. For a sample with ID 42, the request path
            // ends in ClientContacted/?sampleId=42.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/markup/ClientContacted/?sampleId=" + SelectedRejectedSample.SampleID.ToString()));
        }

        void ClientContacted_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Cleared before checking for an error, so a failed request also releases the guard
            // and the user can retry.
            IsSaving = false;
            WebClient wc = ((WebClient)sender);
            wc.DownloadStringCompleted -= ClientContacted_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The response is read as the updated rejected list and replaces RejectedSamples
                // directly, without a separate reload.
                var iob = JsonConvert.DeserializeObject<System.Collections.Generic.IEnumerable<SampleProcessOrder>>(e.Result);
                if (iob != null)
                {
                    RejectedSamples = new ObservableCollection<SampleProcessOrder>(iob);
                    // Checks the new collection rather than the raw sequence; both hold the same
                    // items.
                    if (RejectedSamples.Any())
                        SelectedRejectedSample = RejectedSamples.First();
                }
                else
                    RejectedSamples = null;
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);
            wc.Dispose();
        }
        #endregion
        #endregion
        #region dispose
        /// <summary>
        /// Disposes the four commands only when disposing is true. They are created in the
        /// constructor, so they are non-null unless a setter replaced one with null.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                OpenReferredSampleMarkupCommand.Dispose();
                OpenRejectedSampleMarkupCommand.Dispose();
                ViewClientWindowCommand.Dispose();
                ClientContactedCommand.Dispose();
            }
        }
        #endregion
    }
}
