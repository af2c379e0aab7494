/*
 * Drives a WPF screen for viewing, creating and editing one staff record against a web API. The
 * record is fetched or built into two separate objects: Staff, which the screen edits, and
 * OrigStaff, the untouched baseline that HasChanges compares against. Commands start asynchronous
 * WebClient uploads (add or update), guarded by IsSaving so only one save runs at a time. Each
 * completion handler replaces Staff with the server's reply, resets the baseline on success,
 * raises StaffAdded or StaffUpdated and clears _closeSave. CloseSave lets the host window ask
 * whether it may close, prompting to save when edits are pending.
 */
using System;
using System.Net;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;
using System.Security.Cryptography;
using RalreTra.ViewModels;
using NorvoVio.Helpers;
using RalreTra.Shared;
using NorvoVio.Models;
using NorvoVio.StaffWindows;
using NorvoVio.ClientWindows;
using RalreTra.Controls;

namespace NorvoVio.ViewModels
{
    public class StaffViewModel : ViewModelBase
    {
        /// <summary>
        /// True from the moment an add or update upload starts until its completion handler runs;
        /// blocks a second save and a close during that time.
        /// </summary>
        private bool _IsSaving;
        /// <summary>
        /// Set true by CloseSave and set back to false by both upload completion handlers, whatever
        /// the outcome.
        /// </summary>
        public bool _closeSave = false;

        #region Commands

        RelayCommand _SaveCommand;
        RelayCommand _SubmitCommand;
        RelayCommand _ReportCommand;
        RelayCommand _ClientCommand;

        #endregion

        public StaffViewModel() 
        {
            SetupCommands();
        }

        #region EditStaff
        public void EditStaff(int staffId) 
        {
            LoadStaff(staffId);
        }
        #endregion

        #region Commands

        /// <summary>
        /// Creates every command of the screen; the two log commands go through the base class
        /// SetupCommand helper instead of direct assignment.
        /// </summary>
        void SetupCommands() 
        {
            ReportCommand = new RelayCommand(() => ReportCommandExecute());
            SubmitCommand = new RelayCommand(() => SubmitCommandExecute());
            SaveCommand = new RelayCommand(() => SaveCommandExecute());
            ClientCommand = new RelayCommand(() => ClientCommandExecute());

            SetupCommand(() => StaffErrorLogsCommand, () => StaffErrorLogsCommandExecute());
            SetupCommand(() => StaffMicroILogsCommand, () => StaffMicroILogsCommandExecute());
        }

        public RelayCommand StaffErrorLogsCommand { get; set; }
        void StaffErrorLogsCommandExecute()
        {
           
            LogViewerWindow window = new LogViewerWindow();
            // The doubled braces leave literal {0} and {1} in the string at the pageNumber and
            // pageSize slots, while the staff ID is filled in now.
            window.LoadLogs($"/api/ErrorLog/ReturnStaffErrorLogs/?Staffid={Staff.StaffID}&pageNumber={{0}}&pageSize={{1}}");
            window.Show();
        }

        public RelayCommand StaffMicroILogsCommand { get; set; }
        void StaffMicroILogsCommandExecute()
        {

            LogViewerWindow window = new LogViewerWindow();
            window.LoadLogs($"/api/ICD/ReturnStaffMicroILogs/?Staffid={Staff.StaffID}&pageNumber={{0}}&pageSize={{1}}");
            window.Show();
        }

        /// <summary>
        /// The setter raises PropertyChanged only when the value actually changes, so repeated
        /// writes of the same flag do not notify bindings.
        /// </summary>
        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }

            set
            {
                if (value != this.IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        /// <summary>
        /// Closing sequence for save
        /// </summary>
        public bool CloseSave()
        {
            if (this.IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }
            _closeSave = true;
            if (!this.HasChanges())
            {
                return true;
            }
            
            // The trailing true arguments are passed straight to SavePromptWindow.Show; the result
            // is compared against MessageBoxResult values below.
            var messageResult = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (messageResult == MessageBoxResult.No)
            {
                return true;
            }
            else if (messageResult == MessageBoxResult.Yes)
            {
                // A StaffID of zero or less means the record has never been stored, so it is
                // added; for example ID 0 goes to AddStaff and ID 42 goes to UpdateStaff.
                if (Staff.StaffID <= 0)
                {
                    this.AddStaff();
                }
                else
                {
                    this.UpdateStaff();
                }
                // The save is only started here, so closing is refused; the window has to be
                // closed again after the upload completes.
                return false;
            }
            return false;
        }

        public bool HasChanges()
        {
            // Compares the edited record with the baseline captured at load or after the last
            // successful save.
            return ChangeTrackingHelper.HasChanges(OrigStaff, Staff);
        }



        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }

            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }
        /// <summary>
        /// Uploads through AddStaff, and only when HasChanges reports an edit; otherwise the user
        /// is told nothing changed.
        /// </summary>
        private void SaveCommandExecute()
        {

            if (this.HasChanges())
            {
                this.AddStaff();
            }
            else
            {
                ShowMessage("No changes were detected");
            }
        }


