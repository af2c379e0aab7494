using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorvoVio.Models;
using NorvoVio.TestSubmissionWindows;
using RalreTra.Shared;
using RalreTra.ViewModels;
using TestSubmission = NorvoVio.Models.TestSubmission;

namespace NorvoVio.ViewModels

{
    /// <summary>
    /// SearchAllViewModel Class, the backend for the Search Window.
    /// </summary>
    class SearchAllViewModel : ViewModelBase
    {
        /// <summary>
        /// The Current Tab's Page Index, defines which results to Show.
        /// </summary>
        public int pageIndex
        {
            //Checks if this is a different pageIndex to prevent unnecessary binding calls.
            get { return _pageIndex; }
            set
            {
                // Setting the current page again is ignored, so it neither clears the cache nor
                // sends a request.
                if (value != pageIndex)
                {
                    //Sets _pageIndex to the new value, notifies the GUI that the binding has changed.
                    _pageIndex = value;
                    RaisePropertyChanged(() => pageIndex);
                    //Resets Tab Results
                    TabResults = new Dictionary<string, List<Object>>();
                    //Shows Loading Message
                    ShowMessageOverlay = true;
                    Message = "Loading More Results";
                    //Loads New Results
                    LoadTypeResults();
                }
            }
        }

        private int _pageIndex;
        private int _ListSelectedIndex;

        /// <summary>
        /// The Index of the Selected Record in the ItemsControl.
        /// </summary>
        public int ListSelectedIndex
        {
            get { return _ListSelectedIndex; }
            // No change notification is raised, so changes made from code do not reach the view.
            set { _ListSelectedIndex = value; }
        }

        /// <summary>
        /// Used both for the slice sent to the service and for the Next limit.
        /// </summary>
        private int pageSize = 17;
        private string _searchString;
        private bool _SearchFocused;
        private string _SelectedTabName;
        private Dictionary<string, List<Object>> _TabResults;
        private Dictionary<string, List<int>> _AllResultIds;
        private bool _ShowMessageOverlay = true;
        private string _Message = "Enter Search";
        private object _selectedRecord;

        /// <summary>
        /// Constructor, initializes commands.
        /// </summary>
        public SearchAllViewModel()
        {
            pageIndex = 0;
            SetupCommands();
        }

        /// <summary>
        /// Instantiates Command Definitions.
        /// </summary>
        private void SetupCommands()
        {
            // Only execute delegates are given here. Each Execute method calls its own CanExecute
            // check instead.
            SelectCommand = new RelayCommand(SelectCommandExecute);
            NextCommand = new RelayCommand(NextCommandExecute);
            PrevCommand = new RelayCommand(PrevCommandExecute);
            CloseCommand = new RelayCommand(CloseCommandExecute);
        }

        /// <summary>
        /// Delegate to Determine Whether to Show the Result Grid.
        /// </summary>
        public bool ResultsVisible
        {
            get
            {
                return SelectedTabName != null && TabResults.ContainsKey(SelectedTabName);
            }
        }

        /// <summary>
        /// Whether the Overlay Showing Search Instructions is Visible.
        /// </summary>
        public bool ShowMessageOverlay
        {
            get { return _ShowMessageOverlay; }
            set
            {
                if (!Equals(value, ShowMessageOverlay))
                {
                    _ShowMessageOverlay = value;
                    RaisePropertyChanged(() => ShowMessageOverlay);
                }
            }
        }

        /// <summary>
        /// The Message to show if an overlay is visible.
        /// </summary>
        public string Message
        {
            get { return _Message; }
            set
            {
                if (!String.Equals(value, Message))
                {
                    _Message = value;
                    RaisePropertyChanged(() => Message);
                }
            }
        }

