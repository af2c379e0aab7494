/*
 * Backs a staff screen that lists the test submissions of the agent picked in an agent tree, one
 * page at a time, next to a second list of submissions returned by the test results endpoint.
 * Changing either filter flag resets paging and reloads the agent tree from the server. The tree's
 * completion handler expands every node and reselects the previously chosen agent by ID. Setting
 * SelectedAgent fetches that agent's page of submissions. The submission list request, the results
 * list request and the mark-as-sent request share one WebClient field, so each new one cancels any
 * still running, and the cancelled handler discards its result. Commands open modal windows for
 * the selected submission and then refresh the affected list, and selecting a submission
 * recomputes the progress flags and the Status text.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using NorvoVio.ClientWindows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.TableMaintenanceWindows;
using NorvoVio.TestSubmissionWindows;
using ObvoTia.Helpers;
using RalreTra.ViewModels;
using RalreTra.Shared;
using Newtonsoft.Json;


namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Most commands act on SelectedTestSubmissionsClient first and fall back to
    /// SelectedRecommendationTestSubmission, so when both are set the paged list's selection wins.
    /// </summary>
    public class TestSubmissionsClientViewModel : ViewModelBase
    {
        #region Fields

        private RelayCommand _TestSubmissionReadOnlyWindowCommand;
        private RelayCommand _EditTestWindowCommand;
        private RelayCommand _EmailResultsCommand;
        private RelayCommand _ExportResultsCommand;
        private RelayCommand _PointToConsiderCommand;
        private RelayCommand _ResultsSentCommand;
        /// <summary>
        /// Set just before the mark-as-sent request so the shared results handler knows to show a
        /// confirmation. Both load methods clear it, so a later list reload does not show that
        /// message.
        /// </summary>
        private bool resultsSentMessage = false;
        private RelayCommand _PreviousPageCommand;
        private RelayCommand _NextPageCommand;
        private RelayCommand _AddNewTestWindowCommand;
        /// <summary>
        /// Holds the text that AddStatus writes for the selected submission.
        /// </summary>
        private string _status;
        private ObservableCollection<TestSubmissionsClient> _TestSubmissionsClients;
        private IList<TestSubmissionsClient> _RecommendationTestSubmissions;
        private TestSubmissionsClient _TestSubmissionsClient;
        /// <summary>
        /// Selection in the recommendation list. Most commands use it only when no paged row is
        /// selected.
        /// </summary>
        private TestSubmissionsClient _selectedRecommendationTestSubmission;
        private TestSubmissionsClient _selectedTestSubmissionsClient;
        /// <summary>
        /// Paging window: skip is the offset sent to the server and take is the page size. Skip
        /// moves in steps of take (0, 17, 34) and is reset to 0 when a filter or the agent changes.
        /// </summary>
        private int skip = 0;
        private int take = 17;
        /// <summary>
        /// Shared by the submission list load, the results list load and the mark-as-sent request.
        /// Each one cancels a busy client before replacing it, so an older request still running is
        /// dropped by its handler.
        /// </summary>
        private WebClient testSubmissionsWC;
        private bool _ShowResultsSent;
        #endregion

        #region Constructor

        /// <summary>
        /// TestSubmissionsClient must exist before any selection, because the
        /// SelectedTestSubmissionsClient setter writes LabID into it. The commands are created here
        /// as well, since several property setters call RaiseCanExecuteChanged on them.
        /// </summary>
        public TestSubmissionsClientViewModel()
        {
            TestSubmissionsClient = new TestSubmissionsClient();
            SetupCommands();
        }

        /// <summary>
        /// Create commands
        /// </summary>
        private void SetupCommands()
        {
            // Each command is built from an execute method only, so the selection checks happen
            // inside each execute method. Those methods show a prompt when nothing usable is
            // selected.
            TestSubmissionReadOnlyWindowCommand = new RelayCommand(TestSubmissionReadOnlyWindowCommandExecute);
            EditTestWindowCommand = new RelayCommand(EditTestWindowCommandExecute);
            EmailResultsCommand = new RelayCommand(EmailResultsCommandExecute);
            PointToConsiderCommand = new RelayCommand(PointToConsiderCommandExecute);
            ExportResultsCommand = new RelayCommand(ExportResultsCommandExecute);
            AddNewTestWindowCommand = new RelayCommand(AddNewTestWindowCommandExecute);
            PreviousPageCommand = new RelayCommand(PreviousPageCommandExecute);
            NextPageCommand = new RelayCommand(NextPageCommandExecute);
            ResultsSentCommand = new RelayCommand(ResultsSentCommandExecute);
        }

        #endregion

        #region Commands

        /// <summary>
        /// Triggers events for showing test submission read only window
        /// </summary>
        public RelayCommand TestSubmissionReadOnlyWindowCommand
        {
            get { return _TestSubmissionReadOnlyWindowCommand; }
            set
            {
                // Notification is raised only when a different command instance is assigned. The
                // other command properties below follow the same pattern.
                if (!Equals(value, TestSubmissionReadOnlyWindowCommand))
                {
                    _TestSubmissionReadOnlyWindowCommand = value;
                    RaisePropertyChanged(() => TestSubmissionReadOnlyWindowCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for showing test submission read only window
        /// </summary>
        private void TestSubmissionReadOnlyWindowCommandExecute()
        {
            // When no handler is attached to ViewTestSubmissionSelected nothing happens at all,
            // not even the prompt. Only the paged list's selection is used here, never the
            // recommendation selection.
            if (ViewTestSubmissionSelected != null)
            {
                if (SelectedTestSubmissionsClient != null)
                {
                    // Only the LabID travels in the event args.
                    ViewTestSubmissionSelected(this, new TestSubmissionSelectedEventArgs(SelectedTestSubmissionsClient.LabID));
                }
                else
                {
                    MessageBox.Show("Please Select a Test Submission to view");
                }
            }
        }
        /// <summary>
        /// Event trigger for showing test submission read only window
        /// </summary>
        public event EventHandler<TestSubmissionSelectedEventArgs> ViewTestSubmissionSelected;


        /// <summary>
        /// Triggers events for showing test sumission edit window
        /// </summary>
        public RelayCommand EditTestWindowCommand
        {
            get { return _EditTestWindowCommand; }
            set
            {
                if (!Equals(value, EditTestWindowCommand))
                {
                    _EditTestWindowCommand = value;
                    RaisePropertyChanged(() => EditTestWindowCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for showing test sumission edit window
        /// </summary>
        private void EditTestWindowCommandExecute()
        {
            if (SelectedTestSubmissionsClient != null)
            {
                // The agent tree reload runs only after the modal edit window closes. Its
                // completion handler reselects the current agent by ID.
                var etw = new EditTestWindow(SelectedTestSubmissionsClient.LabID);
                etw.ShowDialog();
                LoadAgentsTreeWithSubmissionCount();
            }
            else if (SelectedRecommendationTestSubmission != null)
            {
                // For a recommendation-list selection no window is opened here. Instead, the LabID
                // is handed to the TestSubmissionSelected subscribers.
                TestSubmissionSelected(this, new TestSubmissionSelectedEventArgs(SelectedRecommendationTestSubmission.LabID));
            }
            else
            {
                MessageBox.Show("Please select a test submission to view");
            }
        }
        /// <summary>
        /// Event trigger for showing test sumission edit window
        /// </summary>
        public event EventHandler<TestSubmissionSelectedEventArgs> TestSubmissionSelected;

        /// <summary>
        /// Triggers events for showing email results window
        /// </summary>
        public RelayCommand EmailResultsCommand
        {
            get { return _EmailResultsCommand; }
            set
            {
                if (!Equals(value, EmailResultsCommand))
                {
                    _EmailResultsCommand = value;
                    RaisePropertyChanged(() => EmailResultsCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for showing email results window
        /// </summary>
        private void EmailResultsCommandExecute()
        {
            if (SelectedTestSubmissionsClient != null)
            {
                // Both branches open the same modal window and afterwards reload the
                // recommendation list through ReloadResults, so that list reflects whatever the
                // window changed.
                var erw = new EmailResultsWindow(SelectedTestSubmissionsClient.LabID);
                erw.ShowDialog();
                ReloadResults();
            }
            else if (SelectedRecommendationTestSubmission != null)
            {
                var erw = new EmailResultsWindow(SelectedRecommendationTestSubmission.LabID);
                erw.ShowDialog();
                ReloadResults();
            }
            else
            {
                MessageBox.Show("Please select a Test Submission to email");
            }
        }

        /// <summary>
        /// Reload test results
        /// </summary>
        public void ReloadResults()
        {
            // Delegates to LoadTestResults, which cancels any request on the shared client and
            // refetches RecommendationTestSubmissions.
            LoadTestResults();
        }

        /// <summary>
        /// Event trigger for reloading test submissions
        /// </summary>
        public event EventHandler ReloadTestResults;

        /// <summary>
        /// Triggers events for exorting results
        /// </summary>
        public RelayCommand ExportResultsCommand
        {
            get { return _ExportResultsCommand; }
            set
            {
                if (!Equals(value, ExportResultsCommand))
                {
                    _ExportResultsCommand = value;
                    RaisePropertyChanged(() => ExportResultsCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for exporting results
        /// </summary>
        private void ExportResultsCommandExecute()
        {
            // Follows the email command: the paged selection first, the recommendation selection
            // second, and the results list is reloaded after the modal window closes.
            if (SelectedTestSubmissionsClient != null)
            {
                var erw = new ExportResultsWindow(SelectedTestSubmissionsClient.LabID);
                erw.ShowDialog();
                ReloadResults();
            }
            else if (SelectedRecommendationTestSubmission != null)
            {
                var erw = new ExportResultsWindow(SelectedRecommendationTestSubmission.LabID);
                erw.ShowDialog();
                ReloadResults();
            }
            else
            {
                MessageBox.Show("Please select a Test Submission to Export");
            }
        }

        /// <summary>
        /// Triggers events for showing point to consider window
        /// </summary>
        public RelayCommand PointToConsiderCommand
        {
            get { return _PointToConsiderCommand; }
            set
            {
                if (!Equals(value, PointToConsiderCommand))
                {
                    _PointToConsiderCommand = value;
                    RaisePropertyChanged(() => PointToConsiderCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for showing point to consider window
        /// </summary>
        private void PointToConsiderCommandExecute()
        {
            // The ID stays null only when neither list has a selection, and that is the only case
            // that shows the prompt. Unlike the email and export commands, nothing is reloaded
            // after this window closes.
            int? id = null;
            if (SelectedTestSubmissionsClient != null)
            {
                id = SelectedTestSubmissionsClient.LabID;
            }
            else if (SelectedRecommendationTestSubmission != null)
            {
                id = SelectedRecommendationTestSubmission.LabID;
            }
            if (id.HasValue)
            {
                var eww = new EditPointsToConsiderWindow(id.Value);
                eww.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a test submission");
            }
        }

        /// <summary>
        /// Triggers events for Marking results as sent
        /// </summary>
        public RelayCommand ResultsSentCommand
        {
            get { return _ResultsSentCommand; }
            set
            {
                if (!Equals(value, ResultsSentCommand))
                {
                    _ResultsSentCommand = value;
                    RaisePropertyChanged(() => ResultsSentCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for marking results as sent
        /// </summary>
        private void ResultsSentCommandExecute()
        {
            if (SelectedTestSubmissionsClient != null)
            {
                // A running list or results request on the shared client is cancelled first. Its
                // handler then sees Cancelled and applies nothing.
                if (testSubmissionsWC != null && testSubmissionsWC.IsBusy)
                {
                    testSubmissionsWC.CancelAsync();
                }

                // Set before the request so wc_ClientResults_DownloadStringCompleted shows the
                // confirmation once this request succeeds.
                resultsSentMessage = true;

                testSubmissionsWC = WebFactory.ReturnWebClient();
                // The response to this call goes to the results handler, so the body it returns is
                // deserialized into RecommendationTestSubmissions in the same way as the results
                // list.
                testSubmissionsWC.DownloadStringCompleted += wc_ClientResults_DownloadStringCompleted;
                testSubmissionsWC.DownloadStringAsync(WebFactory.BuildUri(@"api/staffsubmission/SetResultsSent/?labId=" + SelectedTestSubmissionsClient.LabID));
            }
            else if (SelectedRecommendationTestSubmission != null)
            {
                // Same request as the branch above, keyed on the recommendation list's selection.
                if (testSubmissionsWC != null && testSubmissionsWC.IsBusy)
                {
                    testSubmissionsWC.CancelAsync();
                }

                resultsSentMessage = true;

                testSubmissionsWC = WebFactory.ReturnWebClient();
                testSubmissionsWC.DownloadStringCompleted += wc_ClientResults_DownloadStringCompleted;
                testSubmissionsWC.DownloadStringAsync(WebFactory.BuildUri(@"api/staffsubmission/SetResultsSent/?labId=" + SelectedRecommendationTestSubmission.LabID));

            }
            else
            {
                MessageBox.Show("Please select a test submission");
            }
        }

        /// <summary>
        /// Triggers events for paging to previous boxes
        /// </summary>
        public RelayCommand PreviousPageCommand
        {
            get { return _PreviousPageCommand; }
            set
            {
                if (!Equals(value, PreviousPageCommand))
                {
                    _PreviousPageCommand = value;
                    RaisePropertyChanged(() => PreviousPageCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for paging to previous boxes
        /// </summary>
        private void PreviousPageCommandExecute()
        {
            // CanGoBack is true while skip is above 0. For example, skip 34 (third page) becomes
            // 17 and the second page is requested.
            if (CanGoBack)
            {
                skip = skip - take;
                LoadTestSubmissionsClients();
            }
            else
            {
                MessageBox.Show("No more results");
            }
        }

        /// <summary>
        /// Triggers events for paging to next boxes
        /// </summary>
        public RelayCommand NextPageCommand
        {
            get { return _NextPageCommand; }
            set
            {
                if (!Equals(value, NextPageCommand))
                {
                    _NextPageCommand = value;
                    RaisePropertyChanged(() => NextPageCommand);
                }
            }
        }

        /// <summary>
        /// Execute method for paging to next boxes
        /// </summary>
        private void NextPageCommandExecute()
        {
            // Unlike going back, an unavailable forward move is ignored without a message.
            // CanGoForward needs more than take items in the current collection, so a loaded
            // collection of 18 items moves skip from 0 to 17.
            if (CanGoForward)
            {
                skip = skip + take;
                LoadTestSubmissionsClients();
            }
        }

        /// <summary>
        /// Triggers events for showing add new test window
        /// </summary>
        public RelayCommand AddNewTestWindowCommand
        {
            get { return _AddNewTestWindowCommand; }
            set
            {
                if (!Equals(value, AddNewTestWindowCommand))
                {
                    _AddNewTestWindowCommand = value;
                    RaisePropertyChanged(() => AddNewTestWindowCommand);
                }
            }
        }

        /// <summary>
        /// Validation for a test submission being selected
        /// </summary>
        /// <returns></returns>
        private bool AddNewTestWindowCommandCanExecute()
        {
            // True only when a row of the paged list is selected.
            if (SelectedTestSubmissionsClient != null)
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// Execute method for showing add new test window
        /// </summary>
        private void AddNewTestWindowCommandExecute()
        {
            // An ID of zero or below opens no window.
            var id = SearchForActiveClientID();
            if (id > 0)
            {
                var ntw = new AddNewTestWindow(id);
                ntw.ShowDialog();
            }
        }

        /// <summary>
        /// Keeps showing the client search dialog until an active client is chosen or the loop is
        /// left. A confirmed inactive client opens ClientInactiveWindow. If that returns true, the
        /// loop ends and the inactive client's ID is returned; otherwise a fresh search window is
        /// shown. A search dialog that is not confirmed ends the loop, and the current window's
        /// ClientId is returned as it stands.
        /// </summary>
        private int SearchForActiveClientID()
        {
            var cw = new SearchClientWindow(false);
            while (!cw.ClientActive)
            {
                var result = cw.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    if (!cw.ClientActive)
                    {
                        var ciw = new ClientInactiveWindow(cw.ClientId);
                        var inactiveResult = ciw.ShowDialog();
                        if (inactiveResult.Value) //cancel
                        {
                            break;
                        }
                        // A new window is needed because a WPF window cannot be shown again once
                        // ShowDialog has closed it.
                        cw = new SearchClientWindow(false);
                    }
                }
                else
                {
                    break;
                }
            }

            return cw.ClientId;
        }

        #endregion

        /// <summary>
        /// Helper property for validation of setting progress bar as started
        /// </summary>
        public bool IsStarted
        {
            get
            {
                // These flags read only the paged selection and are false when nothing is
                // selected. The selection setter raises change notifications for all four.
                if (SelectedTestSubmissionsClient != null)
                {
                    return SelectedTestSubmissionsClient.Date_Started.HasValue;
                }
                return false;
            }
        }

        /// <summary>
        /// Helper property for validation of setting progress bar as completed
        /// </summary>
        public bool IsComplete
        {
            get
            {
                if (SelectedTestSubmissionsClient != null)
                {
                    return SelectedTestSubmissionsClient.Date_Completed.HasValue;
                }
                return false;
            }
        }

        /// <summary>
        /// Helper property for validation of setting progress bar as results sent
        /// </summary>
        public bool ResultsSent
        {
            get
            {
                if (SelectedTestSubmissionsClient != null)
                {
                    // Based on DateResultsSent, while AddStatus tests the model's ResultsSent
                    // field instead.
                    return SelectedTestSubmissionsClient.DateResultsSent.HasValue;
                }
                return false;
            }
        }

        public bool AwaitingRecommendation
        {
            get
            {
                if (SelectedTestSubmissionsClient != null)
                {
                    // For a completed submission, the nullable AwaitingRecommendation must hold a
                    // value, because its Value is read directly.
                    if (SelectedTestSubmissionsClient.Date_Completed.HasValue)
                    {
                        return SelectedTestSubmissionsClient.AwaitingRecommendation.Value;
                    }
                    return false;
                }
                return false;
            }
        }

        /// <summary>
        /// Status
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (!Equals(value, Status))
                {
                    _status = value;
                    RaisePropertyChanged(() => Status);
                }
            }
        }

       

        /// <summary>
        /// Test Submission Client ViewModel Collection 
        /// </summary>
        public ObservableCollection<TestSubmissionsClient> TestSubmissionsClients
        {
            get { return _TestSubmissionsClients; }
            set
            {
                // Replacing the collection also refreshes the page slice, both paging flags and
                // the can-execute state of both paging commands, since all of them are derived
                // from it.
                if (!Equals(value, TestSubmissionsClients))
                {
                    _TestSubmissionsClients = value;
                    RaisePropertyChanged(() => TestSubmissionsClients);
                    RaisePropertyChanged(() => TestSubmissionsClientsTake);
                    RaisePropertyChanged(() => CanGoBack);
                    RaisePropertyChanged(() => CanGoForward);
                    PreviousPageCommand.RaiseCanExecuteChanged();
                    NextPageCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Filled by the results handler, either from the TestResults endpoint or from the
        /// mark-as-sent response.
        /// </summary>
        public IList<TestSubmissionsClient> RecommendationTestSubmissions
        {
            get { return _RecommendationTestSubmissions; }
            set
            {
                if (!Equals(value, RecommendationTestSubmissions))
                {
                    _RecommendationTestSubmissions = value;
                    RaisePropertyChanged(() => RecommendationTestSubmissions);
                }
            }
        }

        /// <summary>
        /// Test submission clients limited to the page size
        /// </summary>
        public IEnumerable<TestSubmissionsClient> TestSubmissionsClientsTake
        {
            get
            {
                if (TestSubmissionsClients == null)
                {
                    return null;
                }
                else
                {
                    // Trims the loaded collection to the page size. With 18 loaded items, only the
                    // first 17 are shown, and the 18th only makes CanGoForward true.
                    return TestSubmissionsClients.Take(take);
                }
            }
        }

        /// <summary>
        /// ViewModel for TestSubmissionClient
        /// </summary>
        public TestSubmissionsClient TestSubmissionsClient
        {
            get { return _TestSubmissionsClient; }
            set
            {
                if (!Equals(value, TestSubmissionsClient))
                {
                    _TestSubmissionsClient = value;
                    RaisePropertyChanged(() => TestSubmissionsClient);
                }
            }
        }

        public TestSubmissionsClient SelectedRecommendationTestSubmission
        {
            get { return _selectedRecommendationTestSubmission; }
            set
            {
                if (!Equals(value, SelectedRecommendationTestSubmission))
                {
                    _selectedRecommendationTestSubmission = value;
                    RaisePropertyChanged(() => SelectedRecommendationTestSubmission);
                }
            }
        }

        /// <summary>
        /// Selected test submissions
        /// </summary>
        public TestSubmissionsClient SelectedTestSubmissionsClient
        {
            get { return _selectedTestSubmissionsClient; }
            set
            {
                if (!Equals(value, SelectedTestSubmissionsClient))
                {
                    _selectedTestSubmissionsClient = value;
                    // LabID is copied into the TestSubmissionsClient instance made in the
                    // constructor. A null selection leaves that instance's LabID unchanged.
                    if (value != null)
                    {
                        TestSubmissionsClient.LabID = value.LabID;
                    }
                    RaisePropertyChanged(() => SelectedTestSubmissionsClient);
                    // The four progress flags are computed from the selection, so they are raised
                    // here, and AddStatus then rewrites Status.
                    RaisePropertyChanged(() => IsStarted);
                    RaisePropertyChanged(() => IsComplete);
                    RaisePropertyChanged(() => ResultsSent);
                    RaisePropertyChanged(() => AwaitingRecommendation);
                    EditTestWindowCommand.RaiseCanExecuteChanged();
                    TestSubmissionReadOnlyWindowCommand.RaiseCanExecuteChanged();
                    AddStatus();
                }
            }
        }

        /// <summary>
        /// helper property to show that the system can go back
        /// </summary>
        public bool CanGoBack
        {
            get { return skip > 0; }
        }

        /// <summary>
        /// helper property to show that the system can go forward
        /// </summary>
        public bool CanGoForward
        {
            // True only when the loaded collection holds more than take items. With exactly 17
            // items it is false.
            get { return (TestSubmissionsClients != null && TestSubmissionsClients.Count() > take); }
        }

        /// <summary>
        /// Fetches one page for SelectedAgent using the current filters, skip and take. A null
        /// agent clears the list without sending a request.
        /// </summary>
        public void LoadTestSubmissionsClients()
        {
            if (testSubmissionsWC != null && testSubmissionsWC.IsBusy)
            {
                testSubmissionsWC.CancelAsync();
            }

            // Cleared because the request cancelled above may have been a mark-as-sent one.
            // Otherwise its flag would make a later results load show the confirmation.
            resultsSentMessage = false;

            if (SelectedAgent == null)
            {
                TestSubmissionsClients = null;
                return;
            }

            testSubmissionsWC = WebFactory.ReturnWebClient();
            testSubmissionsWC.DownloadStringCompleted += wc_TestSubmissionsClients_DownloadStringCompleted;
            // The boolean filters are sent through bool.ToString, which gives True or False. Count
            // carries take, so page two sends skip=17&count=17.
            testSubmissionsWC.DownloadStringAsync(WebFactory.BuildUri(@"api/staffsubmission/TestSubmissionsClientProductsFiltered/?" + @"showResultsSent=" + ShowResultsSent.ToString() + "&showUnwantedSubmissions=" + ShowUnwantedSubmissions.ToString() + "&skip=" + skip.ToString() + "&count=" + take.ToString() + "&AgentID=" + SelectedAgent.AgentID.ToString()));
        }

        private void wc_TestSubmissionsClients_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // The handler detaches itself first and disposes the client whatever the outcome. A
            // cancelled request changes nothing, which is how a superseded page request is
            // dropped.
            wc.DownloadStringCompleted -= wc_TestSubmissionsClients_DownloadStringCompleted;
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    TestSubmissionsClients = JsonConvert.DeserializeObject<TestSubmissionClientCollection>(e.Result);
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
            wc.Dispose();
        }

        /// <summary>
        /// Picks the first matching state in a fixed order. The order is: unwanted; not started;
        /// started but neither completed nor ready for markup; ready for markup, not completed and
        /// not all samples done; completed, unsent, awaiting recommendation and all samples done;
        /// completed, unsent and not awaiting; results sent. When nothing matches, or nothing is
        /// selected, Status keeps its previous text. For example, a started submission that is
        /// ready for markup, not completed, with all samples done and not sent matches no branch.
        /// </summary>
        public void AddStatus()
        {
            if (SelectedTestSubmissionsClient != null)
            {
                if (SelectedTestSubmissionsClient.Unwanted)
                {
                    Status = @"Submission is Unwanted";
                    return;
                }
                // Unwanted is checked first, so an unwanted submission never shows a progress
                // state.
                if (SelectedTestSubmissionsClient.Date_Started.HasValue == false)
                {
                    Status = @"Awaiting Processing";
                    return;
                }
                if (SelectedTestSubmissionsClient.Date_Started.HasValue == true)
                {
                    if (SelectedTestSubmissionsClient.Date_Completed.HasValue == false)
                    {
                        if (SelectedTestSubmissionsClient.ReadyForMarkup == false)
                        {
                            Status = @"Processing";
                            return;
                        }
                    }
                }
                if (SelectedTestSubmissionsClient.ReadyForMarkup == true)
                {
                    if (SelectedTestSubmissionsClient.Date_Completed.HasValue == false)
                    {
                        if (SelectedTestSubmissionsClient.AllSamplesCompleted == false)
                        {
                            Status = @"Ready for Markup";
                            return;
                        }
                    }
                }
                if (SelectedTestSubmissionsClient.Date_Completed.HasValue == true)
                {
                    if (SelectedTestSubmissionsClient.ResultsSent == false)
                    {
                        // Reading AwaitingRecommendation.Value requires the nullable to be set for
                        // every completed, unsent submission.
                        if (SelectedTestSubmissionsClient.AwaitingRecommendation.Value == true)
                        {
                            if (SelectedTestSubmissionsClient.AllSamplesCompleted == true)
                            {
                                Status = @"Awaiting Decision Support";
                                return;
                            }
                        }
                    }
                }
                if (SelectedTestSubmissionsClient.Date_Completed.HasValue == true)
                {
                    if (SelectedTestSubmissionsClient.ResultsSent == false)
                    {
                        if (SelectedTestSubmissionsClient.AwaitingRecommendation.Value == false)
                        {
                            Status = @"Results to be sent";
                            return;
                        }
                    }
                }
                if (SelectedTestSubmissionsClient.ResultsSent == true)
                {
                    Status = @"Completed and Results Sent";
                }
            }
        }

        /// <summary>
        /// Refetches the recommendation list on the shared client and cancels whatever that client
        /// was doing. This includes a pending mark-as-sent request, whose confirmation would then
        /// not appear.
        /// </summary>
        public void LoadTestResults()
        {
            if (testSubmissionsWC != null && testSubmissionsWC.IsBusy)
            {
                testSubmissionsWC.CancelAsync();
            }

            resultsSentMessage = false;

            testSubmissionsWC = WebFactory.ReturnWebClient();
            testSubmissionsWC.DownloadStringCompleted += wc_ClientResults_DownloadStringCompleted;
            testSubmissionsWC.DownloadStringAsync(WebFactory.BuildUri(@"api/staffsubmission/TestResults/"));
        }

        private void wc_ClientResults_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // The handler detaches itself so later requests on a new client do not reach it twice.
            wc.DownloadStringCompleted -= wc_ClientResults_DownloadStringCompleted;
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    RecommendationTestSubmissions = JsonConvert.DeserializeObject<TestSubmissionClientCollection>(e.Result);
                    if (resultsSentMessage == true)
                    {
                        MessageBox.Show("Results marked as sent");
                        // Cleared after the message is shown, so later reloads through this
                        // handler stay silent.
                        resultsSentMessage = false;
                    }
                }
                else
                {
                    // An error also clears the flag, so a failed mark-as-sent does not produce a
                    // confirmation on a later successful load.
                    resultsSentMessage = false;
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
        }

        public bool ShowResultsSent
        {
            get { return _ShowResultsSent; }
            set
            {
                if (!Equals(value, ShowResultsSent))
                {
                    _ShowResultsSent = value;
                    RaisePropertyChanged(() => ShowResultsSent);
                    // Changing either filter resets skip to 0 and reloads the agent tree. The
                    // submission list is not fetched here directly; it reloads when SelectedAgent
                    // is set.
                    skip = 0;
                    LoadAgentsTreeWithSubmissionCount();
                }
            }
        }


        private bool _ShowUnwantedSubmissions;

        public bool ShowUnwantedSubmissions
        {
            get { return _ShowUnwantedSubmissions; }
            set
            {
                if (!Equals(value, ShowUnwantedSubmissions))
                {
                    _ShowUnwantedSubmissions = value;
                    RaisePropertyChanged(() => ShowUnwantedSubmissions);
                    skip = 0;
                    LoadAgentsTreeWithSubmissionCount();
                }
            }
        }
        public void LoadAgentsTreeWithSubmissionCount()
        {
            // Uses its own client rather than the shared field, so it neither cancels list
            // requests nor is cancelled by them. Overlapping tree loads each apply their result
            // when they finish. Note that the filter parameter here is named showUnwanted.
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/staffsubmission/AgentsTreeWithSubmissionCountFiltered/?showResultsSent=" + ShowResultsSent.ToString() + @"&showUnwanted=" + ShowUnwantedSubmissions.ToString()));
        }

        private void wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted(object sender,
                                                          DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AgentsTreeWithSubmissionCount_DownloadStringCompleted;
            if (!e.Cancelled)
            {
                if (e.Error == null)
                {
                    // The current agent's ID is captured before Agents is replaced, since the old
                    // tree objects are discarded and the selection has to be found again by ID.
                    int? AgentID = null;
                    if (SelectedAgent != null)
                    {
                        AgentID = SelectedAgent.AgentID;
                    }
                    var result = JsonConvert.DeserializeObject<IEnumerable<AgentTree>>(e.Result);
                    if (result != null)
                    {
                        Agents = new ObservableCollection<AgentTree>(result);
                        foreach (var item in Agents)
                        {
                            ExpandSelectAgent(item, AgentID);
                        }
                        // With no prior agent, the first root node is selected. An empty result
                        // selects nothing.
                        if (!AgentID.HasValue)
                        {
                            if (Agents.Any())
                            {
                                Agents.First().IsSelected = true;
                            }
                        }
                    }
                    else
                    {
                        // A body that deserializes to null clears the tree.
                        Agents = null;
                    }
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
            wc.Dispose();
        }

        /// <summary>
        /// Recursively expands every node and marks any node whose AgentID matches. With a null ID,
        /// nothing is selected here. Children is iterated without a null check, so each node must
        /// carry a collection.
        /// </summary>
        private void ExpandSelectAgent(AgentTree item, int? AgentID)
        {
            item.IsExpanded = true;
            if (AgentID.HasValue)
            {
                if (item.AgentID == AgentID.Value)
                {
                    item.IsSelected = true;
                }
            }
            foreach (var item1 in item.Children)
            {
                ExpandSelectAgent(item1, AgentID);
            }
        }

        private ObservableCollection<AgentTree> _Agents;

        public ObservableCollection<AgentTree> Agents
        {
            get { return _Agents; }
            set
            {
                if (!Equals(value, Agents))
                {
                    _Agents = value;
                    RaisePropertyChanged(() => Agents);
                }
            }
        }

        private AgentTree _SelectedAgent;

        public AgentTree SelectedAgent
        {
            get { return _SelectedAgent; }
            set
            {
                if (!Equals(value, SelectedAgent))
                {
                    // The previous agent is kept so the IDs can be compared. Skip resets only when
                    // the agent ID actually changes, so a reloaded tree node for the same agent
                    // keeps the current page. Every change, even to null, calls
                    // LoadTestSubmissionsClients, which clears the list for a null agent.
                    var previousAgent = _SelectedAgent;
                    _SelectedAgent = value;
                    RaisePropertyChanged(() => SelectedAgent);
                    if (value == null || previousAgent == null || value.AgentID != previousAgent.AgentID)
                    {
                        skip = 0;
                    }
                    LoadTestSubmissionsClients();
                }
            }
        }

      
        protected override void DoDispose(bool disposing)
        {
            // The command objects are released only when disposing is true.
            if (disposing)
            {
                TestSubmissionReadOnlyWindowCommand.Dispose();
                EditTestWindowCommand.Dispose();
                EmailResultsCommand.Dispose();
                AddNewTestWindowCommand.Dispose();
                PreviousPageCommand.Dispose();
                NextPageCommand.Dispose();
            }
        }
    }
}