        public RelayCommand SubmitCommand
        {
            get { return _SubmitCommand; }

            set
            {
                _SubmitCommand = value;
                RaisePropertyChanged(() => SubmitCommand);
            }
        }
        /// <summary>
        /// Uploads through UpdateStaff, and only when HasChanges reports an edit.
        /// </summary>
        private void SubmitCommandExecute()
        {

            if (this.HasChanges())
            {
                this.UpdateStaff();
            }
            else
            {
                ShowMessage("No changes were detected");
            }
        }


        public RelayCommand ReportCommand
        {
            get { return _ReportCommand; }

            set
            {
                _ReportCommand = value;
                RaisePropertyChanged(() => ReportCommand);
            }
        }
        /// <summary>
        /// Opens the report only for a loaded record whose StaffName is non-empty; with a null
        /// record or an empty name nothing happens.
        /// </summary>
        private void ReportCommandExecute()
        {
            if (Staff != null)
            {
                if (!string.IsNullOrEmpty(Staff.StaffName))
                {
                    IndividualStaffReportWindow win = new IndividualStaffReportWindow(
                        Staff.StaffID);
                    win.ShowDialog();
                    return;
                }
            }
        }


        public RelayCommand ClientCommand
        {
            get { return _ClientCommand; }

            set
            {
                _ClientCommand = value;
                RaisePropertyChanged(() => ClientCommand);
            }
        }
        /// <summary>
        /// Lets the user pick a client for this staff member and, only when the search dialog
        /// returns true, opens that client for editing.
        /// </summary>
        private void ClientCommandExecute()
        {

            if (Staff != null)
            {
                if (!string.IsNullOrEmpty(Staff.StaffName))
                {
                    SearchClientByManagerWindow win = new SearchClientByManagerWindow(false, Staff);
                    // The cast throws if ShowDialog returns null.
                    if ((bool)win.ShowDialog())
                    {
                        EditClientWindow editWin = new EditClientWindow(win.ClientId);
                        editWin.ShowDialog();
                    }
                }
            }
        }
        #endregion

        #region Properties
        public DalbeNia.Web.Models.StaffInformation StaffUser
        {
            get
            {
                return WebFactory.Staff;
            }
        }

        NorvoVio.Models.Staff _staff;
        public NorvoVio.Models.Staff Staff
        {
            get
            {
                return _staff;
            }

            set
            {
                // Like the other property setters below, this one assigns and notifies only when
                // the new value differs by object.Equals.
                if (!object.Equals(value, this.Staff))
                {
                    _staff = value;
                    RaisePropertyChanged(() => this.Staff);
                }
            }
        }
        NorvoVio.Models.Staff _origStaff;
        public NorvoVio.Models.Staff OrigStaff
        {
            get
            {
                return _origStaff;
            }

            set
            {
                if (!object.Equals(value, this.OrigStaff))
                {
                    _origStaff = value;
                    RaisePropertyChanged(() => this.OrigStaff);
                }
            }
        }
        string _staffID;
        public string StaffID
        {
            get
            {
                return _staffID;
            }

            set
            {
                if (!object.Equals(value, this.StaffID))
                {
                    _staffID = value;
                    RaisePropertyChanged(() => this.StaffID);
                }
            }
        }
        string _staffName;
        public string StaffName
        {
            get
            {
                return _staffName;
            }

            set
            {
                if (!object.Equals(value, this.StaffName))
                {
                    _staffName = value;
                    RaisePropertyChanged(() => this.StaffName);
                }
            }
        }
        string _staffUsername;
        public string StaffUsername
        {
            get
            {
                return _staffUsername;
            }

            set
            {
                if (!object.Equals(value, this.StaffUsername))
                {
                    _staffUsername = value;
                    RaisePropertyChanged(() => this.StaffUsername);
                }
            }
        }
        #endregion