        /// <summary>
        /// The String that the User Entered into the SearchBox.
        /// </summary>
        public string SearchString
        {
            get { return _searchString; }
            set
            {
                _searchString = value;
                RaisePropertyChanged(() => SearchString);
                // These are computed from SearchString and have no setters of their own to
                // announce them.
                RaisePropertyChanged(() => NeedsMoreCharacters);
                RaisePropertyChanged(() => ShowSearchWatermark);
                // A new search starts from the first page. When already on page 0 this does
                // nothing.
                pageIndex = 0;
                if (!NeedsMoreCharacters)
                {
                    StartSearchWait();
                }
                else
                {
                    // Below three characters no new wait starts here, and results already loaded
                    // stay as they are.
                    Message = "Enter Search";
                }
            }
        }

        /// <summary>
        /// Whether the SearchBox is Focused.  This is used for showing the watermark to the user.
        /// </summary>
        public bool SearchFocused
        {
            get { return _SearchFocused; }
            set
            {
                if (!Equals(value, SearchFocused))
                {
                    _SearchFocused = value;
                    RaisePropertyChanged(() => SearchFocused);
                    RaisePropertyChanged(() => ShowSearchWatermark);
                }
            }
        }

        /// <summary>
        /// True if the SearchString is Empty and the SearchBox is not Selected.
        /// </summary>
        public bool ShowSearchWatermark
        {
            get
            {
                return String.IsNullOrWhiteSpace(SearchString) && !SearchFocused;
            }
        }

        /// <summary>
        /// Determines if we have enough information to start querying the Database.
        /// </summary>
        public bool NeedsMoreCharacters
        {
            // Only spaces are removed before counting, so "a b c" passes (3) while "ab " does not
            // (2). Tabs still count.
            get { return SearchString == null || SearchString.Replace(" ", "").Length < 3; }
        }

        /// <summary>
        /// The current Result TabName to show the results from.  
        /// This is determined by whatever TabPane the user navigates to in the SearchWindow.
        /// </summary>
        public string SelectedTabName
        {
            get { return _SelectedTabName; }
            set
            {
                if (!String.Equals(value, SelectedTabName))
                {
                    _SelectedTabName = value;
                    RaisePropertyChanged(() => SelectedTabName);
                    // A newly chosen tab starts on its first page.
                    pageIndex = 0;
                    // Still needed when pageIndex was already 0, since the setter then loads
                    // nothing.
                    LoadTypeResults();
                }
            }
        }

        /// <summary>
        /// Dictionary of TabResults keyed to the TabName, this houses the result data after it loads.
        /// </summary>
        public Dictionary<string, List<Object>> TabResults
        {
            get { return _TabResults; }
            set
            {
                _TabResults = value;
                RaisePropertyChanged(() => TabResults);
            }
        }

        /// <summary>
        /// The ResultIds, loaded by the API and keyed to the TabName. These determine which records to load when the user hits next.
        /// </summary>
        public Dictionary<string, List<int>> AllResultIds
        {
            get { return _AllResultIds; }
            set
            {
                _AllResultIds = value;
                RaisePropertyChanged(() => AllResultIds);
            }
        }

        /// <summary>
        /// The Record that has been selected in the record display.
        /// </summary>
        public object SelectedRecord
        {
            get { return _selectedRecord; }
            set
            {
                _selectedRecord = value;
                RaisePropertyChanged(() => SelectedRecord);
            }
        }

        private BackgroundWorker searchBw;

