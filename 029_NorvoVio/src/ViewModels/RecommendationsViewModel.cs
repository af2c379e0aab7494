/*
 * Loads the decision-support recommendations for one sample from the web API, lets the user pick
 * one, fetches that full record and posts edits back. Each request uses its own WebClient from
 * WebFactory. A busy flag is set before the request starts, and the matching completion handler
 * clears the flag, unhooks itself and disposes the client. Setting SelectedRecommendation triggers
 * the detail fetch. That fetch fills Recommendation and OrigRecommendation from the same response,
 * and HasChanges compares the two. A successful save resets the baseline and raises Close through
 * CloseCommand. Callers must call LoadSampleRecommendations before GenerateRecommendation, because
 * only the load methods set SampleId.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalreTra.ViewModels;
using DalbeNia.Web.Models;
using System.Net;
using NorvoVio.Models;
using System.Windows;
using RalreTra.Shared;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using RalreTra.Messaging;
using RalreTra;
using NorvoVio.Helpers;
namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Holds a working copy of the selected recommendation in Recommendation and a separately
    /// deserialized baseline in OrigRecommendation, so edits can be detected without touching the
    /// baseline.
    /// </summary>
    public class RecommendationsViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// True from the start of an upload until its completion handler runs; SaveRecommendation
        /// uses it to refuse a second save.
        /// </summary>
        private bool _IsSaving;

        private RelayCommand _CloseCommand;

        private RelayCommand _SaveSingleCommand;

        private RelayCommand _SaveForAllCommand;

        private RelayCommand _GenerateRecommendationCommand;
        private RelayCommand _ClientStatsCommand;
        
        
        /// <summary>
        /// Decides which save endpoint mode is used; SaveSingle and SaveForAll set it just before
        /// SaveRecommendation reads it into the query string.
        /// </summary>
        private bool _forAll;

        private bool _loadingRecommendations;
        private bool _loadingInformation;

        /// <summary>
        /// Set only by LoadSampleRecommendations and LoadRecommendationInformation;
        /// GenerateRecommendation reuses the last value, so it stays 0 until one of them has run.
        /// </summary>
        private int SampleId;


        private ObservableCollection<Recommendation> _Recommendations;        
        private RecommendationInformation _RecommendationInformation;
        private Recommendation _SelectedRecommendation;                        
        /// <summary>
        /// Baseline copy from the last load or successful save; HasChanges compares Recommendation
        /// against it.
        /// </summary>
        private Recommendation _OrigRecommendation;
        /// <summary>
        /// Editable copy bound to the form and serialized as the body of the save request.
        /// </summary>
        private Recommendation _Recommendation;
        
        #endregion

        #region Constructors


        public RecommendationsViewModel()
        {
            SetupCommands();
        }

        #endregion

        
        #region Setup Commands

        /// <summary>
        /// Each command is built with only an execute delegate; the matching CanExecute check runs
        /// inside the execute method rather than through the command.
        /// </summary>
        private void SetupCommands()
        {
            this.CloseCommand = new RelayCommand(CloseCommandExecute);

            this.SaveForAllCommand = new RelayCommand(SaveForAllCommandExecute);

            this.SaveSingleCommand = new RelayCommand(SaveSingleCommandExecute);
            this.GenerateRecommendationCommand = new RelayCommand(GenerateRecommendationCommandExecute);
            
            this.ClientStatsCommand = new RelayCommand(ClientStatsCommandExecute);
        }        
        

        #endregion

        #region Saving


        //Is saving
        public bool IsSaving
        {
            get
            {
                return this._IsSaving;
            }
            set
            {
                // Raises PropertyChanged only when the value actually changes, so repeated sets do
                // not trigger redundant UI updates.
                if (value != this.IsSaving)
                {
                    this._IsSaving = value;
                    RaisePropertyChanged(() => this.IsSaving);
                }
            }
        }
        #endregion


        #region Closing       

        public RelayCommand CloseCommand
        {
            get
            {
                return this._CloseCommand;
            }
            set
            {
                this._CloseCommand = value;
                RaisePropertyChanged(() => this.CloseCommand);
            }
        }

        /// <summary>
        /// Raises Close to whoever subscribed, typically the hosting view; with no subscribers
        /// nothing happens.
        /// </summary>
        private void CloseCommandExecute()
        {
            if (this.Close != null)
            {
                this.Close(this, EventArgs.Empty);
            }
        }

        public event EventHandler Close;

        // Kept apart so the decision support loads and saves (e.g. under test) where the window
        // types cannot be loaded.
        protected virtual void ShowMessage(string message, string caption = "")
        {
            MessageBox.Show(message, caption);
        }
        #endregion       
        
        #region Save Commands

        public RelayCommand SaveSingleCommand
        {
            get
            {
                return this._SaveSingleCommand;
            }
            set
            {
                this._SaveSingleCommand = value;
                RaisePropertyChanged(() => this.SaveSingleCommand);
            }
        }

        /// <summary>
        /// A save is allowed only when a record has been loaded and its fields differ from the
        /// baseline.
        /// </summary>
        private bool SaveSingleCommandCanExecute()
        {
            return (this.Recommendation != null && this.HasChanges());
        }

        /// <summary>
        /// Runs the check itself and reports an unchanged record to the user instead of sending a
        /// save that would carry no edits.
        /// </summary>
        private void SaveSingleCommandExecute()
        {
            if (this.SaveSingleCommandCanExecute())
            {
                this.SaveSingle();
            }
            else
            {
                ShowMessage("Changes not detected");
            }
        }

        public RelayCommand SaveForAllCommand
        {
            get
            {
                return this._SaveForAllCommand;
            }
            set
            {
                this._SaveForAllCommand = value;
                RaisePropertyChanged(() => this.SaveForAllCommand);
            }
        }

        private bool SaveForAllCommandCanExecute()
        {
            return (this.Recommendation != null && this.HasChanges());
        }

        /// <summary>
        /// Same gate as the single save; only the forAll flag sent to the server differs.
        /// </summary>
        private void SaveForAllCommandExecute()
        {
            if (this.SaveForAllCommandCanExecute())
            {
                this.SaveForAll();
            }
            else
            {
                ShowMessage("Changes not detected");
            }
        }

        public RelayCommand GenerateRecommendationCommand
        {
            get
            {
                return this._GenerateRecommendationCommand;
            }
            set
            {
                this._GenerateRecommendationCommand = value;
                RaisePropertyChanged(() => this.GenerateRecommendationCommand);
            }
        }

        /// <summary>
        /// Generation is offered only after a load has returned an empty list; a null list means
        /// nothing has been loaded yet, so the command does nothing.
        /// </summary>
        private bool GenerateRecommendationCommandCanExecute()
        {            
            return (this.Recommendations != null && !this.Recommendations.Any());
        }

        private void GenerateRecommendationCommandExecute()
        {
            if (this.GenerateRecommendationCommandCanExecute())
            {
                this.GenerateRecommendation();
            }                                        
        }

        public RelayCommand ClientStatsCommand
        {
            get
            {
                return this._ClientStatsCommand;
            }
            set
            {
                this._ClientStatsCommand = value;
                RaisePropertyChanged(() => this.ClientStatsCommand);
            }
        }

        private bool ClientStatsCommandCanExecute()
        {
                       
            return (this.RecommendationInformation != null);
        }

        /// <summary>
        /// Opens the client report for the client of the loaded sample information as a non-modal
        /// window; before that information arrives, the command does nothing.
        /// </summary>
        private void ClientStatsCommandExecute()
        {
            if (this.ClientStatsCommandCanExecute())
            {                                
                var win = new ClientWindows.IndividualClientReportWindow(this.RecommendationInformation.ClientId);
                win.Show();
            }            
        }
        
        public bool ForAll
        {
            get
            {
                return this._forAll;
            }
            set
            {
                if (value != this.ForAll)
                {
                    this._forAll = value;
                    RaisePropertyChanged(() => this.ForAll);
                }
            }
        }

        /// <summary>
        /// Shared by LoadSampleRecommendations and GenerateRecommendation, so only one list request
        /// of either kind runs at a time.
        /// </summary>
        public bool LoadingRecommendations
        {
            get
            {
                return this._loadingRecommendations;
            }
            set
            {
                if (value != this.LoadingRecommendations)
                {
                    this._loadingRecommendations = value;
                    RaisePropertyChanged(() => this.LoadingRecommendations);
                }
            }
        }


        public bool LoadingInformation
        {
            get
            {
                return this._loadingInformation;
            }
            set
            {
                if (value != this.LoadingInformation)
                {
                    this._loadingInformation = value;
                    RaisePropertyChanged(() => this.LoadingInformation);
                }
            }
        }
        #endregion Save Commands

        #region Helpers

        /// <summary>
        /// Asks the server to create recommendations for SampleId and reuses the list-loading
        /// completion handler, so the generated list replaces Recommendations and selects its first
        /// item exactly as a normal load does.
        /// </summary>
        private void GenerateRecommendation()
        {
            if (this.LoadingRecommendations)
            {
                ShowMessage("Generating Decision Support. " + Environment.NewLine + "Please wait.");
                return;
            }

            // Set before the request starts so that a second click during the request hits the
            // guard above.
            this.LoadingRecommendations = true;


            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_LoadSampleRecommendations_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/Recommendation/RetrieveRecomendation/?sampleId={0}", this.SampleId.ToString())));
        }


        /// <summary>
        /// Compares the edited copy against the baseline through ChangeTrackingHelper; both values
        /// are null until a record has been fetched.
        /// </summary>
        public bool HasChanges()
        {          

            return ChangeTrackingHelper.HasChanges<Recommendation>(this.OrigRecommendation, this.Recommendation);
        }
        
        /// <summary>
        /// Entry point for showing a sample: records the id for later generation and fetches the
        /// summary list of recommendations for it.
        /// </summary>
        public void LoadSampleRecommendations(int sampleId)
        {
            if (this.LoadingRecommendations)
            {
                ShowMessage("Loading Decision Support. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.LoadingRecommendations = true;

            this.SampleId = sampleId;

            WebClient wc = WebFactory.ReturnWebClient();

            //Get the event wired up            
            wc.DownloadStringCompleted += wc_LoadSampleRecommendations_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/Recommendation/SampleRecommendations/?sampleId={0}", sampleId.ToString())));

        }

        /// <summary>
        /// Runs when the list request finishes. It replaces Recommendations with the parsed list,
        /// or with null when the body or the parse is empty, then selects the first item, which
        /// starts the detail fetch. On an error the current list and selection stay as they were,
        /// and the error goes to WebErrorHelper.
        /// </summary>
        void wc_LoadSampleRecommendations_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.LoadingRecommendations = false;

            var wc = (WebClient)sender; ;
            // Unhooking the handler and disposing the client at the end means each WebClient
            // serves exactly one request.
            wc.DownloadStringCompleted -= wc_LoadSampleRecommendations_DownloadStringCompleted;


            if (e.Error == null)
            {
                if (e.Result != null)
                {
                    var objs = JsonConvert.DeserializeObject<IEnumerable<Recommendation>>(e.Result);
                    if (objs != null)
                        this.Recommendations = new ObservableCollection<Recommendation>(objs);
                    else
                        this.Recommendations = null;                    
                }
                else
                {
                    this.Recommendations = null;
                }

                // An empty list clears the selection, which in turn clears both Recommendation and
                // OrigRecommendation through the SelectedRecommendation setter.
                if (this.Recommendations != null && this.Recommendations.Any())
                {
                    this.SelectedRecommendation = this.Recommendations.First();
                }
                else
                {
                    this.SelectedRecommendation = null;
                }

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            //Release
            wc.Dispose();
        }

        /// <summary>
        /// Fetches the sample summary used for display and by the client stats command; it has its
        /// own busy flag, so it can run alongside the list request.
        /// </summary>
        public void LoadRecommendationInformation(int sampleId)
        {
            if (this.LoadingInformation)
            {
                ShowMessage("Loading Sample Information. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.LoadingInformation = true;

            this.SampleId = sampleId;

            WebClient wc = WebFactory.ReturnWebClient();

            //Get the event wired up            
            wc.DownloadStringCompleted += wc_LoadRecommendationInformation_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/Recommendation/RecommendationInformation/?sampleId={0}", sampleId.ToString())));

        }

        /// <summary>
        /// Stores the parsed information, or null for an empty body; errors leave the previous
        /// value in place.
        /// </summary>
        void wc_LoadRecommendationInformation_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.LoadingInformation = false;

            var wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= wc_LoadRecommendationInformation_DownloadStringCompleted;


            if (e.Error == null)
            {
                if (e.Result != null)
                {
                    var objs = JsonConvert.DeserializeObject<RecommendationInformation>(e.Result);
                    if (objs != null)
                        this.RecommendationInformation = objs;
                    else
                        this.RecommendationInformation = null;

                }
                else
                {
                    this.RecommendationInformation = null;
                }                

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            //Release
            wc.Dispose();
        }

        /// <summary>
        /// Assigning a new list also notifies ShowRecommendations, because that value is computed
        /// from this list.
        /// </summary>
        public ObservableCollection<Recommendation> Recommendations
        {
            get
            {
                return this._Recommendations;
            }
            set
            {
                if (!Object.Equals(value, this.Recommendations))
                {
                    this._Recommendations = value;
                    RaisePropertyChanged(() => this.Recommendations);                    
                    RaisePropertyChanged(() => this.ShowRecommendations);

                }
            }
        }

        public RecommendationInformation RecommendationInformation
        {
            get
            {
                return this._RecommendationInformation;
            }
            set
            {
                if (!Object.Equals(value, this.RecommendationInformation))
                {
                    this._RecommendationInformation = value;
                    RaisePropertyChanged(() => this.RecommendationInformation);
                }
            }
        }

        /// <summary>
        /// Changing the selection either clears the loaded record or fetches the full record for
        /// the new item; setting the same item again does nothing.
        /// </summary>
        public Recommendation SelectedRecommendation
        {
            get
            {
                return this._SelectedRecommendation;
            }
            set
            {
                if (!Object.Equals(value, this.SelectedRecommendation))
                {
                    this._SelectedRecommendation = value;
                    RaisePropertyChanged(() => this.SelectedRecommendation);

                    // With no selection there is nothing to edit, so both the working copy and the
                    // baseline are dropped.
                    if (this.SelectedRecommendation == null)
                    {
                        this.OrigRecommendation = null;
                        this.Recommendation = null;
                        return;
                    }

                    //Go get                     
                    this.LoadRecommendation();
                }
            }
        }
        public Recommendation OrigRecommendation
        {
            get
            {
                return this._OrigRecommendation;
            }
            set
            {
                if (!Object.Equals(value, this.OrigRecommendation))
                {
                    this._OrigRecommendation = value;
                    RaisePropertyChanged(() => this.OrigRecommendation);
                }
            }
        }

        public Recommendation Recommendation
        {
            get
            {
                return this._Recommendation;
            }
            set
            {
                if (!Object.Equals(value, this.Recommendation))
                {
                    this._Recommendation = value;
                    RaisePropertyChanged(() => this.Recommendation);
                }
            }
        }

        /// <summary>
        /// Reads the staff record held by WebFactory on every access; it raises no change
        /// notification of its own.
        /// </summary>
        public StaffInformation StaffUser
        {
            get
            {
                return WebFactory.Staff;
            }
        }

        private bool _loadingRecommendation;
        public bool LoadingRecommendation
        {
            get
            {
                return this._loadingRecommendation;
            }
            set
            {
                if (value != this.LoadingRecommendation)
                {
                    this._loadingRecommendation = value;
                    RaisePropertyChanged(() => this.LoadingRecommendation);
                }
            }
        }

        /// <summary>
        /// Fetches the full record for the selected summary by its RecID. If a fetch is already
        /// running, the user gets a message and this selection is not fetched.
        /// </summary>
        private void LoadRecommendation()
        {
            if (this.LoadingRecommendation)
            {
                ShowMessage("Loading selected decision support "+Environment.NewLine+"Please wait.");
                return;
            }

            //Sample Recommendation invalid
            if (this.SelectedRecommendation == null)
                return;

            this.LoadingRecommendation = true;

            WebClient wc = WebFactory.ReturnWebClient();
            //Get the event wired up            
            wc.DownloadStringCompleted += wc_LoadRecommendation_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri(string.Format("api/Recommendation/Recommendation/{0}", this.SelectedRecommendation.RecID.ToString())));
        }

        /// <summary>
        /// Parses the response twice so Recommendation and OrigRecommendation are two separate
        /// instances; edits bound to the first leave the baseline untouched, which HasChanges
        /// relies on.
        /// </summary>
        void wc_LoadRecommendation_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.LoadingRecommendation = false;

            var wc = (WebClient)sender; ;
            wc.DownloadStringCompleted -= wc_LoadRecommendation_DownloadStringCompleted;

            //Process the result            
            if (e.Error == null)
            {
                this.Recommendation = JsonConvert.DeserializeObject<Recommendation>(e.Result);

                this.OrigRecommendation = JsonConvert.DeserializeObject<Recommendation>(e.Result);

            }
            else
            {
                //Something wrong
                WebErrorHelper.ProcessWebError(e.Error);
            }
            //Release
            wc.Dispose();

        }

        /// <summary>
        /// ForAll must be set before SaveRecommendation, because that method reads it into the
        /// request URL.
        /// </summary>
        private void SaveForAll()
        {
            this.ForAll = true;

            SaveRecommendation();
        }

        private void SaveSingle()
        {
            this.ForAll = false;

            SaveRecommendation();
        }

        /// <summary>
        /// Posts the working copy as JSON. For example, RecID 42 with ForAll true builds
        /// api/Recommendation/Recommendation/?id=42&amp;forAll=True, since bool.ToString yields
        /// True or False.
        /// </summary>
        private void SaveRecommendation()
        {
            if (this.Recommendation == null)
                return;


            if (this.IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            //Begin the save
            this.IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            //Get the event wired up            
            wc.UploadStringCompleted += wc_SaveRecommendation_UploadStringCompleted;

            wc.UploadStringAsync(WebFactory.BuildUri(string.Format("api/Recommendation/Recommendation/?id={0}&forAll={1}", this.Recommendation.RecID.ToString(), this.ForAll.ToString())), JsonConvert.SerializeObject(this.Recommendation));

        }

        /// <summary>
        /// Replaces the working copy with the server's response. Only when that response reports no
        /// errors does it reset the baseline, confirm and close. When it has errors, the returned
        /// copy stays bound for correction and the old baseline remains, so HasChanges keeps
        /// comparing against the last loaded version.
        /// </summary>
        void wc_SaveRecommendation_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            //Stop the message     
            this.IsSaving = false;

            var wc = (WebClient)sender; ;
            wc.UploadStringCompleted -= wc_SaveRecommendation_UploadStringCompleted;

            //Process the result            
            if (e.Error == null)
            {
                this.Recommendation = JsonConvert.DeserializeObject<Recommendation>(e.Result);
                //No errors on save
                if (!this.Recommendation.HasErrors)
                {
                    this.OrigRecommendation = JsonConvert.DeserializeObject<Recommendation>(e.Result);

                    ShowMessage("Decision Support Saved", "Decision Support Saved");


                    // Goes through the command so closing follows the same path as the user's
                    // close button and raises Close.
                    this.CloseCommand.Execute();
                }               
            }
            else
            {
                //Something wrong
                WebErrorHelper.ProcessWebError(e.Error);
            }
            //Release
            wc.Dispose();
        }
        
        #endregion Helpers

        #region Show

        /// <summary>
        /// True only when there is more than one item; for example, a list of one returns false,
        /// since there is nothing to choose between.
        /// </summary>
        public bool ShowRecommendations
        {
            get
            {
                return (this.Recommendations != null) && this.Recommendations.Count > 1;
            }
        }
        #endregion
        #region Disposing
        /// <summary>
        /// Releases the close, save and generate commands when disposing is true; nothing is
        /// released on the finalizer path.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.CloseCommand.Dispose();


                this.SaveForAllCommand.Dispose();
                this.SaveSingleCommand.Dispose();
                this.GenerateRecommendationCommand.Dispose();                
            }

        }

        #endregion


    }
}
