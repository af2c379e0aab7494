/*
 * Backs a maintenance screen where a company is picked, service types are linked to or unlinked
 * from it, and the email addresses stored for one company and service type pair are added and
 * edited. Every server call goes through a WebClient from RalreTra.Shared.WebFactory and runs
 * asynchronously. Each call ends in a completed handler that deserializes the JSON reply with
 * Newtonsoft.Json and updates bindable properties. Picking a company loads its linked and unlinked
 * service types, picking a linked service type loads its emails, and picking an email loads an
 * editable copy plus a separate original used for change detection. When a selection changes while
 * that copy has edits, the user is prompted, and choosing Yes saves first and parks the new
 * selection in a pending field until the save completes.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Linq;
using System.Windows;

using System.Windows.Threading;
using NorvoVio.ViewModels;
using NorvoVio.Models;

namespace NorvoVio.ViewModels
{
    /// <summary>
    /// Relies on RalreTra.ViewModels.ViewModelBase for RaisePropertyChanged, which takes a lambda
    /// naming the property, and for the DoDispose override at the end of the class.
    /// </summary>
    public class CompanyServiceTypeViewModel : RalreTra.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Counts changed assignments to SelectedCompanyServiceTypeEmail since the last add
        /// response. Once it passes 1, that setter clears checkEmailToAdd and sets this back to 0.
        /// </summary>
        int checkEmailCount = 0;
        /// <summary>
        /// Holds the email returned by the last add response. While it is non-empty and edits are
        /// pending, the SelectedCompanyServiceTypeEmail setter neither prompts nor applies the new
        /// value. Two changed assignments later it is emptied again.
        /// </summary>
        string checkEmailToAdd = string.Empty;
        /// <summary>
        /// Agent identifier from the constructor, sent as a query parameter on the company,
        /// email-list, add-email, link and unlink requests.
        /// </summary>
        int AgentID;

        /// <summary>
        /// True while a link or unlink request for a company service type is in flight. Both start
        /// methods refuse to run while it is set, and both completion handlers clear it first
        /// thing.
        /// </summary>
        private bool _IsUpdating;

        /// <summary>
        /// Busy flag shared by the email add request and the email update request, and also checked
        /// by CloseSave. The update handler clears it on entry, while the add handler clears it at
        /// its very end.
        /// </summary>
        private bool _IsSaving;
        /// <summary>
        /// Lets the update completion know that the save came from CloseSave, so that it raises
        /// CloseCompanyServiceTypeEmailView after a successful save.
        /// </summary>
        private bool _closeSave;

        private RalreTra.ViewModels.RelayCommand _AddCommand;
        private RalreTra.ViewModels.RelayCommand _RemoveCommand;

        private RalreTra.ViewModels.RelayCommand _AddCompanyServiceTypeEmailCommand;
        private RalreTra.ViewModels.RelayCommand _AddCompanyServiceTypeEmailWindowCommand;
        private RalreTra.ViewModels.RelayCommand _UpdateCompanyServiceTypeEmailCommand;

        #region Constructor
        /// <summary>
        /// AgentID is assigned before LoadLookups because the company request built there reads it.
        /// The company list arrives later through an asynchronous callback, so Companies is still
        /// null when the constructor returns.
        /// </summary>
        public CompanyServiceTypeViewModel(int AgentID)
        {
           
            this.AgentID = AgentID;
            SetupCommands();

            LoadLookups();
        }
        #endregion
        #region Setup's

        /// <summary>
        /// LoadLookups - This method is responsible for loading lookups
        /// </summary>
        private void LoadLookups()
        {
            // Only companies are requested up front. Service types and emails are requested later,
            // from the SelectedCompany and SelectedCompanyServiceType setters.
            LoadCompanies();
        }

        /// <summary>
        /// SetupCommands - This method is responsible for setting up application commands.
        /// </summary>
        private void SetupCommands()
        {
            // Each RelayCommand is given only an execute delegate, so no CanExecute method is
            // handed to any command. Instead, every Execute method calls its own check first and
            // returns quietly when the check fails.
            RemoveCommand = new RalreTra.ViewModels.RelayCommand(RemoveCommandExecute);
            AddCommand = new RalreTra.ViewModels.RelayCommand(AddCommandExecute);

            UpdateCompanyServiceTypeEmailCommand = new RalreTra.ViewModels.RelayCommand(UpdateCompanyServiceTypeEmailCommandExecute);
            AddCompanyServiceTypeEmailWindowCommand = new RalreTra.ViewModels.RelayCommand(AddCompanyServiceTypeEmailWindowCommandExecute);
            AddCompanyServiceTypeEmailCommand = new RalreTra.ViewModels.RelayCommand(AddCompanyServiceTypeEmailCommandExecute);
        }
        #endregion
        #region public methods

        /// <summary>
        /// IsUpdating - This property governs the logic of allowing updates.
        /// </summary>
        public bool IsUpdating
        {
            get { return _IsUpdating; }
            set
            {
                // PropertyChanged fires only on a real change. The link and unlink start methods
                // set this to true, and their completion handlers set it back to false.
                if (value != IsUpdating)
                {
                    _IsUpdating = value;
                    RaisePropertyChanged(() => IsUpdating);
                }
            }
        }

        /// <summary>
        /// IsSaving - This property governs the logic of allowing saves.
        /// </summary>
        public bool IsSaving
        {
            get { return _IsSaving; }
            set
            {
                // Set to true by the email add and update start methods. Read by CloseSave to
                // refuse closing while a save is running.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        /// <summary>
        /// Offers to save pending edits to the selected email before another action goes ahead.
        /// Returns true when the caller can go on at once: there were no edits, the user chose No
        /// or Cancel (the record is then reloaded to drop the edits), or a duplicate message was
        /// shown. Returns false when a save was started, when the add path finds Email empty, when
        /// nothing is being edited, or for any other prompt result.
        /// </summary>
        public bool IsEmailUpdated()
        {
            if (HasChanges() == false)
                return true;

            //if there are any changes to the screen prompt the user  
            MessageBoxResult save = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            // Reloading replaces both the editable copy and the original with fresh copies of the
            // stored record. If no email is selected, LoadCompanyServiceTypeEmail returns without
            // a request.
            if (save == MessageBoxResult.No)
            {
                LoadCompanyServiceTypeEmail();
                return true;
            }
            else if (save == MessageBoxResult.Yes)
            {
                if (CompanyServiceTypeEmail != null)
                {
                    // Scans the loaded list for entries with the same email. An entry with the
                    // same ID whose stored Active differs from the edited one, as when only Active
                    // was toggled, is counted but not marked as a duplicate. Any other entry with
                    // that email marks a duplicate. Example: toggling record 7 when only record 7
                    // has that email gives a count of 1 and no duplicate; the same email on record
                    // 9 as well sets the flag.
                    bool activeFlag = CompanyServiceTypeEmail.Active;
                    bool duplicateActive = false;

                    string email = CompanyServiceTypeEmail.Email;
                    int countEmailAddress = 0;
                    if (!String.IsNullOrEmpty(email))
                    {
                        foreach (NorvoVio.Models.CompanyServiceTypeEmail cste in CompanyServiceTypeEmails.ToList())
                        {
                            if (cste.Email == email && cste.Active != activeFlag && cste.CompanyServiceTypeEmailID == CompanyServiceTypeEmail.CompanyServiceTypeEmailID)
                            {
                                duplicateActive = false;
                                countEmailAddress++;
                            }
                            else if (cste.Email == email)
                            {
                                countEmailAddress++;
                                duplicateActive = true;
                            }

                        }
                        // The count test is needed because a self match seen after another match
                        // resets duplicateActive to false. With two matches the count is 2, so the
                        // save is still blocked.
                        if (countEmailAddress > 1 || duplicateActive == true)
                        {
                            MessageBox.Show(email + " Email already exists.");
                            duplicateActive = true;
                            countEmailAddress = 0;
                            return true;
                        }
                    }
                    if (!duplicateActive)
                    {
                        // An ID of zero or less means the record has not been stored yet, so the
                        // add request is used instead of the update request. That path also
                        // requires the separate Email property to hold text.
                        if (CompanyServiceTypeEmail.CompanyServiceTypeEmailID <= 0)
                        {
                            //Check to see if there is an email to add then if so call Add method
                            if (!String.IsNullOrWhiteSpace(Email))
                            {
                                AddCompanyServiceTypeEmail();
                            }
                            else
                            {
                                MessageBox.Show("Please enter an email");
                                return false;
                            }
                        }
                        else
                        {
                            // The update runs asynchronously, so this method returns false before
                            // the outcome is known. The result is handled in
                            // CompanyServiceTypeEmail_wc_uploadStringCompleted.
                            UpdateCompanyServiceTypeEmail();
                        }
                    }
                }
                return false;
            }
            else if (save == MessageBoxResult.Cancel)
            {
                // Cancel is treated like No here: the record is reloaded and the caller may go on.
                LoadCompanyServiceTypeEmail();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether the email view may close. It returns true only when no save is running
        /// and either there are no edits, the user declines to save, or a duplicate message was
        /// shown. Cancel and every other path return false; for an existing record, the close then
        /// comes later through CloseCompanyServiceTypeEmailView once the update succeeds.
        /// </summary>
        public bool CloseSave()
        {
            if (this.IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");

                return false;
            }
            // Cleared here and set only when an update is started below. It is cleared again at
            // the end of the next update completion.
            _closeSave = false;
            if (HasChanges() == false)
                return true;

            //if there are any changes to the screen prompt the user  
            MessageBoxResult save = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (save == MessageBoxResult.No)
            {
                
                return true;
            }
            else if (save == MessageBoxResult.Yes)
            {
                // Uses the same duplicate scan and the same add-or-update choice as
                // IsEmailUpdated. Only the update branch sets _closeSave, so a successful add does
                // not close the view.
                if (CompanyServiceTypeEmail != null)
                {
                    bool activeFlag = CompanyServiceTypeEmail.Active;
                    bool duplicateActive = false;

                    string email = CompanyServiceTypeEmail.Email;
                    int countEmailAddress = 0;
                    if (!String.IsNullOrEmpty(email))
                    {
                        foreach (NorvoVio.Models.CompanyServiceTypeEmail cste in CompanyServiceTypeEmails.ToList())
                        {
                            if (cste.Email == email && cste.Active != activeFlag && cste.CompanyServiceTypeEmailID == CompanyServiceTypeEmail.CompanyServiceTypeEmailID)
                            {
                                duplicateActive = false;
                                countEmailAddress++;
                            }
                            else if (cste.Email == email)
                            {
                                countEmailAddress++;
                                duplicateActive = true;
                            }

                        }
                        if (countEmailAddress > 1 || duplicateActive == true)
                        {
                            MessageBox.Show(email + " Email already exists.");
                            duplicateActive = true;
                            countEmailAddress = 0;
                            return true;
                        }
                    }

                    if (!duplicateActive)
                    { 
                        if (CompanyServiceTypeEmail.CompanyServiceTypeEmailID <= 0)
                        {
                            //Check to see if there is an email to add then if so call Add method
                            if (!String.IsNullOrWhiteSpace(Email))
                            {
                                AddCompanyServiceTypeEmail();
                            }
                            else
                            {
                                MessageBox.Show("Please enter an email");
                                return false;
                            }
                        }
                        else
                        {
                            // Must be set before the update starts, because the completion handler
                            // reads it to decide whether to raise the close event.
                            _closeSave = true;
                            UpdateCompanyServiceTypeEmail();
                        }
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// HasChanges - This method is responsible for determining if there are any visual changes.
        /// </summary>
        /// <returns>true - changes exist ; false - no changes.</returns>
        public Boolean HasChanges()
        {
            // Passes the original and the editable copy to ChangeTrackingHelper. The load handlers
            // deserialize these two separately from the same response, so edits bound to the copy
            // do not show up in the original.
            return ObvoTia.Helpers.ChangeTrackingHelper.HasChanges<NorvoVio.Models.CompanyServiceTypeEmail>(OriginalCompanyServiceTypeEmail, CompanyServiceTypeEmail);
           
        }
        #endregion
        #region Commands


        #region Add Command
        /// <summary>
        /// AddCommand - This command links the selected service type to the selected company.
        /// </summary>
        public RalreTra.ViewModels.RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }


        /// <summary>
        /// AddCommand - This method checks if this command can execute.
        /// </summary>
        /// <returns>true - if this command can be excuted ; false - if this command can not be executed.</returns>
        private Boolean AddCommandCanExecute()
        {
            // Both an unlinked service type and a company must be chosen, since the add request
            // sends SelectedCompany.CompanyID and SelectedServiceType.ServiceTypeID.
            if (SelectedServiceType == null)
                return false;
            if (SelectedCompany == null)
                return false;

            return true;
        }


        /// <summary>
        /// AddCommandExecute - This method adds a service type to a company.
        /// </summary>
        private void AddCommandExecute()
        {
            if (!AddCommandCanExecute()) { return; }

            AddCompanyServiceType();
            

        }
        #endregion
        #region Remove Command
        /// <summary>
        /// RemoveCommand - This command removes the selected service type from the selected company.
        /// </summary>
        public RalreTra.ViewModels.RelayCommand RemoveCommand
        {
            get { return _RemoveCommand; }
            set
            {
                _RemoveCommand = value;
                RaisePropertyChanged(() => RemoveCommand);
            }
        }


        /// <summary>
        /// RemoveCommand - This method checks if this command can execute.
        /// </summary>
        /// <returns>true - if this command can be excuted ; false - if this command can not be executed.</returns>
        private Boolean RemoveCommandCanExecute()
        {
            if (this.SelectedCompanyServiceType == null)
                return false;
            return true;
        }


        /// <summary>
        /// RemoveCommand - This method removes a service type from a company.
        /// </summary>
        private void RemoveCommandExecute()
        {
            if (!RemoveCommandCanExecute()) { return; }
                RemoveCompanyServiceType();
        }
        #endregion
        #region Add Company Service Type Email Command
        /// <summary>
        /// AddCompanyServiceTypeEmailCommand - This command adds an email to a company/servicetype combination.
        /// </summary>
        public RalreTra.ViewModels.RelayCommand AddCompanyServiceTypeEmailCommand
        {
            get { return _AddCompanyServiceTypeEmailCommand; }
            set
            {
                _AddCompanyServiceTypeEmailCommand = value;
                RaisePropertyChanged(() => AddCompanyServiceTypeEmailCommand);
            }
        }


        /// <summary>
        /// AddCompanyServiceTypeEmailCommand - This method checks if this command can execute.
        /// </summary>
        /// <returns>true - if this command can be excuted ; false - if this command can not be executed.</returns>
        private Boolean AddCompanyServiceTypeEmailCommandCanExecute()
        {
            // Requires a linked service type, a company and a NewCompanyServiceTypeEmail object;
            // the add request reads all three.
            if (this.SelectedCompanyServiceType == null)
                return false;
            if (this.SelectedCompany == null)
                return false;
            if (this.NewCompanyServiceTypeEmail == null)
                return false;
            return true;
        }


        /// <summary>
        /// AddCompanyServiceTypeEmailCommand - This method adds an email to a company/servicetype combination.
        /// </summary>
        private void AddCompanyServiceTypeEmailCommandExecute()
        {
            if (!AddCompanyServiceTypeEmailCommandCanExecute()) { return; }
            AddCompanyServiceTypeEmail();
        }
        #endregion
        #region Add Company Service Type Email Window Command
        /// <summary>
        /// AddCompanyServiceTypeEmailWindowCommand - This command opens the window for adding a company service type email.
        /// </summary>
        public RalreTra.ViewModels.RelayCommand AddCompanyServiceTypeEmailWindowCommand
        {
            get { return _AddCompanyServiceTypeEmailWindowCommand; }
            set
            {
                _AddCompanyServiceTypeEmailWindowCommand = value;
                RaisePropertyChanged(() => AddCompanyServiceTypeEmailWindowCommand);
            }
        }


        /// <summary>
        /// AddCompanyServiceTypeEmailWindowCommand - This method checks if this command can execute.
        /// </summary>
        /// <returns>true - if this command can be excuted ; false - if this command can not be executed.</returns>
        private Boolean AddCompanyServiceTypeEmailWindowCommandCanExecute()
        {
            // NewCompanyServiceTypeEmail is not required here, because the execute method creates
            // it.
            if (this.SelectedCompanyServiceType == null)
                return false;
            if (this.SelectedCompany == null)
                return false;

            
            return true;
        }


        /// <summary>
        /// AddCompanyServiceTypeEmailWindowCommand - This method shows the window for adding a company service type email.
        /// </summary>
        private void AddCompanyServiceTypeEmailWindowCommandExecute()
        {
            // IsEmailUpdated runs first, so edits to the currently selected email can be saved
            // before the modal window opens. Its result is not used, so the window opens in every
            // case that passes the check above.
            if (!AddCompanyServiceTypeEmailWindowCommandCanExecute()) { return; }
            //Check to see if any changes were made before booting up a new window   
            IsEmailUpdated();
            // A fresh record is assigned before the window is built. The window receives this view
            // model, so it starts from an empty record, and AddCompanyServiceTypeEmailCommand can
            // pass its null check.
            NewCompanyServiceTypeEmail = new NorvoVio.Models.CompanyServiceTypeEmail();
            
            NorvoVio.TableMaintenanceWindows.AddCompanyServiceTypeEmailWindow addCompanyServiceTypeEmailWindow = new NorvoVio.TableMaintenanceWindows.AddCompanyServiceTypeEmailWindow(this);
            // ShowDialog blocks until the window closes. Only after that is the email list
            // reloaded from the server, which is when a newly added record appears in the list.
            addCompanyServiceTypeEmailWindow.ShowDialog();
            LoadCompanyServiceTypeEmails();
            
        }
        #endregion
        #region Update Company Service Type Email Command
        /// <summary>
        /// UpdateCompanyServiceTypeEmailCommand - This command saves the selected company service type email.
        /// </summary>
        public RalreTra.ViewModels.RelayCommand UpdateCompanyServiceTypeEmailCommand
        {
            get { return _UpdateCompanyServiceTypeEmailCommand; }
            set
            {
                _UpdateCompanyServiceTypeEmailCommand = value;
                RaisePropertyChanged(() => UpdateCompanyServiceTypeEmailCommand);
            }
        }


        /// <summary>
        /// UpdateCompanyServiceTypeEmailCommand - This method checks if this command can execute.
        /// </summary>
        /// <returns>true - if this command can be excuted ; false - if this command can not be executed.</returns>
        private Boolean UpdateCompanyServiceTypeEmailCommandCanExecute()
        {
            // Only a linked service type is required here; a missing selected email is reported
            // inside the execute method instead.
            if (this.SelectedCompanyServiceType == null)
                return false;
            
            return true;
        }


        /// <summary>
        /// UpdateCompanyServiceTypeEmailCommand 
        /// </summary>
        private void UpdateCompanyServiceTypeEmailCommandExecute()
        {
            if (!UpdateCompanyServiceTypeEmailCommandCanExecute()) { return; }

            //Check to see if an email has been selected else prompt user to select email. 
            if (CompanyServiceTypeEmail != null)
            {
                
                // Unlike the prompt paths, this explicit save always sends the update request and
                // does not choose between add and update. A duplicate only shows a message and
                // stops the save.
                bool duplicateActive = false;
                //Get email selected
                string email = CompanyServiceTypeEmail.Email;
                bool activeFlag = CompanyServiceTypeEmail.Active;
                int countEmailAddress = 0;
                if (!String.IsNullOrEmpty(email))
                {
                    foreach (NorvoVio.Models.CompanyServiceTypeEmail cste in CompanyServiceTypeEmails.ToList())
                    { 
                        if (cste.Email == email && cste.Active != activeFlag && cste.CompanyServiceTypeEmailID == CompanyServiceTypeEmail.CompanyServiceTypeEmailID)
                        {
                            duplicateActive = false;
                            countEmailAddress++;
                        }
                        else if (cste.Email == email)
                        {
                            countEmailAddress++;
                            duplicateActive = true;
                        }
                        
                    }
                           
                    // Uses the same blocking rule as the other duplicate scans; here the method
                    // simply ends after the message.
                    if (countEmailAddress > 1 || duplicateActive == true)
                    {
                        MessageBox.Show(email + " Email already exists.");
                        duplicateActive = true;
                        countEmailAddress = 0;
                    }
                }
                if (!duplicateActive)
                {
                    UpdateCompanyServiceTypeEmail();
                }
            }
            else
            {
                MessageBox.Show("Please select email address to update.");
                return;
            }
        }
        #endregion
        #endregion
        #region Loaders


        #region Load Companies
        /// <summary>
        /// Starts the company request and returns at once; Companies is filled in by the handler
        /// below.
        /// </summary>
        void LoadCompanies()
        {
             WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri(("api/lookupmaintenance/returnActiveCompanies/?AgentID=") + AgentID.ToString()));
        }
        /// <summary>
        /// WebClient raises this event on the synchronization context captured when the download
        /// started, so a request started from the UI thread updates Companies there. The handler is
        /// detached and the client disposed on both success and error, so each request uses its own
        /// short-lived client.
        /// </summary>
        void wc_Companies_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);

            if (e.Error == null)
            {
                this.Companies = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyCollection>(e.Result);
            }
            else
            {
                // On failure the error goes to WebErrorHelper, and Companies keeps its previous
                // value.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion
        #region Load Service Types
        /// <summary>
        /// LoadServiceTypes - loads the service types not yet linked to the selected company.
        /// </summary>
        void LoadServiceTypes()
        {
            // Requests the service types not yet linked to the selected company. The add and
            // remove handlers later keep this list and CompanyServiceTypes complementary without
            // reloading either one.
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(ServiceTypes_wc_DownloadStringCompleted);

            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnServiceTypesNotLinkedByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()));
            
        }
        void ServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(ServiceTypes_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                this.ServiceTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.ServiceTypeCollection>(e.Result);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion

        #region Load Company Service Types
        /// <summary>
        /// LoadCompanyServiceTypes - loads the CompanyServiceTypes.
        /// </summary>
        void LoadCompanyServiceTypes()
        {
            // With no company selected, the linked list is set to null instead of being requested,
            // since the query needs a CompanyID.
            if (this.SelectedCompany == null)
            {
                this.CompanyServiceTypes = null;

                return;
            }
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(companyServiceTypes_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnActiveServiceTypesByCompanyID/?CompanyID=" + SelectedCompany.CompanyID.ToString()));
        }
        void companyServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(companyServiceTypes_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // Linked service types come back as a ServiceTypeCollection, the same type as
                // ServiceTypes. This lets the add and remove handlers move ServiceType objects
                // between the two lists.
                this.CompanyServiceTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.ServiceTypeCollection>(e.Result);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion

        #region Load Company Service Type Emails
        /// <summary>
        /// LoadCompanyServiceTypeEmails - loads the CompanyServiceTypeEmails.
        /// </summary>
        void LoadCompanyServiceTypeEmails()
        {
            // A company and a linked service type are both needed, because the query sends
            // CompanyID, ServiceTypeID and AgentID. Without them the email list is set to null.
            if (this.SelectedCompany == null || this.SelectedCompanyServiceType == null)
            {
                this.CompanyServiceTypeEmails = null;

                return;
            }
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(companyServiceTypeEmails_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnCompanyServiceTypeEmailByAgentCSTID/?CompanyID=" + SelectedCompany.CompanyID.ToString() + "&ServiceTypeID=" + SelectedCompanyServiceType.ServiceTypeID.ToString() + "&agentid=" + AgentID.ToString()));
        }
        

        void companyServiceTypeEmails_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(companyServiceTypeEmails_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // A new list makes any earlier email selection stale, because the old selection
                // refers to an object from the replaced list. For that reason the selection, the
                // original and the editable copy are all cleared.
                this.CompanyServiceTypeEmails = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmailCollection>(e.Result);
                this.SelectedCompanyServiceTypeEmail = null;
                this.OriginalCompanyServiceTypeEmail = null;
                this.CompanyServiceTypeEmail = null;
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion

        #region Load CompanyServiceTypeEmail
        /// <summary>
        /// LoadCompanyServiceTypeEmail - loads the CompanyServiceTypeEmail.
        /// </summary>
        void LoadCompanyServiceTypeEmail()
        {
            // Without a selected email there is nothing to fetch, and the editable copy and
            // original stay as they were.
            if (this.SelectedCompany == null || this.SelectedCompanyServiceType == null)
            {
                this.CompanyServiceTypeEmails = null;

                return;
            }
            if (this.SelectedCompanyServiceTypeEmail == null)
                return;
            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(companyServiceTypeEmail_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/returnCompanyServiceTypeEmail/?companyServiceTypeEmailID=" + SelectedCompanyServiceTypeEmail.CompanyServiceTypeEmailID.ToString()));
        }


        void companyServiceTypeEmail_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(companyServiceTypeEmail_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // The same JSON is deserialized twice, so the editable copy and the original are
                // distinct objects. Edits bound to CompanyServiceTypeEmail leave the baseline used
                // by HasChanges untouched.
                this.CompanyServiceTypeEmail = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
                this.OriginalCompanyServiceTypeEmail = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion

        #region Update CompanyServiceTypeEmail
        /// <summary>
        /// Sends the whole CompanyServiceTypeEmail as JSON with UploadStringAsync, which uses POST
        /// when no method is given. It is called by the update command, by IsEmailUpdated and
        /// CloseSave, and by the Yes branches of the three selection setters.
        /// </summary>
        void UpdateCompanyServiceTypeEmail()
        {
            // A second call while a save is in flight only shows a message. Any pending selection
            // stored by the caller stays in its field until the running save completes and applies
            // it.
            if (IsSaving == true)
            {
                MessageBox.Show("Save in progress. " + Environment.NewLine + "Please wait.");

                return;
            }
            this.IsSaving = true;

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(CompanyServiceTypeEmail_wc_uploadStringCompleted);

            wc.UploadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/updateCompanyServiceTypeEmail/"), Newtonsoft.Json.JsonConvert.SerializeObject(CompanyServiceTypeEmail));
        }

        void CompanyServiceTypeEmail_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // IsSaving is cleared before anything else. A save prompt raised by the selection
            // changes made further down can therefore start a new save.
            IsSaving = false;

            WebClient temp = (WebClient)sender;
            temp.UploadStringCompleted -= new UploadStringCompletedEventHandler(CompanyServiceTypeEmail_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                // The server sends the record back. HasErrors on the returned object tells a
                // rejected value from a stored one, and in both cases the returned object becomes
                // the editable copy.
                NorvoVio.Models.CompanyServiceTypeEmail result = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
                this.CompanyServiceTypeEmail = result;
                if (result != null)
                {
                    if (result.HasErrors == false)
                    {
                            MessageBox.Show("Company service type email updated.");
                        // A separate deserialization creates a new original matching the saved
                        // state, so the saved values become the baseline that HasChanges compares
                        // against.
                        this.OriginalCompanyServiceTypeEmail = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
                        // Unless both a pending company and a pending service type are waiting,
                        // the stale list entry at the selected position is replaced, at the same
                        // index, by a third copy of the saved record.
                        if (newCompanySelection == null || newCompanyServiceTypeSelection == null)
                        {
                            int indx = CompanyServiceTypeEmails.IndexOf(SelectedCompanyServiceTypeEmail);
                            CompanyServiceTypeEmails.RemoveAt(indx);

                            NorvoVio.Models.CompanyServiceTypeEmail newItem = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
                            CompanyServiceTypeEmails.Insert(indx, newItem);
                            // When no other email is waiting, the refreshed item becomes the
                            // selection through the setter. Otherwise only the field is written,
                            // so the waiting selection applied below is not interrupted.
                            if (newCompanyServiceTypeEmailSelection == null)
                                SelectedCompanyServiceTypeEmail = newItem;
                            else
                                _SelectedCompanyServiceTypeEmail = newItem;
                            _SelectedCompanyServiceTypeEmail = SelectedCompanyServiceTypeEmail;
                            // Raised explicitly because the field may have been written directly,
                            // and the bound control must still see the new object.
                            RaisePropertyChanged(() => SelectedCompanyServiceTypeEmail);
                        }
                        // Pending selections are applied in the order service type, then email,
                        // then company. Each goes through its public setter and is then cleared,
                        // and by now the setters compare against the just-saved baseline.
                        if (newCompanyServiceTypeSelection != null)
                        {
                            SelectedCompanyServiceType = newCompanyServiceTypeSelection;
                            newCompanyServiceTypeSelection = null;
                        }
                        if (newCompanyServiceTypeEmailSelection != null)
                        {
                            SelectedCompanyServiceTypeEmail = newCompanyServiceTypeEmailSelection;
                            newCompanyServiceTypeEmailSelection = null;
                        }
                        if (newCompanySelection != null)
                        {
                            SelectedCompany = newCompanySelection;
                            newCompanySelection = null;
                        }
                        // Only an update started from CloseSave reaches here with the flag set;
                        // the view is told to close after the success message.
                        if (_closeSave)
                        {
                            CloseCompanyServiceTypeEmailView(this, EventArgs.Empty);
                        }
                    }
                    else
                    {
                       
                        // A rejected value keeps the edits. The three Reselect calls bounce each
                        // bound selector back to its current value, so whichever control triggered
                        // the save shows the old selection again, and any close request is
                        // dropped.
                        MessageBox.Show("Please enter a valid email address.");
                       
                        ReselectCompany();
                        ReselectCompanyServiceType();
                        ReselectCompanyServiceTypeEmail();
                  
                        _closeSave = false;
                    }
                }
            }
            else
            {
                // On a transport or server failure, only the service type and email selectors are
                // bounced back; the company selector is left as it is.
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);

                ReselectCompanyServiceType();
     
                ReselectCompanyServiceTypeEmail();
              
            }
            
            // Cleared on every path, so a later update started from somewhere else does not close
            // the view.
            _closeSave = false;
            temp.Dispose();
        }
        #endregion

        #region Add Company Service Type Email
        /// <summary>
        /// Adds a new email through a GET request whose query carries the company, the linked
        /// service type, the escaped email and the agent. A null email is sent as an empty value.
        /// EscapeDataString turns "a+b" into "a%2Bb", so reserved characters survive the query
        /// string. Shares the IsSaving guard with the update request.
        /// </summary>
        void AddCompanyServiceTypeEmail()
        {
            if (IsSaving == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");

                return;
            }
            this.IsSaving = true;

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);

            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri(
                "api/lookupmaintenance/AddCompanyServiceTypeEmail/?CompanyId="+SelectedCompany.CompanyID.ToString()+"&serviceTypeID="+SelectedCompanyServiceType.ServiceTypeID.ToString()+
                "&email="+Uri.EscapeDataString(NewCompanyServiceTypeEmail.Email ?? string.Empty)+"&AgentID="+AgentID.ToString()));
        }


        /// <summary>
        /// The returned record replaces NewCompanyServiceTypeEmail. Its email is put in
        /// checkEmailToAdd, so the selection changes that follow are not interrupted by the save
        /// prompt.
        /// </summary>
        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                NorvoVio.Models.CompanyServiceTypeEmail result = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.CompanyServiceTypeEmail>(e.Result);
                this.NewCompanyServiceTypeEmail = result;
                checkEmailToAdd = result != null ? result.Email : string.Empty;
                checkEmailCount = 0;
                bool duplicateItem = false;
                string email = result != null ? result.Email : null;
                // The returned email is compared with the list that was loaded before the add. A
                // match only shows a message, and neither the close event nor the success message
                // is raised.
                if (!String.IsNullOrEmpty(email))
                {
                    foreach (NorvoVio.Models.CompanyServiceTypeEmail cste in CompanyServiceTypeEmails.ToList())
                    {
                        if (cste.Email == email)
                        {
                            MessageBox.Show("Email already exists.");
                            duplicateItem = true;
                            break;
                        }
                    }
                }
                if (!duplicateItem)
                {
                    if (result != null)
                    {
                        // HasErrors on the returned record marks a value the server rejected. In
                        // that case the close event is not raised, and the user is asked for a
                        // valid address.
                        if (result.HasErrors == false)
                        {
                            // Raised only when something has subscribed to the event; with no
                            // listener, the success message is still shown.
                            if (CloseAddCompanyServiceTypeEmailWindow != null)
                            {
                                CloseAddCompanyServiceTypeEmailWindow(this, EventArgs.Empty);
                            }
                            MessageBox.Show("Company service type email added successfully.");
                        }
                        else
                        {
                            MessageBox.Show("Please enter a valid email address.");
                        }
                    }    
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            // IsSaving is cleared on every path, after any messages, so a new email save can start
            // once this handler has finished.
            this.IsSaving = false;
            temp.Dispose();
        }

      

        #endregion
       #endregion

        /// <summary>
        /// Raised after a successful add, so whatever subscribes can close the add window.
        /// </summary>
        public event EventHandler CloseAddCompanyServiceTypeEmailWindow;
        /// <summary>
        /// Raised after a successful update that CloseSave started.
        /// </summary>
        public event EventHandler CloseCompanyServiceTypeEmailView;
        #region Properties
        private string _email;
        /// <summary>
        /// Read only by the add branch of IsEmailUpdated and CloseSave, as the test that there is
        /// text to add. The add request itself sends NewCompanyServiceTypeEmail.Email.
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                if (!object.Equals(value, this.Email))
                {
                    _email = value;

                    this.RaisePropertyChanged(() => this.Email);
                }
            }
        }

        /// <summary>
        /// Computed from SelectedCompanyServiceTypeEmail and has no field of its own. The setters
        /// of CompanyServiceTypeEmail, SelectedCompanyServiceType and SelectedCompany raise its
        /// change notice by hand.
        /// </summary>
        public bool CompanyServiceTypeEmailSelected
        {
            get { return SelectedCompanyServiceTypeEmail != null; }
        }

        

        //ServiceTypes
        private NorvoVio.Models.ServiceTypeCollection _ServiceTypes;
        /// <summary>
        /// Like the other plain properties here, the setter raises PropertyChanged only when
        /// object.Equals reports a different value, so assigning the same instance again sends no
        /// notice.
        /// </summary>
        public NorvoVio.Models.ServiceTypeCollection ServiceTypes
        {
            get { return _ServiceTypes; }
            set
            {
                if (!object.Equals(value, this.ServiceTypes))
                {
                    _ServiceTypes = value;

                    this.RaisePropertyChanged(() => this.ServiceTypes);
                }
            }
        }

        //CompanyServiceTypes
        private NorvoVio.Models.ServiceTypeCollection _companyServiceTypes;
        public NorvoVio.Models.ServiceTypeCollection CompanyServiceTypes
        {
            get { return _companyServiceTypes; }
            set
            {
                if (!object.Equals(value, this.CompanyServiceTypes))
                {
                    _companyServiceTypes = value;

                    this.RaisePropertyChanged(() => this.CompanyServiceTypes);
                }
            }
        }

        //CompanyServiceTypeEmails
        private NorvoVio.Models.CompanyServiceTypeEmailCollection _companyServiceTypeEmails;
        /// <summary>
        /// Replaced as a whole by each email-list load. The update handler edits it in place at the
        /// selected index, and every duplicate scan walks it.
        /// </summary>
        public NorvoVio.Models.CompanyServiceTypeEmailCollection CompanyServiceTypeEmails
        {
            get { return _companyServiceTypeEmails; }
            set
            {
                if (!object.Equals(value, this.CompanyServiceTypeEmails))
                {
                    _companyServiceTypeEmails = value;

                    this.RaisePropertyChanged(() => this.CompanyServiceTypeEmails);
                }
            }
        }

        //SelectedCompanyServiceTypeEmail
        private NorvoVio.Models.CompanyServiceTypeEmail newCompanyServiceTypeEmailSelection;
        private NorvoVio.Models.CompanyServiceTypeEmail _SelectedCompanyServiceTypeEmail;
        public NorvoVio.Models.CompanyServiceTypeEmail SelectedCompanyServiceTypeEmail
        {
            get { return _SelectedCompanyServiceTypeEmail; }
            set
            {
                // With nothing selected yet, or no edits, the new value is taken and its record
                // loaded. With edits, the prompt decides: No takes the value and reloads, dropping
                // the edits; Yes parks the value as pending and saves, or bounces all selectors
                // back on a duplicate; Cancel bounces the email selector back.
                if (!object.Equals(value, this.SelectedCompanyServiceTypeEmail))
                {
                    if ((SelectedCompanyServiceTypeEmail == null) || (HasChanges() == false))
                    {
                        _SelectedCompanyServiceTypeEmail = value;

                        this.RaisePropertyChanged(() => this.SelectedCompanyServiceTypeEmail);

                        LoadCompanyServiceTypeEmail();
                    }
                    else
                    {
                        // The prompt appears only while checkEmailToAdd is empty and the new value
                        // is not null. Otherwise the assignment is dropped while edits are
                        // pending.
                        if (String.IsNullOrEmpty(checkEmailToAdd) && value != null)
                        {
                            //if there are any changes to the screen prompt the user  
                            MessageBoxResult save = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);
                      
                            if (save == MessageBoxResult.No)
                            {
                                _SelectedCompanyServiceTypeEmail = value;

                                this.RaisePropertyChanged(() => this.SelectedCompanyServiceTypeEmail);

                                LoadCompanyServiceTypeEmail();
                            }

                            else if (save == MessageBoxResult.Yes)
                            {
                                //Store the email address selection in case there is an exception and they want to select another email before save.
                                newCompanyServiceTypeEmailSelection = value;
                                // Uses the same duplicate scan as IsEmailUpdated. On a hit, the
                                // Reselect calls restore the selectors and no save starts, while
                                // the pending email stays stored.
                                if (newCompanyServiceTypeEmailSelection != null)
                                {
                                    bool activeFlag = CompanyServiceTypeEmail.Active;
                                    bool duplicateActive = false;
                                    //Get email selected
                                    string email = CompanyServiceTypeEmail.Email;
                                    int countEmailAddress = 0;
                                    if (!String.IsNullOrEmpty(email))
                                    {
                                        foreach (NorvoVio.Models.CompanyServiceTypeEmail cste in CompanyServiceTypeEmails.ToList())
                                        {
                                            if (cste.Email == email && cste.Active != activeFlag && cste.CompanyServiceTypeEmailID == CompanyServiceTypeEmail.CompanyServiceTypeEmailID)
                                            {
                                                duplicateActive = false;
                                                countEmailAddress++;
                                            }
                                            else if (cste.Email == email)
                                            {
                                                countEmailAddress++;
                                                duplicateActive = true;
                                            }

                                        }

                                        if (countEmailAddress > 1 || duplicateActive == true)
                                        {
                                            MessageBox.Show(email + " Email already exists.");
                                            duplicateActive = true;
                                            countEmailAddress = 0;
                                            //Reselect all so save doesn't continue    
                                            ReselectCompany();
                                            ReselectCompanyServiceType();
                                            ReselectCompanyServiceTypeEmail();
                                        }

                                    }
                                    if (!duplicateActive)
                                    {
                            
                                        UpdateCompanyServiceTypeEmail();
                                    }
                                  
                                }
                            }
                            else if (save == MessageBoxResult.Cancel)
                            {

                                ReselectCompanyServiceTypeEmail();

                            }
                        }
                    }
                    // Every changed assignment advances the counter, whichever branch ran. On the
                    // second one, checkEmailToAdd is emptied and prompting resumes. Example: the
                    // first change after an add counts 1, and the next counts 2 and resets both
                    // fields.
                    checkEmailCount += 1;
                    if (checkEmailCount > 1)
                    {
                        checkEmailToAdd = string.Empty;
                        checkEmailCount = 0;
                    }
                }
            }
        }

        
        /// <summary>
        /// Bounces the bound selector. The field is set to null and announced, then, after a 125 ms
        /// sleep on a worker thread, the old value is put back and announced again. Writing the
        /// field directly skips the setter's prompt and reload, and the two notices make the bound
        /// control read again the value it had before the user's click.
        /// </summary>
        private void ReselectCompanyServiceTypeEmail()
        {
            NorvoVio.Models.CompanyServiceTypeEmail currCompanyServiceTypeEmail = SelectedCompanyServiceTypeEmail;
            _SelectedCompanyServiceTypeEmail = null;
            RaisePropertyChanged(() => SelectedCompanyServiceTypeEmail);

            var bg = new BackgroundWorker();
            bg.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };

            bg.RunWorkerCompleted += (s, e) =>
            {
                // RunWorkerCompleted is raised through the synchronization context captured by
                // RunWorkerAsync, so when the bounce starts on the UI thread, the restore happens
                // there too.
                _SelectedCompanyServiceTypeEmail = currCompanyServiceTypeEmail;
                RaisePropertyChanged(() => SelectedCompanyServiceTypeEmail);
            };

            bg.RunWorkerAsync();
        }

        /// <summary>
        /// The record being built in the add window. The add request reads its Email, and the add
        /// response replaces it.
        /// </summary>
        private NorvoVio.Models.CompanyServiceTypeEmail _newCompanyServiceTypeEmail;
        public NorvoVio.Models.CompanyServiceTypeEmail NewCompanyServiceTypeEmail
        {
            get { return _newCompanyServiceTypeEmail; }
            set
            {
                if (!object.Equals(value, this.NewCompanyServiceTypeEmail))
                {
                    _newCompanyServiceTypeEmail = value;

                    this.RaisePropertyChanged(() => this.NewCompanyServiceTypeEmail);
                }
            }
        }

        //CompanyServiceTypeEmail
        private NorvoVio.Models.CompanyServiceTypeEmail _companyServiceTypeEmail;
        /// <summary>
        /// Editable copy of the selected email. HasChanges compares it with
        /// OriginalCompanyServiceTypeEmail, and UpdateCompanyServiceTypeEmail sends it whole.
        /// </summary>
        public NorvoVio.Models.CompanyServiceTypeEmail CompanyServiceTypeEmail
        {
            get { return _companyServiceTypeEmail; }
            set
            {
                if (!object.Equals(value, this.CompanyServiceTypeEmail))
                {
                    _companyServiceTypeEmail = value;

                    this.RaisePropertyChanged(() => this.CompanyServiceTypeEmail);
                    RaisePropertyChanged(() => CompanyServiceTypeEmailSelected);
                    
                    
                }
            }
        }

        //OriginalCompanyServiceTypeEmail
        private NorvoVio.Models.CompanyServiceTypeEmail _originalCompanyServiceTypeEmail;
        /// <summary>
        /// Baseline for HasChanges. It is filled from separate deserializations, so it shares no
        /// instance with the editable copy, except where the No branches of the company and service
        /// type setters assign the copy to it.
        /// </summary>
        public NorvoVio.Models.CompanyServiceTypeEmail OriginalCompanyServiceTypeEmail
        {
            get { return _originalCompanyServiceTypeEmail; }
            set
            {
                if (!object.Equals(value, this.OriginalCompanyServiceTypeEmail))
                {
                    _originalCompanyServiceTypeEmail = value;

                    this.RaisePropertyChanged(() => this.OriginalCompanyServiceTypeEmail);
                }
            }
        }


        //ServiceType
        private NorvoVio.Models.ServiceType _ServiceType;
        public NorvoVio.Models.ServiceType ServiceType
        {
            get { return _ServiceType; }
            set
            {
                if (!object.Equals(value, this.ServiceType))
                {
                    _ServiceType = value;

                    this.RaisePropertyChanged(() => this.ServiceType);
                }
            }
        }

        private NorvoVio.Models.ServiceType _SelectedServiceType;
        /// <summary>
        /// The unlinked service type chosen for AddCommand; unlike the linked-type setter, it
        /// starts no loading.
        /// </summary>
        public NorvoVio.Models.ServiceType SelectedServiceType
        {
            get { return _SelectedServiceType; }
            set
            {
                if (!object.Equals(value, this.SelectedServiceType))
                {
                    _SelectedServiceType = value;

                    this.RaisePropertyChanged(() => this.SelectedServiceType);
                }
            }
        }

        //ServiceName
        private string _ServiceName;
        public string ServiceName
        {
            get { return _ServiceName; }
            set
            {
                if (!object.Equals(value, this.ServiceName))
                {
                    _ServiceName = value;

                    this.RaisePropertyChanged(() => this.ServiceName);
                }
            }
        }

        private NorvoVio.Models.CompanyCollection _Companies;
        public NorvoVio.Models.CompanyCollection Companies
        {
            get { return _Companies; }
            set
            {
                if (!object.Equals(value, this.Companies))
                {
                    _Companies = value;

                    this.RaisePropertyChanged(() => this.Companies);
                }
            }
        }

        //Company
        private NorvoVio.Models.Company _Company;
        public NorvoVio.Models.Company Company
        {
            get { return _Company; }
            set
            {
                if (!object.Equals(value, this.Company))
                {
                    _Company = value;

                    this.RaisePropertyChanged(() => this.Company);
                }
            }
        }

        /// <summary>
        /// Service type picked while a save was pending; the update handler applies it and then
        /// clears it.
        /// </summary>
        private NorvoVio.Models.ServiceType newCompanyServiceTypeSelection;
        private NorvoVio.Models.ServiceType _selectedCompanyServiceType;
        public NorvoVio.Models.ServiceType SelectedCompanyServiceType
        {
            get { return _selectedCompanyServiceType; }
            set
            {
                if (!object.Equals(value, this.SelectedCompanyServiceType))
                {
                    // With no prior selection or no edits, the editable copy and original are
                    // cleared before the emails for the new pair are loaded, since both belong to
                    // the previous service type. No writes the field without a change notice,
                    // makes the original the same object as the copy, and reloads the emails. Yes
                    // parks the target as pending and saves; Cancel bounces the selector back.
                    if (SelectedCompanyServiceType == null || HasChanges() == false)
                    {
                        _selectedCompanyServiceType = value;
                        CompanyServiceTypeEmail = null;
                        OriginalCompanyServiceTypeEmail = null;
                        
                        this.RaisePropertyChanged(() => this.SelectedCompanyServiceType);
                        RaisePropertyChanged(() => CompanyServiceTypeSelected);
                        RaisePropertyChanged(() => CompanyServiceTypeEmailSelected);
                        LoadCompanyServiceTypeEmails();

                    }
                    else
                    {
                        //if there are any changes to the screen prompt the user  
                        MessageBoxResult save = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (save == MessageBoxResult.No)
                        {
                            if (!object.Equals(value, this.SelectedCompanyServiceType))
                            {
                                _selectedCompanyServiceType = value;                    
                                OriginalCompanyServiceTypeEmail = CompanyServiceTypeEmail;
                                LoadCompanyServiceTypeEmails();
                            }
                        }
                        else if (save == MessageBoxResult.Yes)
                        {
                            //Allow the new selection to be stored in case there is an error after the save
                            newCompanyServiceTypeSelection = value;      
                            UpdateCompanyServiceTypeEmail();
                
                        }
                        else if (save == MessageBoxResult.Cancel)
                        {

                            ReselectCompanyServiceType();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Derived from SelectedCompanyServiceType and announced by that setter.
        /// </summary>
        public bool CompanyServiceTypeSelected
        {
            get { return SelectedCompanyServiceType != null; }
        }


        /// <summary>
        /// Performs the same null-then-restore bounce as ReselectCompanyServiceTypeEmail, applied
        /// to the linked service type selector.
        /// </summary>
        private void ReselectCompanyServiceType()
        {
            NorvoVio.Models.ServiceType currCompanyServiceType = SelectedCompanyServiceType;
            _selectedCompanyServiceType = null;
            RaisePropertyChanged(() => SelectedCompanyServiceType);

            var bg = new BackgroundWorker();
            bg.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };

            bg.RunWorkerCompleted += (s, e) =>
            {
                _selectedCompanyServiceType = currCompanyServiceType;
                RaisePropertyChanged(() => SelectedCompanyServiceType);
            };

            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Company picked while a save was pending; the update handler applies it and then clears
        /// it.
        /// </summary>
        private NorvoVio.Models.Company newCompanySelection;
        private NorvoVio.Models.Company _SelectedCompany;
        public NorvoVio.Models.Company SelectedCompany
        {
            get { return _SelectedCompany; }
            set
            {
                if (!object.Equals(value, this.SelectedCompany))
                {
                    // With no prior company or no edits, the change loads both the unlinked and
                    // the linked service types for the new company. No does the same loading after
                    // making the original the same object as the copy. Yes saves first, keeping
                    // the target in newCompanySelection; Cancel bounces the company selector back.
                    if (SelectedCompany == null || HasChanges() == false)
                    {
                        _SelectedCompany = value;

                        this.RaisePropertyChanged(() => this.SelectedCompany);
                        LoadServiceTypes();
                        LoadCompanyServiceTypes();
                        RaisePropertyChanged(() => SelectedCompany);
                        RaisePropertyChanged(() => CompanySelected);
                        RaisePropertyChanged(() => CompanyServiceTypeEmailSelected);
                    }
                    else
                    {
                        //if there are any changes to the screen prompt the user  
                        MessageBoxResult save = RalreTra.Controls.SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (save == MessageBoxResult.No)
                        {

                            if (!object.Equals(value, this.SelectedCompany))
                            {
                                _SelectedCompany = value;                             
                                OriginalCompanyServiceTypeEmail = CompanyServiceTypeEmail;
                                LoadServiceTypes();
                                LoadCompanyServiceTypes();
                                RaisePropertyChanged(() => SelectedCompany);
                                RaisePropertyChanged(() => CompanySelected);
                            }
                        }
                        else if (save == MessageBoxResult.Yes)
                        {
                            //Store the company selection in case there is an exception and they want to select another company.
                            newCompanySelection = value;
                            UpdateCompanyServiceTypeEmail();
                        }
                        else if (save == MessageBoxResult.Cancel)
                        {

                            ReselectCompany();

                        }
                    }
                }
            }
        }
        public bool CompanySelected
        {
            get { return this.SelectedCompany != null; }
        }

        /// <summary>
        /// Performs the same bounce for the company selector. The three Reselect methods each run
        /// their own worker, so their restores finish independently of one another.
        /// </summary>
        private void ReselectCompany()
        {
            NorvoVio.Models.Company currCompany = SelectedCompany;
            _SelectedCompany = null;
            RaisePropertyChanged(() => SelectedCompany);

            var bg = new BackgroundWorker();
            bg.DoWork += (s, e) =>
            {
                Thread.Sleep(125);
            };

            bg.RunWorkerCompleted += (s, e) =>
            {
                _SelectedCompany = currCompany;
                RaisePropertyChanged(() => SelectedCompany);
            };

            bg.RunWorkerAsync();
        }

        //CompanyName
        private string _CompanyName;
        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                if (!object.Equals(value, this.CompanyName))
                {
                    _CompanyName = value;

                    this.RaisePropertyChanged(() => this.CompanyName);
                }
            }
        }
        #endregion
        #region Methods
        
        /// <summary>
        /// RemoveCompanyServiceType - This method is responsible for removing a service type from a company.
        /// </summary>
        void RemoveCompanyServiceType()
        {
            // IsUpdating blocks a second link change. It is set before the request goes out and
            // cleared first thing in the completion handler.
            if (this.IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");

                return;
            }
            this.IsUpdating = true;

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(RemoveCompanyServiceType_wc_DownloadStringCompleted);

            
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/RemoveCompanyServiceType/?companyID=" + SelectedCompany.CompanyID.ToString() + "&ServiceTypeID=" + 
                SelectedCompanyServiceType.ServiceTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        void RemoveCompanyServiceType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.IsUpdating = false;

            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(RemoveCompanyServiceType_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // The server returns the unlinked ServiceType. It is appended to the available
                // list, and the first linked entry with the same ServiceTypeID is removed, so the
                // two lists stay complementary without a reload. A null result changes neither
                // list.
                NorvoVio.Models.ServiceType removedCompanyServiceType = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);

                

                if (removedCompanyServiceType != null)
                {
                   
                    ServiceTypes.Add(removedCompanyServiceType);
                    // Matching is by ServiceTypeID rather than by instance, because the returned
                    // object is a newly deserialized one. Example: unlinking ID 5 adds the
                    // returned type 5 to ServiceTypes and drops the entry with ID 5 from
                    // CompanyServiceTypes.
                    var SelectedServices = CompanyServiceTypes.Where(v => v.ServiceTypeID == removedCompanyServiceType.ServiceTypeID);
                    
                    if (SelectedServices.Any())
                    {
                     
                        CompanyServiceTypes.Remove(SelectedServices.First());
                    }
                  
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }

        /// <summary>
        /// Mirror of RemoveCompanyServiceType: it links SelectedServiceType to SelectedCompany
        /// under the same IsUpdating guard.
        /// </summary>
        void AddCompanyServiceType()
        {
            if (this.IsUpdating == true)
            {
                MessageBox.Show("Updating in progress. " + Environment.NewLine + "Please wait.");

                return;
            }
            this.IsUpdating = true;

            WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(addCompanyServiceType_wc_DownloadStringCompleted);

            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/addCompanyServiceType/?companyID=" + SelectedCompany.CompanyID.ToString() + "&ServiceTypeID=" + 
                SelectedServiceType.ServiceTypeID.ToString() + "&AgentID=" + AgentID.ToString()));
        }

        void addCompanyServiceType_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            this.IsUpdating = false;

            WebClient temp = (WebClient)sender;
            temp.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(addCompanyServiceType_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                // The returned type moves the other way: it is appended to CompanyServiceTypes,
                // and the first entry with its ServiceTypeID is removed from ServiceTypes.
                NorvoVio.Models.ServiceType AddedCompanyServiceType = Newtonsoft.Json.JsonConvert.DeserializeObject<NorvoVio.Models.ServiceType>(e.Result);
                if (AddedCompanyServiceType != null)
                {
                    CompanyServiceTypes.Add(AddedCompanyServiceType);
                    var SelectedServices = ServiceTypes.Where(v => v.ServiceTypeID == AddedCompanyServiceType.ServiceTypeID);
                    if (SelectedServices.Any())
                    {
                        ServiceTypes.Remove(SelectedServices.First());
                    }
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            temp.Dispose();
        }
        #endregion
        #region Disposable

        /// <summary>
        /// Only the Add and Remove commands are disposed, and only when disposing is true; a call
        /// with false does nothing.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                AddCommand.Dispose(); 
                RemoveCommand.Dispose();        
            }
        }
        #endregion

    }
}