        /// <summary>
        /// Starts or resets a backgroundWorker that pauses between searches to give the user a chance to keep typing.
        /// </summary>
        private void StartSearchWait()
        {
            if (searchBw != null && searchBw.IsBusy)
            {
                searchBw.CancelAsync();
            }
            // A new worker is made each time, because the cancelled one is still sleeping and a
            // busy BackgroundWorker cannot be run again.
            searchBw = new BackgroundWorker();
            searchBw.WorkerSupportsCancellation = true;
            searchBw.DoWork += (s, e) =>
                               {
                                   // This is the typing pause. Each keystroke cancels the previous
                                   // worker, so with keys 50 ms apart only the last one reaches
                                   // LoadAllResults, 125 ms after typing stops.
                                   Thread.Sleep(125);
                                   // Cancellation is only seen after the full sleep, so a
                                   // cancelled worker still holds its thread for 125 ms.
                                   if (((BackgroundWorker)s).CancellationPending)
                                   {
                                       e.Cancel = true;
                                   }
                               };
            // RunWorkerCompleted is raised on the thread that called RunWorkerAsync. That is the
            // UI thread when the wait starts from the bound SearchString setter, so LoadAllResults
            // can set bound properties.
            searchBw.RunWorkerCompleted += (s, e) =>
                                           {
                                               if (e.Cancelled)
                                               {
                                                   return;
                                               }
                                               LoadAllResults();
                                           };
            searchBw.RunWorkerAsync();
        }

        private WebClient LoadAllResultsWebClient;

        /// <summary>
        /// Initiates a call to LoadAllResults API.  The results of this call will determine the appropriate tabs to show.
        /// </summary>
        private void LoadAllResults()
        {
            // Only the reply for the latest text should be applied, so a search still in flight is
            // cancelled.
            if (LoadAllResultsWebClient != null && LoadAllResultsWebClient.IsBusy)
            {
                LoadAllResultsWebClient.CancelAsync();
            }
            ShowMessageOverlay = true;
            Message = "Loading Results";
            // A new client is made per request, because a WebClient still busy with the cancelled
            // download cannot start another.
            LoadAllResultsWebClient = WebFactory.ReturnWebClient();
            LoadAllResultsWebClient.DownloadStringCompleted += LoadAllResultsWebClient_DownloadStringCompleted;
            LoadAllResultsWebClient.DownloadStringAsync(WebFactory.BuildUri("api/lookup/supersearch/?searchString=" + Uri.EscapeDataString(SearchString ?? "")));
        }

        /// <summary>
        /// Handles the Results of the LoadAllResults API call.
        /// </summary>
        void LoadAllResultsWebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var webClient = (WebClient)sender;
            // The handler is unhooked from the sender rather than the field, since the field may
            // already hold a newer client.
            webClient.DownloadStringCompleted -= LoadAllResultsWebClient_DownloadStringCompleted;
            // A superseded search is dropped without touching the results.
            if (e.Cancelled)
            {
                webClient.Dispose();
                return;
            }
            // On an error only the client is disposed, and the overlay stays on "Loading Results".
            if (e.Error == null)
            {
                //Deserializes the Dictionary of Tab Names keyed to a list of Ids
                AllResultIds = JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(e.Result);
                
                //Resets the TabResults since the SearchString has Changed.
                TabResults = new Dictionary<string, List<Object>>();

                //If there is at least one TabName with results
                if (AllResultIds.Any())
                {
                    //Sets the message to prompt the user to select a tab to load the results for that TabName.
                    Message = "Select Result Type to Search";
                }
                else //Otherwise
                {
                    //Clears whatever was displayed before, since there are no results to show.
                    SelectedRecord = null;
                    //Shows a messsage letting the user know the search found nothing.
                    Message = "No Matches Found";
                }
            }
            webClient.Dispose();
        }

        private WebClient LoadTypeResultsWebClient;

