using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using NotificationMessageModule.ViewModels.ItemViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using LorvaTec.Shared.Validation;
using RalreTra.Controls;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels
{
    /// <summary>
    /// Notification Message Recipient ViewModel Class
    /// </summary>
    public class NotificationMessageRecipientsViewModel : ViewModelBase
    {
        #region Fields

        private String _txtRecipients;
        private Int32? _scheduleId;
        private String _scheduleClientEmail;
        ObservableCollection<NotificationMessageRecipientView> _recipients;
        NotificationMessageRecipientView _selectedRecipient;
        NotificationMessageRecipientItemViewModel _currentRecipient;

        #endregion

        #region Constructors
        /// <summary>
        /// Notification Message Recipient ViewModel Constructor
        /// </summary>
        public NotificationMessageRecipientsViewModel()
        {
            // Commands are created here, so they exist before the view binds to them.
            SetupCommands();
        }

        #endregion

        /// <summary>
        /// Search for Client function
        /// </summary>
        public static System.Func<String> SearchClientFunction { get; set; }

        /// <summary>
        /// Search for Staff function
        /// </summary>
        public static System.Func<Int32?> SearchStaffFunction { get; set; }

        /// <summary>
        /// Search for rep function
        /// </summary>
        public static System.Func<Int32?> SearchRepFunction { get; set; }

        /// <summary>
        /// Search for staff email function
        /// </summary>
        public static System.Func<String> SearchStaffEmail { get; set; }

        #region Commands
        /// <summary>
        /// Setup commands 
        /// </summary>
        private void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => NewClientRecipientCommand, NewClientRecipientCommandExecute);
            SetupCommand(() => NewStaffRecipientCommand, NewStaffRecipientCommandExecute);
            SetupCommand(() => NewRepRecipientCommand, NewRepRecipientCommandExecute);
            SetupCommand(() => NewEmailRecipientCommand, NewEmailRecipientCommandExecute);
            SetupCommand(() => RemoveRecipientCommand, RemoveRecipientCommandExecute);
            SetupCommand(() => AddNewEmailRecipientsCommand, AddNewEmailRecipientsCommandExecute);
        }

        /// <summary>
        /// New client recipient command to add client recipient
        /// </summary>
        public RelayCommand NewClientRecipientCommand { get; set; }
        /// <summary>
        /// Client recipient command when clicked on 'Client' button in the view
        /// </summary>
        private void NewClientRecipientCommandExecute()
        {
            if (SearchClientFunction == null)
            {
                return;
            }

            String clientInfo = SearchClientFunction();
           
            // Null means the search was cancelled, and nothing is saved.
            if (clientInfo == null)
            {
                return;
            }

            // Check if selected email already exists for the selected client in the emails list
            var clientInfoSplitted = clientInfo.Split(',');
            var clientEmail = clientInfoSplitted[1];
            var selectedClientId = clientInfoSplitted[0];

            var recipient = new NotificationMessageRecipient
            {
                ScheduleId = ScheduleId.Value,
                ClientId = Convert.ToInt32(selectedClientId)
            };

            var alreadyAdded = false;

            // A duplicate needs both the same email and the same client id. The same address under
            // another client is accepted.
            foreach (var email in Recipients.ToList())
            {
                if (clientEmail == email.Email)
                {
                    if (Convert.ToInt32(selectedClientId) == email.ClientId)
                    { 
                        ShowMessage("This email address " + clientEmail + " has already been added for the selected client.");
                        alreadyAdded = true;
                        break;
                    }
                }
            }

            if (!alreadyAdded)
            {
                NotificationMessageRecipientLoader.SaveNotificationMessageRecipient(recipient,
                SaveNotificationMessageRecipientComplete);

                alreadyAdded = false;
            }
       }

        /// <summary>
        /// Saves Notification Message Recipient to the database
        /// </summary>
        /// <param name="result">Notification Message Recipient to save</param>
        private void SaveNotificationMessageRecipientComplete(NotificationMessageRecipient result)
        {
            // After a save, the display row is loaded by the new id, so the grid shows the row as
            // the view loader returns it rather than the bare saved recipient.
            NotificationMessageRecipientViewLoader.LoadNotificationMessageRecipientView(result.Id,
               LoadNotificationMessageRecipientViewComplete);
        }

        /// <summary>
        /// Loads Notification Message Recipient View from the database
        /// </summary>
        /// <param name="result">Notification Message Recipient View to load</param>
        private void LoadNotificationMessageRecipientViewComplete(NotificationMessageRecipientView result)
        {
            // Appends to the current list without reloading and leaves the selection as it is.
            this.Recipients.Add(result);
        }

        /// <summary>
        /// New Staff recipient command to add new staff recipient
        /// </summary>
        public RelayCommand NewStaffRecipientCommand { get; set; }

        /// <summary>
        /// Staff recipient command when clicked on 'Staff' button in the view
        /// </summary>
        private void NewStaffRecipientCommandExecute()
        {
            if (SearchStaffFunction == null || SearchStaffEmail == null)
            {
                return;
            }

            String staffEmail = SearchStaffEmail();

            // Null means the search was cancelled, and nothing is saved.
            if (staffEmail == null)
            {
                return;
            }

            // Check if selected email already exists for the selected staff in the emails list
            var emailInfoSplitted = staffEmail.Split(',');
            var email = emailInfoSplitted[0];
            var staffId = emailInfoSplitted[1];
           
            var recipient = new NotificationMessageRecipient
            {
                ScheduleId = ScheduleId.Value,
                StaffId = Convert.ToInt32(staffId)
            };

            var alreadyAdded = false;

            // A duplicate needs both the same email and the same staff id.
            foreach (var potentialAgent in Recipients.ToList())
            {
                if (email == potentialAgent.Email)
                {
                    if (Convert.ToInt32(staffId) == potentialAgent.StaffId)
                    {
                        ShowMessage("This email address " + email + " has already been added for the selected staff.");
                        alreadyAdded = true;
                        break;
                    }
                }
            }

            if (!alreadyAdded)
            {
                NotificationMessageRecipientLoader.SaveNotificationMessageRecipient(recipient,
                SaveNotificationMessageRecipientComplete);

                alreadyAdded = false;
            }
        }

        /// <summary>
        /// New Representative recipient command to add new representative recipient
        /// </summary>
        public RelayCommand NewRepRecipientCommand { get; set; }

        /// <summary>
        /// Representative recipient command when clicked on 'Rep' button in the view
        /// </summary>
        private void NewRepRecipientCommandExecute()
        {
            if (SearchRepFunction == null)
            {
                return;
            }

            var repId = SearchRepFunction();

            // No value means the search was cancelled.
            if (repId.HasValue == false)
            {
                return;
            }

            var recipient = new NotificationMessageRecipient
            {
                ScheduleId = ScheduleId.Value,
                ClientId = repId.Value
            };

           NotificationMessageRecipientLoader.SaveNotificationMessageRecipient(recipient,
              SaveNotificationMessageRecipientComplete);
        }

        /// <summary>
        /// Txt Recipients property to be linked with the txtRecipient
        /// </summary>
        public String TxtRecipients
        {
            get
            {
                return this._txtRecipients;
            }
            set
            {
                // Raises PropertyChanged only when the value actually changes.
                if (Object.Equals(value, this.TxtRecipients) == false)
                {
                    this._txtRecipients = value;
                    this.RaisePropertyChanged(() => this.TxtRecipients);
                }
            }
        }

        /// <summary>
        /// Close AddEmail Recipients Window event, to close the AddEmail Recipients Window after Adding email
        /// </summary>
        public event EventHandler CloseAddEmailRecipientsWindow;

        /// <summary>
        /// AddNew Email Recipients command to add Email
        /// </summary>
        public RelayCommand AddNewEmailRecipientsCommand { get; set; }

        /// <summary>
        /// AddNew Email Recipients command when clicked on submit
        /// </summary>
        private void AddNewEmailRecipientsCommandExecute()
        {
            if (Recipients == null)
            {
                // When ScheduleId is null, LoadRecipients puts an empty collection in place right
                // away, so the ToList below has a list to copy.
                LoadRecipients();
            }

            List<NotificationMessageRecipientView> notificationMessageRecipientViews = (this.Recipients ?? new ObservableCollection<NotificationMessageRecipientView>()).ToList();

           List<NotificationMessageRecipient> notificationMessageRecipients = new List<NotificationMessageRecipient>();

            String[] emails = Regex.Split(this.TxtRecipients, "[(\r\n);]").Distinct().ToArray();

            // Number of distinct pieces after splitting, with empty pieces included.
            int emailsLength = emails.Count();

            // Regex.Split of an empty string returns a single empty element, so this branch means
            // nothing was typed. Input made only of separators gives several empty strings, which
            // Distinct reduces to one.
            if (emails[0] == "" && emailsLength ==1)
            {
                ShowMessage("Please enter valid email address.");
            }
            else
            {
                // Holds the addresses that passed the duplicate check but are not yet validated.
                List<String> emailsToAdd = new List<String>();

                bool alreadyAdded = false;

                foreach (var email in emails)
                {
                    foreach (var notificationMessage in notificationMessageRecipientViews)
                    {
                        // Matching is exact string equality on the trimmed entry.
                        if (email.Trim() == notificationMessage.Email)
                        {
                            // Only typed-in addresses, with neither ClientId nor StaffId, count as
                            // duplicates. The same address already attached to a client or staff
                            // member can still be added as a plain email.
                            if (notificationMessage.ClientId == null)
                            {
                                if (notificationMessage.StaffId == null)
                                {
                                    ShowMessage("This email address " + email + " has already been added.");
                                    alreadyAdded = true;
                                }
                            }
                        }
                    }

                    if (!alreadyAdded)
                    {
                        emailsToAdd.Add(email);
                    } 

                    // Reset for each address, so one duplicate does not drop the addresses after
                    // it.
                    alreadyAdded = false;

                }

                foreach(var emailToAdd in emailsToAdd)
                {
                    // Skips the empty pieces left between adjacent separators, as in the split
                    // example above.
                    if (string.IsNullOrEmpty(emailToAdd))
                    {
                        continue;
                    }

                    // remove space before and after the string if any
                    var newEmail = emailToAdd.Trim();         

                    // Validation runs on the trimmed address, and only valid addresses are saved.
                    if (TGRegularExpressions.IsValidEmail(newEmail))
                    {
                        NotificationMessageRecipient notificationMessageRecipient = new NotificationMessageRecipient();
                        notificationMessageRecipient.ScheduleId = this.ScheduleId.Value;
                        notificationMessageRecipient.Email = newEmail;

                        notificationMessageRecipients.Add(notificationMessageRecipient);

                        // Runs for every valid address. The text is cleared and the window is
                        // asked to close as soon as one address passes, while later invalid ones
                        // still show their message.
                        this.TxtRecipients = string.Empty;
                        if (CloseAddEmailRecipientsWindow != null)
                        {
                            CloseAddEmailRecipientsWindow(this, EventArgs.Empty);
                        }

                    }
                    else
                    {
                        ShowMessage(newEmail + " is not a valid email address! Please enter valid email address.");
                    }
                  
                }
            }

            // All collected addresses go in one call. This also runs when the input was empty or
            // every address was rejected, passing an empty list.
            NotificationMessageRecipientLoader.SaveNotificationMessageRecipients(notificationMessageRecipients,
              SaveNotificationMessageRecipientsComplete);
        }

        /// <summary>
        /// New Email recipient command to add Email recipient
        /// </summary>
        public RelayCommand NewEmailRecipientCommand { get; set; }

        /// <summary>
        /// New Email recipient command when clicked on 'Email' button in the view
        /// Opens up AddEmailRecipients window
        /// </summary>
        private void NewEmailRecipientCommandExecute()
        {
            // Cleared before opening, so text from an earlier entry does not reappear.
            this.TxtRecipients = string.Empty;

            AddEmailRecipientsWindow email = new AddEmailRecipientsWindow(this);
            // ShowDialog blocks until the window closes. The window is closed by the
            // CloseAddEmailRecipientsWindow event raised on submit.
            email.ShowDialog();

        }

        /// <summary>
        /// Saves Notification Message Recipients to the database
        /// </summary>
        /// <param name="result">Notification Message Recipients to save</param>
        private void SaveNotificationMessageRecipientsComplete(IEnumerable<NotificationMessageRecipient> result)
        {
            // A null result adds nothing to the list.
            if (result == null)
            {
                return;
            }

            foreach (var r in result)
            {
                // Rows for typed-in emails are built here from the saved records and marked
                // IsEmail, with no second load per row.
                this.Recipients.Add(new NotificationMessageRecipientView()
                {
                    Id = r.Id,
                    IsEmail = true,
                    Email = r.Email,
                    ClientId = r.ClientId,
                    StaffId = r.StaffId 
                });
            }
        }

        /// <summary>
        /// Remove recipient command to remove the selected recipient
        /// </summary>
        public RelayCommand RemoveRecipientCommand { get; set; }

        /// <summary>
        /// Remove recipient command when clicked on 'Remove' button in the view
        /// </summary>
        private void RemoveRecipientCommandExecute()
        {
            // A selection is required before the confirmation prompt is shown.
            if (this.SelectedRecipient == null)
            {
                ShowMessage("Please select email to delete.");
                return;
            }

            if (ConfirmationPromptWindow
                .Show("Delete Recipient", "Are you sure you want to delete the selected recipient?") == MessageBoxResult.Yes)
            {
                // SelectedRecipient is read again after the modal prompt returns.
                if (this.SelectedRecipient != null)
                {
                    NotificationMessageRecipientLoader.DeleteNotificationMessageRecipient(this.SelectedRecipient.Id,
                    DeleteNotificationMessageRecipientComplete);
                }
            }
        }

        /// <summary>
        /// Deletes Notification Message Recipient from the database
        /// </summary>
        /// <param name="result">Notification Message Recipient to delete</param>
        private void DeleteNotificationMessageRecipientComplete(NotificationMessageRecipient result)
        {
            // Removes whatever is selected when the delete completes, not the row matching the
            // result. The selection must stay unchanged between the delete call and this callback.
            this.Recipients.Remove(this.SelectedRecipient);
        }

        /// <summary>
        /// Close Command property to be linked with the 'Cancel' button in the view
        /// </summary>
        public RelayCommand CloseCommand { get; set; }
        /// <summary>
        /// Close Command execution
        /// </summary>
        private void CloseCommandExecute()
        {
            // Closing returning true vetoes the close.
            if (Closing() == false)
            {
                DoClose();
            }
        }

        /// <summary>
        /// Closing Method
        /// </summary>
        /// <returns>Returns whether or not the view was closing or not</returns>
        public Boolean Closing()
        {
            // Always false, so CloseCommand always raises CloseView.
            return false;
        }
        /// <summary>
        /// Do Close Method closes the view(Window) by raising 'CloseView' event.
        /// </summary>
        private void DoClose()
        {
            // Nothing happens when no view has subscribed.
            if (CloseView != null)
                CloseView(this, EventArgs.Empty);
        }

        /// <summary>
        /// Close View Method
        /// </summary>
        public event EventHandler CloseView;

        /// <summary>
        /// Return true if SearchClientFunction is not null, otherwise it returns false.
        /// The property is using 'Select Client' button's visibility in the view
        /// </summary>
        public Boolean ShowSelectClient
        {
            get
            {
                // Drives the visibility of the Client button.
                return SearchClientFunction != null;
            }
        }

        /// <summary>
        /// Return true if SearchStaffEmail is not null, otherwise it returns false.
        /// The property is using 'Select Staff' button's visibility in the view
        /// </summary>
        public Boolean ShowSelectStaff
        {
            get
            {
                // Drives the visibility of the Staff button.
                return SearchStaffEmail != null;
            }
        }

        /// <summary>
        /// Return true if SearchRepFunction is not null, otherwise it returns false.
        /// The property is using 'Select Rep' button's visibility in the view
        /// </summary>
        public Boolean ShowSelectRep
        {
            get
            {
                // Drives the visibility of the Rep button.
                return SearchRepFunction != null;
            }
        }

        /// <summary>
        /// Schedule ID property to be linked with the ScheduleId in the view
        /// </summary>
        public Int32? ScheduleId
        {
            get
            {
                return this._scheduleId;
            }
            set
            {
                if (Object.Equals(value, this.ScheduleId) == false)
                {
                    this._scheduleId = value;
                    this.RaisePropertyChanged(() => this.ScheduleId);
                    // Any change of schedule reloads the list, including a change to null, which
                    // empties it.
                    this.LoadRecipients();
                }
            }
        }

        /// <summary>
        /// Schedule Client Email property to be linked with the ScheduleClientEmail in the view
        /// </summary>
        public String ScheduleClientEmail
        {
            get
            {
                return this._scheduleClientEmail;
            }
            set
            {
                if (Object.Equals(value, this.ScheduleClientEmail) == false)
                {
                    this._scheduleClientEmail = value;
                    this.RaisePropertyChanged(() => this.ScheduleClientEmail);

                    // Reloads for the current ScheduleId. The email value itself is not used by
                    // the load.
                    this.LoadRecipients();
                }
            }
        }

        /// <summary>
        /// Recipients property to be linked with the ItemsSource of the recipients datagrid.
        /// </summary>
        public ObservableCollection<NotificationMessageRecipientView> Recipients
        {
            get
            {
                return this._recipients;
            }
            set
            {
                if (Object.Equals(value, this.Recipients) == false)
                {
                    this._recipients = value;
                    this.RaisePropertyChanged(() => this.Recipients);
                }
            }
        }

        /// <summary>
        /// Selected Recipient property to be linked with the SelectedItem of the recipient datagrid.
        /// </summary>
        public NotificationMessageRecipientView SelectedRecipient
        {
            get
            {
                return this._selectedRecipient;
            }
            set
            {
                if (Object.Equals(value, this.SelectedRecipient) == false)
                {
                    this._selectedRecipient = value;
                    this.RaisePropertyChanged(() => this.SelectedRecipient);
                    // Every selection change loads the full recipient into CurrentRecipient, and a
                    // null selection clears it.
                    this.LoadRecipient();
                }
            }
        }

        /// <summary>
        /// Set only from the recipient loaded for the current selection, and null when there is no
        /// selection or the load returns null.
        /// </summary>
        public NotificationMessageRecipientItemViewModel CurrentRecipient
        {
            get
            {
                return this._currentRecipient;
            }
            set
            {
                if (Object.Equals(value, this.CurrentRecipient) == false)
                {
                    this._currentRecipient = value;
                    this.RaisePropertyChanged(() => this.CurrentRecipient);
                }
            }
        }

        /// <summary>
        /// Loads all recipients based on selected ScheduleId from the Database
        /// </summary>
        private void LoadRecipients()
        {
            if (ScheduleId == null)
            {
                // An empty collection rather than null, so Add and ToList in the commands have a
                // list to work on.
                this.Recipients = new ObservableCollection<NotificationMessageRecipientView>();
                return;
            }
            NotificationMessageRecipientViewLoader.LoadNotificationMessageRecipientViews(this.ScheduleId.Value,
                this.RecipientsLoaded);
        }

        /// <summary>
        /// Loads recipients and selects the first one, if any exist.
        /// </summary>
        /// <param name="result">List of recipients to load</param>
        private void RecipientsLoaded(IEnumerable<NotificationMessageRecipientView> result)
        {
            if (result == null)
            {
                this.Recipients = new ObservableCollection<NotificationMessageRecipientView>();
                return;
            }

            // Replacing the whole collection raises PropertyChanged so the grid rebinds.
            this.Recipients = new ObservableCollection<NotificationMessageRecipientView>(result);
            if (this.Recipients.Any())
            {
                // Selecting the first row starts LoadRecipient through the SelectedRecipient
                // setter.
                this.SelectedRecipient = this.Recipients.First();
            }
        }

        /// <summary>
        /// Load the recipients based on selected recipient from the database
        /// </summary>
        private void LoadRecipient()
        {
            // A null selection clears the detail without a load.
            if (this.SelectedRecipient == null)
            {
                this.CurrentRecipient = null;
                return;
            }
            NotificationMessageRecipientLoader.LoadNotificationMessageRecipient(this.SelectedRecipient.Id,
                this.RecipientLoaded);
        }

        /// <summary>
        /// While Loading the recipient from the database 
        /// </summary>
        /// <param name="result">Notification Message Recipient to load</param>
        private void RecipientLoaded(NotificationMessageRecipient result)
        {
            // A null load result clears the detail.
            if (result == null)
            {
                this.CurrentRecipient = null;
                return;
            }
            this.CurrentRecipient = new NotificationMessageRecipientItemViewModel(result);
        }

        #endregion

        // Kept apart so the commands run (e.g. under test) where the window types cannot be loaded.
        protected virtual void ShowMessage(String message)
        {
            MessageBox.Show(message);
        }

        protected override void DoDispose(Boolean disposing)
        {
        }
    }
}
