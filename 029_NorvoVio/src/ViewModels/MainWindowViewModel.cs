/*
 * Backs the main window: it exposes the signed-in staff member's identity and permissions, picks
 * the starting tab and header, lists active staff from the staff hub, and opens the tool windows
 * behind each menu command. Text typed into the barcode box is sorted by prefix into one of three
 * existence lookups, each sent as an asynchronous web request. Each lookup's completion handler
 * then opens the matching edit or list window, or reports that nothing was found. LoadingSearch is
 * shared between the barcode command and those handlers so that only one lookup runs at a time.
 * Admin staff can switch the current Staff to another staff member and back; both paths rebuild
 * TGID, restart the staff and notification hubs, and raise change notices for the identity
 * properties.
 */
using ClientManagementModule.Views;
using FecpakG2DataSync.Shared;
using Newtonsoft.Json;
using NotificationMessageModule;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Net;
using System.Windows;
using NorvoVio.Audit;
using NorvoVio.StaffWindows;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Help;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class MainWindowViewModel : RalreTra.ViewModels.ViewModelBase
    {
        #region Private Variables
        /// <summary>
        /// Set just before a barcode lookup is sent and cleared first thing in each completion
        /// handler, whether the request failed or not.
        /// </summary>
        private bool _LoadingSearch = false;
        private string _BarcodeText;
        private string _HeaderText;
        #endregion
        #region Constructors
        public MainWindowViewModel()
        {
            SetupCommands();
        }

        /// <summary>
        /// The first four commands are built directly and assigned through their property setters,
        /// which raise PropertyChanged; the rest go through the base class helper SetupCommand,
        /// which takes a selector for the command property.
        /// </summary>
        private void SetupCommands()
        {
            AboutCommand = new RelayCommand(AboutCommandExecute);
            ContactUsCommand = new RelayCommand(ContactUsCommandExecute);
            BarcodeEnteredCommand = new RelayCommand(BarcodeEnteredCommandExecute);
            NotifcationMessagesCommand = new RelayCommand(NotifcationMessagesCommandExecute);

            SetupCommand(() => MarkupAuditsCommand, MarkupAuditsCommandExecute);
            SetupCommand(() => MarkupAuditsToNotifyCommand, MarkupAuditsToNotifyCommandExecute);
            SetupCommand(() => ImpersonateUserCommand, ImpersonateUserCommandExecute);
            SetupCommand(() => StopImpersonatingCommand, StopImpersonatingCommandExecute);
            SetupCommand(() => NoUserErrorLogsCommand, NoUserErrorLogsCommandExecute);
            SetupCommand(() => ControlPanelCommand, ControlPanelCommandExecute);
        }
        #endregion
        #region Properties
        public bool LoadingSearch
        {
            get { return _LoadingSearch; }
            set
            {
                // Only a real change raises PropertyChanged, so a handler setting false when it is
                // already false causes no notification.
                if ((value != LoadingSearch))
                {
                    _LoadingSearch = value;
                    RaisePropertyChanged(() => LoadingSearch);
                }
            }
        }

        /// <summary>
        /// Filtered copy of the hub's active staff that maps each entry's key to the first item of
        /// its tuple; only the change handler below fills it.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> _ActiveStaff = new ObservableCollection<KeyValuePair<string, string>>();
        /// <summary>
        /// Rebuilds the copy from scratch on every change to the hub collection, whatever the
        /// change was. For example, a hub entry ("k1", ("Name1", "AgentA")) appears as ("k1",
        /// "Name1") for admins, or for a staff member whose AgentName is "AgentA", and is left out
        /// for everyone else.
        /// </summary>
        private void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            _ActiveStaff.Clear();
            foreach (var staff in StaffHubClient.Instance.ActiveStaff)
            {
                // Non-admins with no StaffUser see no entries rather than hitting a null
                // reference.
                if (IsAdmin || ((StaffUser != null) && (StaffUser.AgentName == staff.Value.Item2)))
                {
                    _ActiveStaff.Add(new KeyValuePair<string, string>(staff.Key, staff.Value.Item1));
                }
            }
        }

        public ObservableCollection<KeyValuePair<string, string>> ActiveStaff
        {
            get
            {
                ObservableCollection<KeyValuePair<string, Tuple<string, string>>> activeStaff = StaffHubClient.Instance.ActiveStaff;
                // Delegate removal matches on target and method, so this drops an earlier
                // subscription even though it uses a new delegate instance; reading the property
                // many times therefore leaves exactly one handler attached.
                activeStaff.CollectionChanged -= new NotifyCollectionChangedEventHandler(NotifyCollectionChangedEventHandler);
                activeStaff.CollectionChanged += NotifyCollectionChangedEventHandler;
                // The getter does not rebuild the copy, so it holds whatever the last change event
                // produced and stays empty until the hub collection first changes after
                // subscription.
                return _ActiveStaff;
            }
        }
        public ObservableCollection<FecpakG2DataSync.Shared.NotificationMessage> Notifications
        {
            get { return FecpakG2DataSync.Shared.NotificationHubClient.Instance.Notifications; }
        }
        public StaffInformation StaffUser
        {
            get { return RalreTra.Shared.WebFactory.Staff; }

        }
        public StaffInformation AdminStaffUser
        {
            get { return RalreTra.Shared.WebFactory.AdminStaff; }

        }

        // Status it admin staff or not
        public bool IsAdmin
        {
            // A missing admin record reads as not admin instead of throwing, which the ActiveStaff
            // filter relies on.
            get
            {
                if (AdminStaffUser == null)
                    return false;
                else
                    return AdminStaffUser.IsAdmin;
            }
        }

        public bool IsImpersonating
        {
            get { return RalreTra.Shared.WebFactory.IsImpersonating; }
        }

        /// <summary>
        /// Permissions are checked in a fixed order and the first one held wins, which also sets
        /// HeaderText as a side effect. For example, a staff member holding both MarkupPerm and
        /// StaffMaintenacePerm gets index 3 and the header "Markup". Index 1 is never returned.
        /// </summary>
        public int SelectedTabIndex
        {
            get
            {
                var ret = 0; // Default to Test Submission Tab
                // StaffUser must be set before this is read, because it is dereferenced without a
                // null check.
                if (StaffUser.TestSubmissionPerm) // Test Submission Permission Tab
                {
                    ret = 0;
                    HeaderText = "Test Submission";
                }
                else if (StaffUser.ClientMaintenancePerm) // Client Maintence Tab
                {
                    ret = 2;
                    HeaderText = "Client Maintenance";
                    RaisePropertyChanged(() => HeaderText);
                }
                else if (StaffUser.MarkupPerm) // Markup Tab
                {
                    ret = 3;
                    HeaderText = "Markup";
                }
                else if (StaffUser.MarkupControllerPerm) // Markup Controller Tab
                {
                    ret = 4;
                    HeaderText = "Markup Controller";
                }
                else if (StaffUser.StaffMaintenacePerm) // Staff Maintence Tab
                {
                    ret = 5;
                    HeaderText = "Staff Maintenance";
                }
                else if (StaffUser.LookupMaintenancePerm) // Table Maintenance
                {
                    ret = 6;
                    HeaderText = "Table Maintenance";
                }
                // With none of these six permissions the result is 0 and HeaderText keeps its
                // previous value.
                return ret;
            }

        }

        public bool HasPermissions
        {
            get
            {
                // Three permissions counted here (ClientReportingPerm, StaffReportingPerm and
                // ResultsandRecommendationPerm) do not select a tab above, so a staff member
                // holding only those has permissions yet still gets tab 0.
                return StaffUser.TestSubmissionPerm ||
                       StaffUser.ClientMaintenancePerm ||
                       StaffUser.MarkupPerm ||
                       StaffUser.ClientReportingPerm ||
                       StaffUser.MarkupControllerPerm ||
                       StaffUser.StaffMaintenacePerm ||
                       StaffUser.StaffReportingPerm ||
                       StaffUser.LookupMaintenancePerm||
                       StaffUser.ResultsandRecommendationPerm;
            }
        }

        public string BarcodeText
        {
            get { return _BarcodeText; }
            set
            {
                if (!Equals(value, BarcodeText))
                {
                    _BarcodeText = value;
                    RaisePropertyChanged(() => BarcodeText);
                }
            }
        }

        public string HeaderText
        {
            get { return _HeaderText; }
            set
            {
                if (!Equals(value, HeaderText))
                {
                    _HeaderText = value;
                    RaisePropertyChanged(() => HeaderText);
                }
            }
        }

        public RelayCommand NoUserErrorLogsCommand { get; set; }

        /// <summary>
        /// Opens a modeless log viewer; the {0} and {1} paging placeholders in the template are not
        /// filled here.
        /// </summary>
        private void NoUserErrorLogsCommandExecute()
        {
            var alw = new LogViewerWindow();
            alw.LoadLogs("/api/ErrorLog/ReturnErrorLogsNoUser/?pageNumber={0}&pageSize={1}");
            alw.Show();
        }
        public RelayCommand ControlPanelCommand { get; set; }

        /// <summary>
        /// Shown modally, so this command blocks until the control panel closes.
        /// </summary>
        private void ControlPanelCommandExecute()
        {
            var alw = new ControlPanelWindow();
            alw.ShowDialog();
        }

        public RelayCommand ImpersonateUserCommand { get; set; }
        /// <summary>
        /// Only an admin can start impersonating. The admin first picks a staff member in a modal
        /// search window; the staff record is then fetched asynchronously and applied in the
        /// completion handler. Cancelling the search sends no request.
        /// </summary>
        private void ImpersonateUserCommandExecute()
        {
            // Make sure there is an admin staff before continuing
            if (AdminStaffUser != null)
            {
                if (AdminStaffUser.IsAdmin)
                {
                    var srw = new SearchStaffWindow();
                    if (srw.ShowDialog() == true)
                    {
                        var wc = WebFactory.ReturnWebClient();
                        wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(impersonateStaff_wc_DownloadStringCompleted);
                        wc.DownloadStringAsync(
                            WebFactory.BuildUri("api/staff/staff/?staffId={0}",
                            srw.StaffId));
                    }
                }
            }
            
        }

        /// <summary>
        /// Runs when the staff record arrives. It unhooks itself and disposes the client on both
        /// success and failure, so each WebClient serves exactly one request.
        /// </summary>
        void impersonateStaff_wc_DownloadStringCompleted(object sender,
            DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // Remove hand for the download string completed event
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(impersonateStaff_wc_DownloadStringCompleted);
            // Check for any errors
            if (e.Error == null)
            {
                // Only Staff is replaced; AdminStaff stays untouched, which is what lets
                // StopImpersonating restore it later.
                FecpakG2DataSync.Helpers.WebFactory.Staff = JsonConvert.DeserializeObject<StaffInformation>(e.Result);
                // TGID becomes "S" followed by the encrypted form of the new staff id's decimal
                // string, e.g. staff id 42 is encrypted from "42" and prefixed with "S".
                var id = DalbeNia.Web.Keys.EncryptionThread.RunEncrypt(
                        FecpakG2DataSync.Helpers.WebFactory.Staff.StaffId.ToString());
                FecpakG2DataSync.Helpers.WebFactory.TGID = string.Format("S{0}", id);

                // Both hubs are disconnected and then reconnected only after Staff and TGID have
                // been replaced.
                FecpakG2DataSync.Shared.StaffHubClient.Instance.Disconnect();
                FecpakG2DataSync.Shared.NotificationHubClient.Instance.Disconnect();

                FecpakG2DataSync.Shared.StaffHubClient.Instance.Connect();
                FecpakG2DataSync.Shared.NotificationHubClient.Instance.Connect();

                // Raised by name because these getters read shared factory state and have no
                // setters of their own to notify from.
                RaisePropertyChanged("StaffUser");
                RaisePropertyChanged("AdminStaffUser");
                RaisePropertyChanged("IsImpersonating");
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // Free up client
            wc.Dispose();
        }

        public RelayCommand StopImpersonatingCommand { get; set; }

        /// <summary>
        /// Reverses impersonation without a web call by copying AdminStaff back into Staff, then
        /// repeats the same TGID, hub restart and notification sequence as the impersonation
        /// handler.
        /// </summary>
        private void StopImpersonatingCommandExecute()
        {
            // Make sure there is an admin user before continuing 
            if (AdminStaffUser != null)
            {
                if (AdminStaffUser.IsAdmin)
                {
                    FecpakG2DataSync.Helpers.WebFactory.Staff = FecpakG2DataSync.Helpers.WebFactory.AdminStaff;
                    var id = DalbeNia.Web.Keys.EncryptionThread.RunEncrypt(
                        FecpakG2DataSync.Helpers.WebFactory.Staff.StaffId.ToString());
                    FecpakG2DataSync.Helpers.WebFactory.TGID = string.Format("S{0}", id);

                    FecpakG2DataSync.Shared.StaffHubClient.Instance.Disconnect();
                    FecpakG2DataSync.Shared.NotificationHubClient.Instance.Disconnect();

                    FecpakG2DataSync.Shared.StaffHubClient.Instance.Connect();
                    FecpakG2DataSync.Shared.NotificationHubClient.Instance.Connect();

                    RaisePropertyChanged("StaffUser");
                    RaisePropertyChanged("AdminStaffUser");
                    RaisePropertyChanged("IsImpersonating");
                }
            }
        }

        public RelayCommand MarkupAuditsCommand { get; set; }

        private void MarkupAuditsCommandExecute()
        {
            // Shown modeless, so the command returns immediately and several audit windows can be
            // open at once.
            var asaw = new AgentSampleAuditWindow();
            asaw.Show();
        }

        public RelayCommand MarkupAuditsToNotifyCommand { get; set; }

        private void MarkupAuditsToNotifyCommandExecute()
        {
            var asaw = new AgentSampleAuditToNotifyWindow();
            asaw.Show();
        }

        private RelayCommand _NotifcationMessagesCommand;

        public RelayCommand NotifcationMessagesCommand
        {
            get { return _NotifcationMessagesCommand; }
            set
            {
                _NotifcationMessagesCommand = value;
                RaisePropertyChanged(() => NotifcationMessagesCommand);
            }
        }

        private bool NotifcationMessagesCommandCanExecute()
        {
            return true;
        }

        private void NotifcationMessagesCommandExecute()
        {
            NotificationMessagesWindow smw = new NotificationMessagesWindow();
            smw.ShowDialog();
        }


        private RelayCommand _AboutCommand;

        public RelayCommand AboutCommand
        {
            get { return _AboutCommand; }
            set
            {
                _AboutCommand = value;
                RaisePropertyChanged(() => AboutCommand);
            }
        }

        private bool AboutCommandCanExecute()
        {
            return true;
        }

        private void AboutCommandExecute()
        {
            var a = new AboutWindow();
            a.ShowDialog();
        }

        private RelayCommand _ContactUsCommand;

        public RelayCommand ContactUsCommand
        {
            get { return _ContactUsCommand; }
            set
            {
                _ContactUsCommand = value;
                RaisePropertyChanged(() => ContactUsCommand);
            }
        }

        private bool ContactUsCommandCanExecute()
        {
            return true;
        }

        private void ContactUsCommandExecute()
        {
            var a = new ContactUsWindow(true);
            a.ShowDialog();
        }

        private RelayCommand _BarcodeEnteredCommand;

        public RelayCommand BarcodeEnteredCommand
        {
            get { return _BarcodeEnteredCommand; }
            set
            {
                _BarcodeEnteredCommand = value;
                RaisePropertyChanged(() => BarcodeEnteredCommand);
            }
        }

        private bool BarcodeEnteredCommandCanExecute()
        {
            return (!string.IsNullOrWhiteSpace(BarcodeText));
        }

        private void BarcodeEnteredCommandExecute()
        {
            if (BarcodeEnteredCommandCanExecute())
            {
                if (BarcodeText.StartsWith("@L", StringComparison.OrdinalIgnoreCase))
                {
                    var s = BarcodeText.Substring(2);
                    int i = 0;
                    // If the text after the prefix is not an integer, for example "@Labc", nothing
                    // is sent, but the text is still cleared below.
                    if (int.TryParse(s, out i))
                    {
                        // A lookup already in flight returns early, before the clearing step, so
                        // the typed text stays in the box for another try.
                        if (LoadingSearch)
                        {
                            ShowMessage("Locating search. " + Environment.NewLine + "Please wait.");
                            return;
                        }
                        else
                        {
                            LoadingSearch = true;
                            var wc = WebFactory.ReturnWebClient();
                            wc.DownloadStringCompleted += submissionExists_wc_DownloadStringCompleted;
                            // The parsed id travels as UserState and is cast back to int in the
                            // completion handler.
                            wc.DownloadStringAsync(WebFactory.BuildUri(
                                "api/StaffSubmission/TestSubmissionExists/?labID=" + i.ToString()), i);
                        }

                    }
                }
                else if (BarcodeText.StartsWith("@S", StringComparison.OrdinalIgnoreCase))
                {
                    var s = BarcodeText.Substring(2);
                    int i = 0;
                    if (int.TryParse(s, out i))
                    {
                        if (LoadingSearch)
                        {
                            ShowMessage("Locating sample. " + Environment.NewLine + "Please wait.");
                            return;
                        }
                        else
                        {
                            LoadingSearch = true;
                            var wc = WebFactory.ReturnWebClient();
                            wc.DownloadStringCompleted += sampleExists_wc_DownloadStringCompleted;
                            wc.DownloadStringAsync(WebFactory.BuildUri(
                                "api/sample/sampleexists/?sampleID=" + i.ToString()), i);
                        }
                    }
                }
                else
                {
                    if (LoadingSearch)
                    {
                        ShowMessage("Locating search. " + Environment.NewLine + "Please wait.");
                        return;
                    }
                    else
                    {
                        LoadingSearch = true;
                        var wc = WebFactory.ReturnWebClient();
                        wc.DownloadStringCompleted += bsrSampleExists_wc_DownloadStringCompleted;
                        // The name is escaped for the query string, e.g. "AB 12" becomes
                        // "AB%2012", while the unescaped text goes as UserState for the not-found
                        // message.
                        wc.DownloadStringAsync(WebFactory.BuildUri(
                            "api/sample/BsrIndividualSampleExists/?individualname=" + Uri.EscapeDataString(BarcodeText)), BarcodeText);
                    }

                }

                // Cleared as soon as the request is sent, without waiting for the response; the
                // handlers rely on UserState rather than on this property.
                BarcodeText = null;

            }
            else
            {
                ShowMessage("Please enter search details");
            }
        }
        /// <summary>
        /// LoadingSearch is reset before anything else, so a failed request or a parse error still
        /// unlocks new lookups.
        /// </summary>
        void bsrSampleExists_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingSearch = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= bsrSampleExists_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The response body must be a JSON boolean; any other body makes DeserializeObject
                // throw inside the handler.
                var res = JsonConvert.DeserializeObject<bool>(e.Result);
                var submissionNumber = (string)e.UserState;
                if (res)
                {
                    BSRIndividualSampleListWindow bclw = new BSRIndividualSampleListWindow(submissionNumber);
                    bclw.ShowDialog();
                }
                else
                {
                    // Uses MessageBox directly rather than ShowMessage, so overriding ShowMessage
                    // does not affect this message.
                    MessageBox.Show("Barcode '" + submissionNumber + "' individual samples not found");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        void submissionExists_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingSearch = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= submissionExists_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var res = JsonConvert.DeserializeObject<bool>(e.Result);
                // The cast matches the int passed as UserState when the "@L" request was sent.
                var submissionNumber = (int)e.UserState;
                if (res)
                {
                    OpenTestSubmission(submissionNumber);
                }
                else
                {
                    ShowMessage("Submission " + submissionNumber.ToString() + " not found");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        // Kept apart so the barcode lookup runs (e.g. under test) where the window types cannot be
        // loaded.
        protected virtual void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Modal, so the completion handler returns only after the edit window closes; overriding
        /// it keeps lookups runnable without that window.
        /// </summary>
        protected virtual void OpenTestSubmission(int labId)
        {
            var aw = new EditTestWindow(labId);
            aw.ShowDialog();
        }

        void sampleExists_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            LoadingSearch = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= sampleExists_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                var res = JsonConvert.DeserializeObject<bool>(e.Result);
                var sampleNumber = (int)e.UserState;
                if (res)
                {
                    // The sample window is created first and then loads the existing sample by
                    // number before being shown modally.
                    var sw = new EditSampleWindow(true);
                    sw.LoadExistingSample(sampleNumber);
                    sw.ShowDialog();
                }
                else
                {
                    MessageBox.Show("Sample " + sampleNumber.ToString() + " not found");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }
        #endregion
        #region Command Cleanup
        /// <summary>
        /// With disposing true it disposes BarcodeEnteredCommand, ContactUsCommand and
        /// AboutCommand, all of which SetupCommands assigned in the constructor, so none of them is
        /// null here.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                BarcodeEnteredCommand.Dispose();
                ContactUsCommand.Dispose();
                AboutCommand.Dispose();
            }

        }
        #endregion

    }
}