        /// <summary>
        /// Attempts to Load the results for the currently Selected Tab.
        /// </summary>
        private void LoadTypeResults()
        {
            // The completion handler files its results under whatever SelectedTabName is when the
            // reply arrives. A request still running for another tab or page is therefore
            // cancelled here, and its reply comes back with Cancelled set and is only disposed.
            if (LoadTypeResultsWebClient != null && LoadTypeResultsWebClient.IsBusy)
            {
                LoadTypeResultsWebClient.CancelAsync();
            }
            //If there are no results for this selected tabname, clears the SelectedRecord and returns.
            if (AllResultIds == null || TabResults == null || !AllResultIds.ContainsKey(SelectedTabName))
            {
                //sets the selectedRecord to null in case it has previous data from the current or another tab.
                SelectedRecord = null;
                return;
            }

            //If there already IS data for this tab, moves to the first item and returns.
            if (TabResults.ContainsKey(SelectedTabName))
            {
                // Only the current page is ever cached, since a page change clears TabResults.
                if (TabResults[SelectedTabName].Any())
                {
                    SelectedRecord = TabResults[SelectedTabName].First();
                }
                return;
            }

            //Calculates the starting index based on the pageSize and pageIndex
            int start = pageSize * pageIndex;
            //Calculates the number of records to load based on the pageSize and count of IDs for this TabName
            int count = Math.Min(pageSize, AllResultIds[SelectedTabName].Count - start);

            //Serializes a subset of the idList for this TabName 
            var subIdList = JsonConvert.SerializeObject(AllResultIds[SelectedTabName].GetRange(start, count));

            //Sets the GUI Message and Calls the API to get the subset of Results
            Message = "Loading Results";
            // The slice sent is ids [start, start + count). With 40 ids on page 2, start is 34 and
            // count is Math.Min(17, 6) = 6, so the last six ids are requested.
            LoadTypeResultsWebClient = WebFactory.ReturnWebClient();
            LoadTypeResultsWebClient.DownloadStringCompleted += LoadTypeResultsWebClient_DownloadStringCompleted;
            LoadTypeResultsWebClient.DownloadStringAsync(WebFactory.BuildUri("api/lookup/SearchByTypeAndId/?type=" + SelectedTabName + "&Ids=" + subIdList));
        }