        #region LoadStaff

        /// <summary>
        /// Starts the fetch and returns at once; Staff and OrigStaff are filled later by the
        /// completion handler.
        /// </summary>
        void LoadStaff(int staffId)
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += staff_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/staff/staff/?staffId=" + staffId.ToString()));
        }

        void staff_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Each handler unsubscribes itself and disposes its WebClient, so every request uses a
            // fresh client and no handler fires twice.
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= staff_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var staff = JsonConvert.DeserializeObject<NorvoVio.Models.Staff>(e.Result);
                this.Staff = staff;
                // Deserializing the same JSON a second time gives a separate object, so later
                // edits to Staff do not also change the baseline.
                this.OrigStaff = JsonConvert.DeserializeObject<Models.Staff>(e.Result);
            }
            else
            {
                // On failure Staff and OrigStaff keep their previous values.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        #endregion


        #region UpdateStaff
        /// <summary>
        /// Posts the whole Staff object as JSON; the reply is handled in
        /// UpdateStaff_wc_uploadStringCompleted.
        /// </summary>
        void UpdateStaff()
        {
            if (this.IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += UpdateStaff_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/Staff/updateStaff/"),
                JsonConvert.SerializeObject(Staff));
        }

        void UpdateStaff_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared first so that a new save can start again whatever the reply turns out to be.
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= UpdateStaff_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                var staff = JsonConvert.DeserializeObject<Models.Staff>(e.Result);
                // The reply replaces the edited record even when it reports errors, so server-side
                // error details reach the bindings.
                this.Staff = staff;

                // Only an error-free reply counts as saved: the message is shown, StaffUpdated
                // fires and the baseline is reset so HasChanges turns false.
                if (!Staff.HasErrors)
                {
                    ShowMessage("Staff details successfully updated.");
                    if (StaffUpdated != null)
                    {
                        StaffUpdated(this, EventArgs.Empty);
                    }

                    this.OrigStaff = JsonConvert.DeserializeObject<Models.Staff>(e.Result);
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
                _closeSave = false;
            }

            wc.Dispose();
            _closeSave = false;
        }

        #endregion

        #region AddStaff
        /// <summary>
        /// Same guard and upload pattern as UpdateStaff, but posting to the add endpoint.
        /// </summary>
        void AddStaff()
        {
            if (this.IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }
            this.IsSaving = true;
            var wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += staffadd_wc_uploadStringCompleted;
            wc.UploadStringAsync(WebFactory.BuildUri("api/staff/addStaff/"),
                JsonConvert.SerializeObject(this.Staff));
            
        }

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        #region Events

        public event EventHandler StaffAdded;
        public event EventHandler StaffUpdated;

        #endregion

        void staffadd_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= staffadd_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                var staff = JsonConvert.DeserializeObject<NorvoVio.Models.Staff>(e.Result);
                this.Staff = staff;

                // The baseline is reset only for a non-null, error-free reply; on errors the old
                // baseline remains, so HasChanges still reports the edits.
                if (Staff != null && !Staff.HasErrors)
                {
                    this.OrigStaff = JsonConvert.DeserializeObject<Models.Staff>(e.Result);

                    ShowMessage(Staff.StaffName + " successfully registered");
                    if (StaffAdded != null)
                    {
                        StaffAdded(this, EventArgs.Empty);
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
                _closeSave = false;
            }

            wc.Dispose();
            _closeSave = false;
        }

        #endregion

        /// <summary>
        /// Disposes the Save, Submit and Report commands when called with disposing set to true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                SaveCommand.Dispose();
                SubmitCommand.Dispose();
                ReportCommand.Dispose();
            }
        }

        /// <summary>
        /// Prepares a blank record for the given agent. Staff and OrigStaff are two separate
        /// objects built with the same values, so their comparison starts from matching values and
        /// a fresh form reports no changes until the user edits it.
        /// </summary>
        public void LoadNewStaff(int AgentID)
        {

            
            Staff = new Models.Staff()
            {
                Active = true,
                UsingTestingParameters = true
            };

            OrigStaff = new Models.Staff()
            {
                Active = true,
                UsingTestingParameters = true
            };

            Staff.AgentID = AgentID;
            OrigStaff.AgentID =AgentID;
        }
    }
}
