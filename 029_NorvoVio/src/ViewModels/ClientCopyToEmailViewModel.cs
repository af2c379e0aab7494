/*
 * Lets the user edit a client's list of copy-to e-mail addresses. The list loads from a web API
 * when the object is built, and the selected entry is saved or removed through asynchronous
 * WebClient calls. Changing the selection, adding and closing all protect unsaved edits to the
 * selected entry. Each asks whether to save, discards by restoring a clone of the snapshot taken
 * at selection, or cancels. A save first checks for duplicate addresses in the loaded list, then
 * posts the entry. Its completion handler refreshes the snapshot and runs a callback carried as
 * the request's user state, which is how add, close and selection changes carry on after a Yes.
 * IsUpdating marks a save or remove in flight and makes a second one refuse to start.
 */
using FecpakG2DataSync.Shared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using NorvoVio.Shared.ViewModels;
using ObvoTia.Helpers;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class ClientCopyToEmailViewModel : ViewModelBase
    {
        #region Private Members

        /// <summary>
        /// Zero means no client. Nothing is loaded, the list stays null, and Add and Save are
        /// refused.
        /// </summary>
        private int ClientId;
        private bool _IsUpdating;

        private RelayCommand _CloseCommand;
        private RelayCommand _AddCommand;
        private RelayCommand _SaveCommand;
        private RelayCommand _RemoveCommand;

        /// <summary>
        /// Null until the load completes, and stays null when ClientId is 0.
        /// </summary>
        private ObservableCollection<ClientResultsCopyToEmailViewModel> _ClientCopyToEmails;
        /// <summary>
        /// The entry the user tried to select while the current one is being saved.
        /// SelectTargetItem applies it once the save succeeds.
        /// </summary>
        private ClientResultsCopyToEmailViewModel _NewSelectedClientCopyToEmail;
        private ClientResultsCopyToEmailViewModel _SelectedClientCopyToEmail;
        /// <summary>
        /// Clone of the selected entry's Data, taken when it is selected or after a successful
        /// save. HasChanges compares against it, and a No answer restores Data from it.
        /// </summary>
        private ClientResultsCopyToEmail OriginalClientCopyToEmail;
        #endregion

        #region Construction

        /// <summary>
        /// Construct for the given client.
        /// </summary>
        public ClientCopyToEmailViewModel(int clientId)
        {
            this.ClientId = clientId;
            // Commands are set up before loading. The load is asynchronous, so ClientCopyToEmails
            // is still null when the constructor returns.
            this.SetupCommands();
            this.LoadLookups();
        }

        /// <summary>
        /// Load lookup values
        /// </summary>
        private void LoadLookups()
        {
            this.LoadClientCopyToEmail();
        }

        /// <summary>
        /// Setup Commmands
        /// </summary>
        private void SetupCommands()
        {
            SetupCommand(() => this.DeleteCommand, this.DeleteCommandExecute);
            SetupCommand(() => this.AddCommand, this.AddCommandExecute);
            SetupCommand(() => this.CloseCommand, this.CloseCommandExecute);
            SetupCommand(() => this.SaveCommand, this.SaveCommandExecute);
        }
        #endregion

        #region IsUpdating



        /// <summary>
        /// IsUpdating property
        /// </summary>
        public bool IsUpdating
        {
            get
            {
                return _IsUpdating;
            }
            set
            {
                // Notifies only on a real change.
                if (value != this.IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }
        #endregion

        #region CloseCommand

        /// <summary>
        /// Gets or sets the CloseCommand.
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
            if (CloseCommandCanExecute() == true)
            {
                // Prompts only when the selected entry has changes. An entry with Id 0 counts as
                // changed, so an unsaved new entry always prompts.
                if (SelectedClientCopyToEmail != null && this.HasChanges == true)
                {
                    // Yes saves and closes from the save callback. No discards the edits and
                    // closes. Cancel, or Yes on a duplicate address, keeps the window open.
                    MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                    if (result == MessageBoxResult.No)
                    {
                        if (SelectedClientCopyToEmail != null)
                        {
                            // Restores the snapshot and then falls through to DoClose. A new entry
                            // is reset to its blank state rather than removed.
                            SelectedClientCopyToEmail.Data = ChangeTrackingHelper.Clone(OriginalClientCopyToEmail);
                        }
                    }
                    else
                    if (result == MessageBoxResult.Yes)
                    {
                        var validationFailed = false;
                        var currEmail = SelectedClientCopyToEmail.Email;
                        var count = 0;

                        if (!string.IsNullOrEmpty(currEmail))
                        {
                            // The same duplicate check used by the save, add and selection paths.
                            // It compares addresses with exact, case-sensitive string equality,
                            // and an empty address skips the check.
                            foreach (ClientResultsCopyToEmailViewModel copyToEmail in ClientCopyToEmails.ToList())
                            {
                                if (copyToEmail.Email == currEmail && copyToEmail.Id == SelectedClientCopyToEmail.Id)
                                {
                                    validationFailed = false;
                                    count++;
                                }
                                else if (copyToEmail.Email == currEmail)
                                {
                                    count++;
                                    validationFailed = true;
                                }
                            }
                            // count > 1 is needed because a match on the selected entry resets
                            // validationFailed. For example, with [Id 7 "a@x", selected Id 5
                            // "a@x"], the first item sets validationFailed true and count 1. The
                            // second sets it false and count 2, so only count > 1 catches the
                            // duplicate.
                            if (count > 1 || validationFailed == true)
                            {
                                MessageBox.Show(currEmail + " Email already exists.");
                                validationFailed = true;
                                count = 0;
                            }
                        }

                        if (validationFailed == false)
                        {
                            // The close runs only from the save completion handler, and only when
                            // the server returns data without errors. If a save is already
                            // running, nothing is posted and the window stays open.
                            SaveClientCopyToEmail(DoClose);
                        }
                        return;
                    }
                    else
                    if (result == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                }
                  
                // Reached when nothing changed, after No, or for any other prompt result.
                DoClose();
            }

        }

        private void DoClose()
        {
            // Raises Close only when a handler is attached.
            if (this.Close != null)
            {
                Close(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when [close].
        /// </summary>
        public event EventHandler Close;
        #endregion

       
        #region AddCommand

        /// <summary>
        /// Gets or sets the AddCommand.
        /// </summary>
        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        private bool AddCommandCanExecute()
        {
            // Adding needs a client, because the new entry carries ClientId.
            return this.ClientId != 0;
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute() == false)
                return;

            // Stops when PromptSaveBeforeAdd has handed the add to the save callback, or the user
            // refused or cancelled.
            if (SelectedClientCopyToEmail != null && this.HasChanges == true && !PromptSaveBeforeAdd())
                return;

            if (this.HasChanges == false && SelectedClientCopyToEmail != null)
            {
                // Clears validation errors left on the unchanged entry before moving off it.
                SelectedClientCopyToEmail.ClearErrors();
            }

            
            AddNewItem();

        }

        // Kept apart so an entry is added (e.g. under test) where the prompt window cannot be
        // loaded. False when the add is left to the save callback, refused or cancelled.
        private bool PromptSaveBeforeAdd()
        {
            {
                // Yes saves and adds the new entry from the save callback. No discards the edits
                // first. Cancel, or Yes on a duplicate address, adds nothing.
                MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                if (result == MessageBoxResult.No)
                {
                    if (SelectedClientCopyToEmail != null)
                    {
                        // Restores the snapshot, then returns true so the caller adds the new
                        // entry straight away.
                        SelectedClientCopyToEmail.Data = ChangeTrackingHelper.Clone(OriginalClientCopyToEmail);
                    }
                }
                else
               if (result == MessageBoxResult.Yes)
                {
                    var validationFailed = false;
                    var currEmail = SelectedClientCopyToEmail.Email;
                    var count = 0;

                    if (!string.IsNullOrEmpty(currEmail))
                    {
                        foreach (ClientResultsCopyToEmailViewModel copyToEmail in ClientCopyToEmails.ToList())
                        {
                            if (copyToEmail.Email == currEmail && copyToEmail.Id == SelectedClientCopyToEmail.Id)
                            {
                                validationFailed = false;
                                count++;
                            }
                            else if (copyToEmail.Email == currEmail)
                            {
                                count++;
                                validationFailed = true;
                            }
                        }
                        if (count > 1 || validationFailed == true)
                        {
                            MessageBox.Show(currEmail + " Email already exists.");
                            validationFailed = true;
                            count = 0;
                        }
                    }

                    if (validationFailed == false)
                    {
                        // AddNewItem runs from the save completion handler once the server accepts
                        // the entry.
                        SaveClientCopyToEmail(AddNewItem);
                    }
                    return false;
                }
                else if (result == MessageBoxResult.Cancel)
                {
                    return false;
                }
            }
            return true;
        }

        private void AddNewItem()
        {
            bool isSelectedClientCopyToEmailNew = false;

            if (SelectedClientCopyToEmail != null)
            {
                // Entries with Id 0 are treated as new and unsaved.
                isSelectedClientCopyToEmailNew = SelectedClientCopyToEmail.Id == 0;
            }

            // At most one unsaved new entry exists at a time. If the selection is already new,
            // nothing is added and it stays selected.
            if (isSelectedClientCopyToEmailNew == false)
            {
                ClientResultsCopyToEmail clientCopyToEmail = new ClientResultsCopyToEmail() { ClientID = ClientId };

                ClientResultsCopyToEmailViewModel singleViewModel = new ClientResultsCopyToEmailViewModel(clientCopyToEmail);
                // Sets the field directly, bypassing the setter's save prompt and snapshot. The
                // snapshot is therefore taken explicitly two lines below.
                _SelectedClientCopyToEmail = singleViewModel;
                this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
                this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);

                OriginalClientCopyToEmail =  ChangeTrackingHelper.Clone(SelectedClientCopyToEmail.Data);

                // The new entry joins the list only on the client side until it is saved.
                ClientCopyToEmails.Add(SelectedClientCopyToEmail);
            }
        }

     

        #endregion

        #region SaveCommand

        /// <summary>
        /// Gets or sets the SaveCommand.
        /// </summary>
        public RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            set
            {
                _SaveCommand = value;
                RaisePropertyChanged(() => SaveCommand);
            }
        }

        private bool SaveCommandCanExecute()
        {
            // Saving needs a selection and a client.
            return SelectedClientCopyToEmail != null && this.ClientId != 0;
        }

        private void SaveCommandExecute()
        {
            if (SaveCommandCanExecute() == false)
                return;

            var validationFailed = false;
            var currEmail = SelectedClientCopyToEmail.Email;
            var count = 0;

            if (!string.IsNullOrEmpty(currEmail))
            {
                foreach (ClientResultsCopyToEmailViewModel copyToEmail in ClientCopyToEmails.ToList())
                {
                    if (copyToEmail.Email == currEmail && copyToEmail.Id == SelectedClientCopyToEmail.Id)
                    {
                        validationFailed = false;
                        count++;
                    }
                    else if (copyToEmail.Email == currEmail)
                    {
                        count++;
                        validationFailed = true;
                    }
                }
                if (count > 1 || validationFailed == true)
                {
                    // Reported through ShowMessage rather than MessageBox, unlike the other copies
                    // of this check.
                    ShowMessage(currEmail + " Email already exists.");
                    validationFailed = true;
                    count = 0;
                }
            }

            if (validationFailed == false)
            {
                // Saved with no callback, so the selection stays where it is.
                SaveClientCopyToEmail();
            }
            
        }

        #endregion

        #region RemoveCommand

        /// <summary>
        /// Gets or sets the RemoveCommand.
        /// </summary>
        public RelayCommand DeleteCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => DeleteCommand);
            }
        }

        private bool RemoveCommandCanExecute()
        {
            // Delete needs a selection. New entries are removed locally, others through the
            // server.
            return SelectedClientCopyToEmail != null;
        }

        private void DeleteCommandExecute()
        {
            if (RemoveCommandCanExecute() == false)
                return;

            RemoveClientCopyToEmail();
        }
        #endregion

        #region Client CopyToEmail

        /// <summary>
        /// Load the ClientCopyToEmail records
        /// </summary>
        private void LoadClientCopyToEmail()
        {
            // With no client the list is cleared and no request is made.
            if (this.ClientId == 0)
            {
                this.ClientCopyToEmails = null;
                return;
            }

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += ClientCopyToEmail_wc_DownloadStringCompleted;
            // Asynchronous GET. The completion handler fills the list later.
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri(string.Format("api/Lookup/ClientResultsCopyToEmailsForClient/?clientId={0}", this.ClientId)));
        }

        void ClientCopyToEmail_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            // Unsubscribed before the client is disposed at the end of the handler.
            wc.DownloadStringCompleted -= ClientCopyToEmail_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var responseString = e.Result;

                var data = JsonConvert.DeserializeObject<List<ClientResultsCopyToEmail>>(responseString);
                // Replaces the whole collection, wrapping each record in its own view model. The
                // current selection is not reset here.
                this.ClientCopyToEmails = new ObservableCollection<ClientResultsCopyToEmailViewModel>(data.Select(v => new ClientResultsCopyToEmailViewModel(v)));
            }
            else
            {
                // On failure the list keeps its previous value.
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

  
        /// <summary>
        /// Copy-to e-mail addresses of the client
        /// </summary>
        public ObservableCollection<ClientResultsCopyToEmailViewModel> ClientCopyToEmails
        {
            get
            {
                return _ClientCopyToEmails;
            }
            set
            {
                // object.Equals on a collection compares references, so only a different instance
                // notifies.
                if (!object.Equals(value, this.ClientCopyToEmails))
                {
                    _ClientCopyToEmails = value;
                    this.RaisePropertyChanged(() => this.ClientCopyToEmails);
                }
            }
        }


        #region SelectedClientCopyToEmails
        /// <summary>
        /// Selected SelectedClientCopyToEmail
        /// </summary>
        public ClientResultsCopyToEmailViewModel SelectedClientCopyToEmail
        {
            get
            {
                return _SelectedClientCopyToEmail;
            }
            set
            {
                // Reselecting the current entry does nothing.
                if (!object.Equals(value, this.SelectedClientCopyToEmail))
                {
                    // Without changes on the current entry, the else branch switches straight
                    // away. Otherwise the user chooses Yes, No or Cancel.
                    if (SelectedClientCopyToEmail != null && this.HasChanges == true)
                    {
                      

                        MessageBoxResult result = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            // Remembers whether the entry being left is an unsaved new one, so it
                            // can be dropped from the list after switching.
                            var isNewSelectedClientCopyToEmail = SelectedClientCopyToEmail != null && SelectedClientCopyToEmail.Id == 0;
                            ClientResultsCopyToEmailViewModel currSelectedClientCopyToEmail = null;

                            if (isNewSelectedClientCopyToEmail)
                            {
                                currSelectedClientCopyToEmail = SelectedClientCopyToEmail;
                            }

                            //Reset Data back
                            if (SelectedClientCopyToEmail != null)
                            {
                                SelectedClientCopyToEmail.Data = ChangeTrackingHelper.Clone(OriginalClientCopyToEmail);
                            }

                            // Set directly so the setter is not re-entered.
                            _SelectedClientCopyToEmail = value;
                            this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
                            this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);

                            if (SelectedClientCopyToEmail == null)
                            {
                                OriginalClientCopyToEmail = null;
                            }
                            else
                            {
                                OriginalClientCopyToEmail = ChangeTrackingHelper.Clone(SelectedClientCopyToEmail.Data);
                            }

                            if (isNewSelectedClientCopyToEmail == true && currSelectedClientCopyToEmail != null)
                            {
                                // An unsaved new entry is discarded when the user moves off it and
                                // answers No.
                                ClientCopyToEmails.Remove(currSelectedClientCopyToEmail);
                            }
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            // On Yes, the target is stored and the current entry is saved. The
                            // completion handler then calls SelectTargetItem, and until then the
                            // selection still holds the old entry.
                            _NewSelectedClientCopyToEmail = value;

                            // A null target, such as a cleared selection, saves nothing and leaves
                            // the selection unchanged.
                            if (_NewSelectedClientCopyToEmail != null)
                            {
                                var validationFailed = false;
                                // Validates the entry being left, not the target.
                                var currEmail = SelectedClientCopyToEmail.Email;
                                var count = 0;

                                if (!string.IsNullOrEmpty(currEmail))
                                {
                                    foreach (ClientResultsCopyToEmailViewModel copyToEmail in ClientCopyToEmails.ToList())
                                    {
                                        if (copyToEmail.Email == currEmail && copyToEmail.Id == SelectedClientCopyToEmail.Id)
                                        {
                                            validationFailed = false;
                                            count++;
                                        }
                                        else if (copyToEmail.Email == currEmail)
                                        {
                                            count++;
                                            validationFailed = true;
                                        }
                                    }
                                    if (count > 1 || validationFailed == true)
                                    {
                                        MessageBox.Show(currEmail + " Email already exists.");
                                        validationFailed = true;
                                        count = 0;
                                        // Pushes the old entry back to the bindings because the
                                        // switch is refused.
                                        ReselectClientCopyToEmail();

                                    }
                                }

                                if (validationFailed == false)
                                {
                                    // Saves the current entry and selects the target only after
                                    // success.
                                    SaveClientCopyToEmail(SelectTargetItem);
                                }
                            }
                            return;
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            //Reselect old one
                            ReselectClientCopyToEmail();
                            
                        }
                    }
                    else
                    {
                        if (SelectedClientCopyToEmail != null)
                        {
                            // Clears leftover validation errors on the unchanged entry being left.
                            SelectedClientCopyToEmail.ClearErrors();
                        }

                        _SelectedClientCopyToEmail = value;
                        this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
                        this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);

                        if (SelectedClientCopyToEmail == null)
                        {
                            OriginalClientCopyToEmail = null;
                        }
                        else
                        {
                            // The new entry's snapshot becomes the baseline for HasChanges.
                            OriginalClientCopyToEmail = ChangeTrackingHelper.Clone(SelectedClientCopyToEmail.Data);
                        }
                    }
                }
            }
        }

        private void SelectTargetItem()
        {
            // Runs as the save callback, after the handler has refreshed the snapshot of the saved
            // entry. The snapshot is then retaken for the target.
            _SelectedClientCopyToEmail = _NewSelectedClientCopyToEmail;
            this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
            this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);

            if (SelectedClientCopyToEmail == null)
            {
                OriginalClientCopyToEmail = null;
            }
            else
            {
                OriginalClientCopyToEmail = ChangeTrackingHelper.Clone(SelectedClientCopyToEmail.Data);
            }

        }

        private void ReselectClientCopyToEmail()
        {
            // Sets the field directly, so neither the setter's prompt nor the snapshot is
            // involved.
            var currClientResultsCopyToEmail = SelectedClientCopyToEmail;

            // Clearing first makes the later notification carry a different value from the one
            // before it, so bindings re-read the old entry.
            _SelectedClientCopyToEmail = null;
            this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
            this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (s, e) =>
            {
                // Waits 125 ms on a worker thread, so the null and the restore arrive as separate
                // changes.
                System.Threading.Thread.Sleep(25 * 5);
                return;
            };
            // RunWorkerCompleted runs on the synchronisation context that started the worker, so
            // the restore is raised on the thread that called this method.
            bw.RunWorkerCompleted += (s, e) =>
            {
                //Reselect old one
                _SelectedClientCopyToEmail = currClientResultsCopyToEmail;
                this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
                this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);
            };
            bw.RunWorkerAsync();

          }
        #endregion

        /// <summary>
        /// Returns true if the selected entry has changes
        /// </summary>
        public bool HasChanges
        {
            get
            {
                // With no selection there is nothing to save.
                if (SelectedClientCopyToEmail == null)
                {
                    return false;
                }

                // An entry with Id 0 has never been saved, so it counts as changed even if left
                // blank.
                if (SelectedClientCopyToEmail.Id == 0)
                {
                    return true;
                }

                // Compares the snapshot with the entry's current Data.
                return ChangeTrackingHelper.HasChanges(this.OriginalClientCopyToEmail, SelectedClientCopyToEmail.Data);
            }
        }

        public bool ClientResultsCopyToEmailSelected
        {
            get
            {
                return SelectedClientCopyToEmail != null;
            }
        }

        private void RemoveClientCopyToEmail()
        {
            // Refused while a save or remove is in flight.
            if (this.IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            // An unsaved entry is dropped locally without calling the server.
            if (SelectedClientCopyToEmail.Id == 0)
            {
                var currValue = SelectedClientCopyToEmail;
                // The selection is cleared before the item leaves the list, bypassing the setter
                // and its prompt.
                _SelectedClientCopyToEmail = null;
                this.RaisePropertyChanged<ClientResultsCopyToEmailViewModel>(() => SelectedClientCopyToEmail);
                this.RaisePropertyChanged<bool>(() => ClientResultsCopyToEmailSelected);
                ClientCopyToEmails.Remove(currValue);
            }
            else
            {
                this.IsUpdating = true;
                WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += RemoveClientCopyToEmail_wc_DownloadStringCompleted;
                // Removal is a GET carrying the entry's Id. IsUpdating stays true until the
                // handler runs.
                wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri(string.Format("api/Lookup/RemoveResultsCopyToEmail/?id={0}", this.SelectedClientCopyToEmail.Id)));
            }
        }

        void RemoveClientCopyToEmail_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // Reset first, so a failed request still unblocks later saves and removes.
            this.IsUpdating = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= RemoveClientCopyToEmail_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var responseString = e.Result;
                // The response is a boolean. On true, the entry selected when the response arrives
                // is removed from the list, and the selection itself is left as it is.
                var error = JsonConvert.DeserializeObject<bool>(responseString);

                if (error == true)
                {
                    ClientCopyToEmails.Remove(SelectedClientCopyToEmail);
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private void SaveClientCopyToEmail(Action callback = null)
        {
            // The refusal drops the callback, so a close, add or selection change waiting on this
            // save does not happen.
            if (this.IsUpdating == true)
            {
                ShowMessage("Updating in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            this.IsUpdating = true;
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += SaveClientCopyToEmail_wc_UploadStringCompleted;


            // Serialises the selected view model itself, not its Data.
            var jsonData = JsonConvert.SerializeObject(this.SelectedClientCopyToEmail);

            // The callback travels as the request's user state and is read back in the completion
            // handler.
            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/Lookup/SaveClientResultsCopyToEmail/"), "POST", jsonData, callback);
        }

        // Kept apart so the addresses are saved (e.g. under test) where the window types cannot be
        // loaded.
        protected virtual void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        void SaveClientCopyToEmail_wc_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= SaveClientCopyToEmail_wc_UploadStringCompleted;

            if (e.Error == null)
            {
                var responseString = e.Result;
                // A null response changes nothing and skips the callback.
                var data = JsonConvert.DeserializeObject<ClientResultsCopyToEmail>(responseString);

                if (data != null)
                {
                    // The server's copy replaces Data, including any Id assigned to a new entry.
                    SelectedClientCopyToEmail.Data = data;

                    if (SelectedClientCopyToEmail.Data.HasErrors == true)
                    {
                        // When the returned entry has errors, the snapshot is not refreshed, the
                        // callback is skipped, and the entry is re-announced to the bindings so
                        // the errors show.
                        this.ReselectClientCopyToEmail();
                    }
                    else
                    {
                        //Refresh OriginalState
                        if (SelectedClientCopyToEmail == null)
                        {
                            OriginalClientCopyToEmail = null;
                        }
                        else
                        {
                            // Refreshing the snapshot makes HasChanges false for an entry with a
                            // non-zero Id.
                            OriginalClientCopyToEmail = ChangeTrackingHelper.Clone(SelectedClientCopyToEmail.Data);
                        }

                        if (e.UserState != null)
                        {
                            Action cb = e.UserState as Action;

                            if (cb != null)
                            {
                                // IsUpdating is still true while the callback runs, so a save
                                // started from it would be refused.
                                cb();
                            }
                        }
                    }
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
            // Cleared on both success and failure, after the callback.
            this.IsUpdating = false;
        }

    

        public bool CanSave
        {
            get
            {
                // True only with a selection that has unsaved changes. A new entry counts as
                // changed.
                return ClientResultsCopyToEmailSelected == true && HasChanges == true ;
            }
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Called when this object calls the Dispose method
        /// </summary>
        /// <param name="disposing">Dispose Id</param>
        protected override void DoDispose(bool disposing)
        {
            // Only the add and delete commands are disposed, and only when disposing is true.
            if (disposing == true)
            {
                if (AddCommand != null)
                {
                    this.AddCommand.Dispose();
                }

                if (this.DeleteCommand != null)
                {
                    this.DeleteCommand.Dispose();
                }
            }
        }

        #endregion
    }
}