        /// <summary>
        /// Handles the results of the LoadTypeResults API call.
        /// </summary>
        void LoadTypeResultsWebClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var webClient = ((WebClient)sender);
            webClient.DownloadStringCompleted -= LoadTypeResultsWebClient_DownloadStringCompleted;
            if (e.Cancelled || TabResults == null)
            {
                webClient.Dispose();
                return;
            }
            if (e.Error == null)
            {
                // The overlay is hidden only by a successful page reply.
                ShowMessageOverlay = false;
                //Defares the result as a dynamic list of objects.
                List<dynamic> tempList = JsonConvert.DeserializeObject<List<dynamic>>(e.Result);

                //Instantiates a new List<object> to receive the new data.
                List<object> resultList = new List<object>();

                //Gets the Type definition of the currently selected tab, allowing us to dynamically load the results based on the TabName;
                // NorvoVio.Models.Sample is built in the markup library, so it is looked up there
                // when this assembly has no model of that name.
                Type resultType = Assembly.GetAssembly(typeof(SearchAllViewModel)).GetType("NorvoVio.Models." + SelectedTabName)
                    ?? typeof(NorvoVio.Models.Sample).Assembly.GetType("NorvoVio.Models." + SelectedTabName);
                
                //Moves through the results of the API call
                foreach (var temp in tempList.Where(x => x != null))
                {
                    //Uses Reflection to convert the IEnumerable of the API result and the desired result type into a NEW object of that Type
                    //and adds it to the List
                    if (temp != null && resultType != null)
                    {
                        // Items are only added when the tab name matches a class in
                        // NorvoVio.Models in this assembly. For any other name the tab ends up
                        // with an empty list.
                        resultList.Add(ConvertToObject(temp, resultType));
                    }
                }

                if (TabResults.ContainsKey(SelectedTabName))
                {
                    TabResults[SelectedTabName] = resultList;
                }
                else
                {
                    TabResults.Add(SelectedTabName, resultList);
                }

                if (TabResults[SelectedTabName].Any())
                {
                    SelectedRecord = TabResults[SelectedTabName].First();
                }
                // Adding to the dictionary in place raises nothing, so the change is announced
                // here by hand. The setter only announced the empty dictionary.
                RaisePropertyChanged(() => TabResults);
                // This is the only place ResultsVisible is announced.
                RaisePropertyChanged(() => ResultsVisible);
            }
            webClient.Dispose();
        }

        /// <summary>
        /// Builds a resultType instance through its parameterless constructor and copies matching
        /// JSON properties into it. Only public properties with a public setter are filled, and
        /// names must match exactly, case included. Properties with no JSON counterpart keep the
        /// constructor's value.
        /// </summary>
        public object ConvertToObject(dynamic toConvert, Type resultType)
        {
            if (toConvert == null|| resultType == null)
            {
                return null;
            }

            //Gets the properties of the target result type
            var properties = resultType.GetProperties();
            //Creates a blank instance of the result type.
            var result = Activator.CreateInstance(resultType);

            //Moves through each of the properties of the target result type and attempts to find a match in the source object.
            foreach (var pInfo in properties)
            {
                // GetSetMethod returns null for read-only properties and for non-public setters,
                // so those are skipped.
                if (pInfo.GetSetMethod() != null)
                {
                    //A Temporary copy of the value to add to the new object.
                    dynamic value;
                    //Moves through each of the KeyValuePairs in the source object and looks for a matching Key to the current property name
                    //of the target result type.
                    foreach (JProperty pair in toConvert)
                    {
                        if (pInfo.Name == pair.Name)
                        {
                            //Copies the matched Value of the KeyValuePair to our temporary object.
                            if (pInfo.PropertyType == typeof(int))
                            {
                                // A JSON null here throws. Only the nullable branches accept null.
                                value = (int)pair.Value;
                            }
                            else if (pInfo.PropertyType == typeof(string))
                            {
                                value = ((string)pair.Value);
                                if (value != null)
                                {
                                    //Clean the source string of errant Carriage Return and Newline characters as these have been known to cause issues.
                                    value = value.Replace(Environment.NewLine, " | ");
                                    // Runs after the Environment.NewLine replacement so that a
                                    // "\r\n" pair becomes one separator. With the order swapped,
                                    // "a\r\nb" would end as "a\r | b" instead of "a | b". A lone
                                    // "\r" is left in place.
                                    value = value.Replace("\n", " | ");
                                }
                            }
                            else if (pInfo.PropertyType == typeof(bool))
                            {
                                value = (bool)pair.Value;
                            }
                            else if (pInfo.PropertyType == typeof(int?))
                            {
                                value = (int?)pair.Value;
                            }
                            else if (pInfo.PropertyType == typeof(bool?))
                            {
                                value = (bool?)pair.Value;
                            }
                            else
                            {
                                // Any other property type, such as a DateTime or an enum, is not
                                // copied. SetValue receives null, which clears the property.
                                value = null;
                            }

                            //Sets the value of the result propert from the Temporary Value.
                            pInfo.SetValue(result, value, null);
                            //Processing is complete for this property, moves out of the KeyValuePair loop.
                            break;
                        }
                    }
                }
            }
            //Returns the new result.
            return result;
        }

        /// <summary>
        /// RelayCommand that defines the 'Select' button's behavior.
        /// </summary>
        public RelayCommand SelectCommand
        {
            get { return _selectCommand; }
            set
            {
                _selectCommand = value;
                RaisePropertyChanged(() => SelectCommand);
            }
        }

        /// <summary>
        /// Determines if we can run the SelectedCommand.
        /// </summary>

        private bool SelectCommandCanExecute()
        {
            return SelectedRecord != null;
        }

        /// <summary>
        /// Opens the Selected Record in the Detail Window for it's TabName.
        /// </summary>
        private void SelectCommandExecute()
        {
            if (!SelectCommandCanExecute())
            {
                MessageBox.Show("Please Select a Record");
                return;
            }

            // The tab name also picks the edit window. Only TestSubmission and Sample open one,
            // and other tabs do nothing on Select.
            switch (SelectedTabName)
            {
                case "TestSubmission":
                    // Until the new tab's page arrives, SelectedRecord can still hold the previous
                    // tab's record, so this cast can fail and nothing opens.
                    var test = SelectedRecord as TestSubmission;
                    if (test != null)
                    {
                        var submissionWindow = new EditTestWindow(test.LabID);
                        submissionWindow.ShowDialog();
                    }
                    break;
                case "Sample":
                    var samp = SelectedRecord as Sample;
                    if (samp != null)
                    {
                        var sampleWindow = new EditSampleWindow(true);
                        sampleWindow.LoadExistingSample(samp.SampleID);
                        sampleWindow.ShowDialog();
                    }
                    break;
                default:
                    break;
            }
        }

        public event EventHandler Close;

        /// <summary>
        /// RelayCommand that defines the 'Close' button's behavior.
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

        /// <summary>
        /// Fires and Event to Close the Window.
        /// </summary>
        private void CloseCommandExecute()
        {
            // Without a subscriber, Close does nothing.
            if (Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// RelayCommand that defines the 'Next' button's behavior.
        /// </summary>
        public RelayCommand NextCommand
        {
            get { return _NextCommand; }
            set
            {
                _NextCommand = value;
                RaisePropertyChanged(() => NextCommand);
            }
        }

        /// <summary>
        /// Determines if we can run the NextCommand
        /// </summary>
        /// <returns></returns>
        private bool NextCommandCanExecute()
        {
            // Next is allowed only while the following page would start inside the id list, which
            // also keeps the start index in LoadTypeResults below the count. With 34 ids, page 0
            // passes (17 < 34) and page 1 fails (34 < 34), so there are exactly two pages.
            return AllResultIds != null && SelectedTabName != null &&
                   AllResultIds.ContainsKey(SelectedTabName) &&
                   ((pageSize * (pageIndex + 1)) < AllResultIds[SelectedTabName].Count);
        }

        /// <summary>
        /// Loads the next subset of data starting at (pageSize * pageIndex)
        /// </summary>
        private void NextCommandExecute()
        {
            if (NextCommandCanExecute())
            {
                // The setter clears the cache and loads the new page.
                pageIndex++;
            }
            else
            {
                MessageBox.Show("No more results");
            }
        }

        /// <summary>
        /// RelayCommand that defines the 'Previous' button's behavior.
        /// </summary>
        public RelayCommand PrevCommand
        {
            get { return _PrevCommand; }
            set
            {
                _PrevCommand = value;
                RaisePropertyChanged(() => PrevCommand);
            }
        }

        /// <summary>
        /// Determines if we can run the PrevCommand
        /// </summary>
        private bool PrevCommandCanExecute()
        {
            return pageIndex > 0;
        }

        /// <summary>
        /// Loads the previous subset of data starting at (pageSize * pageIndex)
        /// </summary>
        private void PrevCommandExecute()
        {
            if (PrevCommandCanExecute())
            {
                pageIndex--;
            }
        }

        RelayCommand _selectCommand;
        RelayCommand _NextCommand;
        RelayCommand _PrevCommand;
        private RelayCommand _CloseCommand;

        /// <summary>
        /// Releases all memory used by the ViewModel
        /// </summary>
        /// <param name="disposing"></param>
        protected override void DoDispose(Boolean disposing)
        {
            if (disposing)
            {
                SelectCommand.Dispose();
                NextCommand.Dispose();
                PrevCommand.Dispose();
                CloseCommand.Dispose();

                if (AllResultIds != null)
                {
                    while (AllResultIds.Any())
                    {
                        AllResultIds[AllResultIds.First().Key] = null;
                        AllResultIds.Remove(AllResultIds.First().Key);
                    }
                    AllResultIds = null;
                }

                if (TabResults != null)
                {
                    while (TabResults.Any())
                    {
                        TabResults[TabResults.First().Key] = null;
                        TabResults.Remove(TabResults.First().Key);
                    }
                    TabResults = null;
                }
                if (searchBw != null)
                {
                    searchBw.Dispose();
                }
                GC.Collect();
            }
        }
    }
}
