/*
 * Collects a new company for an agent and posts it as JSON to the lookup maintenance add-company
 * endpoint. The constructor builds an active company tied to the agent ID and wires AddCommand.
 * Running the command checks that a name was entered before AddCompany starts one asynchronous
 * upload, guarded by IsSaving. The completion handler clears IsSaving, releases the client and
 * replaces Company with the server's reply. CompanyAdded is raised only when the reply came back
 * without error and the returned company is non-null with HasErrors false.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddCompanyViewModel : ViewModelBase
    {
        /// <summary>
        /// Agent the new company belongs to; it is copied into the company at construction.
        /// </summary>
        private int AgentID;

        /// <summary>
        /// AddCommand RelayCommand
        /// </summary>
        private RelayCommand _AddCommand;

        /// <summary>
        /// IsSaving property
        /// </summary>
        private Boolean _IsSaving;

        /// <summary>
        /// Company property
        /// </summary>
        private Company _company;

        public AddCompanyViewModel(int AgentID)
        {
            this.AgentID = AgentID;
            // A new company starts active and already carries the agent ID, so only the name has
            // to be entered.
            this.Company = new Company()
            {
                Active = true,
                AgentID = this.AgentID
            };
            SetupCommands();
        }

        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
        }

        public RelayCommand AddCommand
        {
            get { return _AddCommand; }
            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        private Boolean AddCommandCanExecute()
        {
            // A name of only spaces, such as "   ", fails the same way as a null or empty one.
            return (Company != null && !String.IsNullOrWhiteSpace(Company.CompanyName));
        }

        private void AddCommandExecute()
        {
            // The command is built with only an execute delegate, so this check runs on every
            // click rather than disabling the button.
            if (AddCommandCanExecute())
            {
                AddCompany();
            }
            else
            {
                ShowMessage("Please enter a company name.");
            }
        }

        #region Properties
        public Boolean IsSaving
        {
            get { return _IsSaving; }
            set
            {
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        public Company Company
        {
            get { return _company; }
            set
            {
                if (!Object.Equals(value, Company))
                {
                    _company = value;
                    RaisePropertyChanged(() => Company);
                }
            }
        }
        #endregion

        #region Private Methods
        private void AddCompany()
        {
            // A second click while an upload is pending only shows this message, so at most one
            // add request is in flight.
            if (IsSaving)
            {
                ShowMessage("Save is progress. " + Environment.NewLine + "Please wait.");
            }
            else
            {
                IsSaving = true;

                WebClient addCompany_wc = WebFactory.ReturnWebClient();
                addCompany_wc.UploadStringCompleted += addCompany_wc_uploadStringCompleted;
                // The upload returns at once; the result arrives in
                // addCompany_wc_uploadStringCompleted.
                addCompany_wc.UploadStringAsync(
                    WebFactory.BuildUri("api/lookupmaintenance/addCompany/"),
                    JsonConvert.SerializeObject(Company));
            }
        }

        private void addCompany_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Cleared before anything else so saving is possible again whether the request
            // succeeded or failed.
            IsSaving = false;

            WebClient addStore_wc = (WebClient)sender;
            // Detaching the handler before the client is disposed leaves no link from the client
            // to this view model.
            addStore_wc.UploadStringCompleted -= addCompany_wc_uploadStringCompleted;

            if (e.Error == null)
            {
                // If the reply deserializes to null, Company becomes null and the check below does
                // not raise CompanyAdded.
                Company = JsonConvert.DeserializeObject<Company>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            addStore_wc.Dispose();

            // A failed request leaves the edited company in place and raises no event.
            if (e.Error == null && this.Company != null && !this.Company.HasErrors && CompanyAdded != null)
                CompanyAdded(this, EventArgs.Empty);
        }

        public event EventHandler CompanyAdded;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }
        #endregion

        #region Dispose
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // The command created in SetupCommands is disposed with the view model.
                this.AddCommand.Dispose();
            }
        }
        #endregion
    }
}
