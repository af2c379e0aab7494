/*
 * Maintains the discounts attached to sample types through a web API, as the view model behind a
 * maintenance screen and its add dialog. The constructor starts asynchronous loads of the sample
 * type and company lookups. Choosing a sample type fetches its discount list, and choosing a
 * discount fetches that record as two separate copies: one to edit and one to compare against.
 * When a selection changes while edits are pending, the user is prompted; on Yes the target
 * selection is parked in a field and applied only after the update succeeds. IsSaving allows one
 * add or update at a time, and CloseSave with CloseView lets the view close once a save finishes.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using RalreTra.ViewModels;
using NorvoVio.Models;
using NorvoVio.Helpers;
using RalreTra.Shared;
using System.Net;
using Newtonsoft.Json;
using System.Threading;
using NorvoVio.TableMaintenanceWindows;
using RalreTra.Controls;
using System.Windows;

namespace NorvoVio.ViewModels
{
	public class SampleTypeDiscountViewModel : ViewModelBase
	{
        /// <summary>
        /// Sent as a query value when loading discount lists and companies, stamped onto a new
        /// discount by the second constructor, and passed on to the add dialog.
        /// </summary>
        private int AgentID;
        /// <summary>
        /// True from the moment an add or update upload starts until its completion handler runs;
        /// while set, further saves and closing are refused with a message.
        /// </summary>
        private bool _IsSaving;
        private RelayCommand _AddCommand;
        private RelayCommand _AddNewWindowCommand;
        /// <summary>
        /// Set by CloseSave so that a successful update raises CloseView; cleared when the prompt
        /// is not answered Yes or when an update fails.
        /// </summary>
        private bool _closeSave = false;
        private RelayCommand _UpdateCommand;
        private SampleTypeDiscountCollection _SampleTypeDiscounts;
        private SampleTypeDiscount _SampleTypeDiscount;
        /// <summary>
        /// Baseline for HasChanges, deserialized separately from the same response as
        /// SampleTypeDiscount so that edits to one never alter the other.
        /// </summary>
        private SampleTypeDiscount _OrigSampleTypeDiscount;
        /// <summary>
        /// Discount the user tried to select before answering Yes to the save prompt, held until
        /// the update completes and then selected.
        /// </summary>
        private SampleTypeDiscount newSampleTypeDiscountselection;
        private SampleTypeDiscount _SelectedSampleTypeDiscount;
        private string _Discount;
        private string _From;
        private string _To;
        private CompanyCollection _companies;
        private Company _company;
        private Company _selectedCompany;
        private SampleTypeCollection _SampleTypes;
        private SampleType _SampleType;
        /// <summary>
        /// Sample type the user tried to select before answering Yes to the save prompt, held until
        /// the update completes and then selected.
        /// </summary>
        private SampleType newSampleTypeselection;
        private SampleType _SelectedSampleType;


        
        /// <summary>
        /// AgentID must be assigned before LoadLookups, because the company request puts it in the
        /// URL; both lookups return before their data arrives, and the collections fill in later
        /// from the completion handlers.
        /// </summary>
        public SampleTypeDiscountViewModel(int AgentID)
        {
            this.AgentID = AgentID;

            SetupCommands();
            LoadLookups();
        }

        /// <summary>
        /// Used for adding: builds a blank discount dated now in UTC and tied to the given sample
        /// type and agent, so SampleType must not be null. It sets SampleType rather than
        /// SelectedSampleType, so no discount list is loaded and no save prompt can appear.
        /// </summary>
        public SampleTypeDiscountViewModel(SampleType SampleType, int AgentID) : this(AgentID)
        {
            SampleTypeDiscount = new SampleTypeDiscount();

            SampleTypeDiscount.Date_From = DateTime.UtcNow;

            this.SampleType = SampleType;

            SampleTypeDiscount.SampleTypeID = SampleType.SampleTypeID;

            SampleTypeDiscount.AgentID = this.AgentID;
        }

        private void LoadLookups()
        {
           
            LoadSampleTypes();
            LoadCompanies();
            
           
        }

        /// <summary>
        /// The commands wrap only the Execute methods, so buttons stay enabled and each Execute
        /// method runs its own check, showing a message when that check fails.
        /// </summary>
        private void SetupCommands()
        {
            UpdateCommand = new RelayCommand(UpdateCommandExecute);
            AddNewWindowCommand = new RelayCommand(AddNewWindowCommandExecute);
            AddCommand = new RelayCommand(AddCommandExecute);
        }

        public bool IsSaving
        {
            get
            {
                return _IsSaving;
            }

            set
            {
                // Notifies only on a real change, so repeated sets to the same value raise
                // nothing.
                if (value != IsSaving)
                {
                    _IsSaving = value;
                    RaisePropertyChanged(() => IsSaving);
                }
            }
        }

        public RelayCommand AddCommand
        {
            get
            {
                return _AddCommand;
            }

            set
            {
                _AddCommand = value;
                RaisePropertyChanged(() => AddCommand);
            }
        }

        /// <summary>
        /// Adding is allowed only when the edited discount differs from its baseline according to
        /// ChangeTrackingHelper.
        /// </summary>
        private bool AddCommandCanExecute()
        {
            return (HasChanges());
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddSampleTypeDiscount();
            }
            else
            {
                MessageBox.Show("No information entered");
            }
        }

        public RelayCommand AddNewWindowCommand
        {
            get { return _AddNewWindowCommand; }
            set
            {
                _AddNewWindowCommand = value;
                RaisePropertyChanged(() => AddNewWindowCommand);
            }
        }

        private void AddNewWindowCommandExecute()
        {
            if (AddNewWindowCommandCanExecute())
            {
                AddSampleTypeDiscountWindow wnd = new AddSampleTypeDiscountWindow(SelectedSampleType, AgentID);

                // The dialog makes its own view model holding a new discount. ShowDialog blocks,
                // so the list reloads only after the dialog closes, whether or not anything was
                // added.
                wnd.ShowDialog();

                // LoadSampleTypeDiscounts clears the current and original discount without
                // prompting, so any edit open in this view is dropped when the dialog returns.
                LoadSampleTypeDiscounts();
            }
            else
            {
                MessageBox.Show("Please select a sample type");
            }
        }

        /// <summary>
        /// The dialog needs a sample type, because the new discount takes its SampleTypeID from it.
        /// </summary>
        private bool AddNewWindowCommandCanExecute()
        {
            if (SelectedSampleType == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns true only when the view may close at once. While a save is running it returns
        /// false. With no changes, or with No at the prompt, it returns true. With Yes it starts an
        /// add (id of zero or below) or an update and returns false; a successful update then
        /// raises CloseView. Any other answer clears _closeSave and returns false.
        /// </summary>
        public bool CloseSave()
        {
            if(IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return false;
            }

            _closeSave = true;

            if (!HasChanges())
            {
                return true;
            }

            MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

            if (result == MessageBoxResult.No)
            {
                return true;
            }
            else if (result == MessageBoxResult.Yes)
            {
                // An id of zero or below marks a discount the server has not yet stored, so it is
                // added; any positive id is updated.
                if (SampleTypeDiscount.SampleTypeDiscountId <= 0)
                {
                    AddSampleTypeDiscount();
                }
                else
                {
                    UpdateSampleTypeDiscount();
                }
            }

            // Only a Yes answer leaves _closeSave set, so the upload handler knows to close the
            // view afterwards.
            if (result != MessageBoxResult.Yes)
            {
                _closeSave = false;
            }
            return false;
        }

        /// <summary>
        /// Compares the server copy with the edited copy; both are null right after a list reload.
        /// </summary>
        public bool HasChanges()
        {
            return(ChangeTrackingHelper.HasChanges(OrigSampleTypeDiscount, SampleTypeDiscount));
        }

        public RelayCommand UpdateCommand
        {
            get
            {
                return _UpdateCommand;
            }

            set
            {
                _UpdateCommand = value;
                RaisePropertyChanged(() => UpdateCommand);
            }
        }

        private bool UpdateCommandCanExecute()
        {
            return(HasChanges());
        }

        private void UpdateCommandExecute()
        {
            if (UpdateCommandCanExecute())
            {
                UpdateSampleTypeDiscount();
            }
            else
            {
                MessageBox.Show("Changes not detected");
            }
        }

        /// <summary>
        /// Clears the edited and original discount first, so an edit from the previous sample type
        /// never stays on screen beside the new list. With no sample type the list is cleared;
        /// otherwise, for example, SampleTypeID 7 and AgentID 3 request
        /// "...SampleTypeDiscountsBySTID/?SampleTypeID=7&amp;AgentID=3".
        /// </summary>
        private void LoadSampleTypeDiscounts()
        {
            OrigSampleTypeDiscount = null;
            SampleTypeDiscount = null;

            if(SelectedSampleType == null)
            {
                SampleTypeDiscounts = null;
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(loadSampleTypeDiscounts_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypeDiscountsBySTID/?SampleTypeID=" + SelectedSampleType.SampleTypeID.ToString() +"&AgentID=" + AgentID.ToString()));
        }

        /// <summary>
        /// Detaches itself, replaces the whole list on success, and on error hands the exception to
        /// WebErrorHelper and keeps the previous list. The client is disposed in both cases.
        /// </summary>
        private void loadSampleTypeDiscounts_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(loadSampleTypeDiscounts_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
               SampleTypeDiscounts = JsonConvert.DeserializeObject<SampleTypeDiscountCollection>(e.Result);                                 
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        public SampleTypeDiscountCollection SampleTypeDiscounts
        {
            get
            {
                return _SampleTypeDiscounts;
            }

            set
            {
                // The object.Equals guard skips the notification when the same collection is
                // assigned again.
                if (!object.Equals(value, SampleTypeDiscounts))
                {
                    _SampleTypeDiscounts = value;
                    RaisePropertyChanged(() => SampleTypeDiscounts);
                }
            }
        }

        /// <summary>
        /// Has no field of its own, so the SampleTypeDiscount setter raises its change notification
        /// too.
        /// </summary>
        public bool SampleTypeDiscountSelected
        {
            get
            {
                return (SampleTypeDiscount != null);
            }
        }

        public SampleTypeDiscount SampleTypeDiscount
        {
            get
            {
                return _SampleTypeDiscount;
            }

            set
            {
                if (!object.Equals(value, SampleTypeDiscount))
                {
                    _SampleTypeDiscount = value;
                    RaisePropertyChanged(() => SampleTypeDiscount);
                    RaisePropertyChanged(() => SampleTypeDiscountSelected);
                }
            }
        }

        public SampleTypeDiscount OrigSampleTypeDiscount
        {
            get
            {
                return _OrigSampleTypeDiscount;
            }

            set
            {
                if (!object.Equals(value, OrigSampleTypeDiscount))
                {
                    _OrigSampleTypeDiscount = value;
                    RaisePropertyChanged(() => OrigSampleTypeDiscount);
                }
            }
        }

        /// <summary>
        /// With nothing selected yet or no pending changes, the new selection is taken and the
        /// discount is fetched by id. Otherwise the user is prompted. No discards the edits and
        /// switches. Yes parks the target and saves, leaving the selection unchanged until the
        /// update succeeds. Cancel restores the old selection. Any other result leaves everything
        /// as it was.
        /// </summary>
        public SampleTypeDiscount SelectedSampleTypeDiscount
        {
            get
            {
                return _SelectedSampleTypeDiscount;
            }

            set
            {
                if (!object.Equals(value, SelectedSampleTypeDiscount))
                {
                    if (SelectedSampleTypeDiscount == null || !HasChanges())
                    {
                        _SelectedSampleTypeDiscount = value;
                        RaisePropertyChanged(() => SelectedSampleTypeDiscount);
                        LoadSampleTypeDiscount();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _SelectedSampleTypeDiscount = value;
                            RaisePropertyChanged(() => SelectedSampleTypeDiscount);
                            LoadSampleTypeDiscount();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newSampleTypeDiscountselection = value;
                            UpdateSampleTypeDiscount();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectSampleTypeDiscount();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the backing field directly, so neither the prompt nor a reload runs. The
        /// selection is first set to null, then, after the worker sleeps about 125 ms, restored in
        /// RunWorkerCompleted, so a bound selector that has already moved sees two changes and
        /// returns to the kept item.
        /// </summary>
        private void ReselectSampleTypeDiscount()
        {
            SampleTypeDiscount currSampleTypeDiscount = SelectedSampleTypeDiscount;

            _SelectedSampleTypeDiscount = null;
            RaisePropertyChanged(() => SelectedSampleTypeDiscount);

            BackgroundWorker wkr = new BackgroundWorker();

            wkr.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                Thread.Sleep(125);
            };

            wkr.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                _SelectedSampleTypeDiscount = currSampleTypeDiscount;
                RaisePropertyChanged(() => SelectedSampleTypeDiscount);
           };

            wkr.RunWorkerAsync();
        }

        public string Discount
        {
            get
            {
                return _Discount;
            }

            set
            {
                if (!object.Equals(value, Discount))
                {
                    _Discount = value;
                    RaisePropertyChanged(() => Discount);
                }
            }
        }

        
        public string From
        {
            get
            {
                return _From;
            }

            set
            {
                if (!object.Equals(value, From))
                {
                    _From = value;
                    RaisePropertyChanged(() => From);
                }
            }
        }

        public string To
        {
            get
            {
                return _To;
            }

            set
            {
                if (!object.Equals(value, To))
                {
                    _To = value;
                    RaisePropertyChanged(() => To);
                }
            }
        }

        /// <summary>
        /// Does nothing with no selection; otherwise it fetches the full record by
        /// SampleTypeDiscountId.
        /// </summary>
        private void LoadSampleTypeDiscount()
        {
            if(SelectedSampleTypeDiscount == null)
            {
                return;
            }

            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(SampleTypeDiscounts_wc_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypeDiscount/?sampleTypeDiscountId=" + SelectedSampleTypeDiscount.SampleTypeDiscountId.ToString()));
        }

        /// <summary>
        /// Deserializes the same JSON twice to get two independent objects. If both properties
        /// pointed to one instance, edits would change the baseline too and HasChanges could never
        /// report a difference. The baseline is set first, so it is already in place when
        /// SampleTypeDiscount raises its notifications.
        /// </summary>
        private void SampleTypeDiscounts_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(SampleTypeDiscounts_wc_DownloadStringCompleted);

            if (e.Error == null)
            {
                SampleTypeDiscount newSampleTypeDiscount = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);

                OrigSampleTypeDiscount = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);

                SampleTypeDiscount = newSampleTypeDiscount;
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        /// <summary>
        /// Fetches every sample type with no agent filter; the result fills SampleTypes in the
        /// completion handler.
        /// </summary>
        private void LoadSampleTypes()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_SampleTypes_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/SampleTypes/"));
        }

        /// <summary>
        /// Copies the current selection into SampleType, or null; only the No branch of the
        /// SelectedSampleType setter calls it.
        /// </summary>
        private  void LoadSampleType()
        {
            if(SelectedSampleType == null)
            {
                SampleType = null;
                return;
            }
            SampleType = SelectedSampleType;
        }

        /// <summary>
        /// Detaches, replaces SampleTypes on success or reports the error, then disposes the
        /// client.
        /// </summary>
        private void wc_SampleTypes_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_SampleTypes_DownloadStringCompleted);

            if (e.Error == null)
            {
                SampleTypes = JsonConvert.DeserializeObject<SampleTypeCollection>(e.Result);
                
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public CompanyCollection Companies
        {
            get
            {
                return _companies;
            }

            set
            {
                if (!object.Equals(value, Companies))
                {
                    _companies = value;
                    RaisePropertyChanged(() => Companies);
                }
            }
        }

        public Company Company
        {
            get
            {
                return _company;
            }

            set
            {
                if (!object.Equals(value, Company))
                {
                    _company = value;
                    RaisePropertyChanged(() => Company);
                }
            }
        }

        public Company SelectedCompany
        {
            get
            {
                return _selectedCompany;
            }

            set
            {
                if (!object.Equals(value, SelectedCompany))
                {
                    _selectedCompany = value;
                    RaisePropertyChanged(() => SelectedCompany);
                }
            }
        }

        /// <summary>
        /// Requests the active companies for AgentID; the handler below stores them in Companies.
        /// </summary>
        private void LoadCompanies()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/returnActiveCompanies/?AgentID=" + AgentID.ToString()));
        }

        private void LoadCompany()
        {
            if (SelectedCompany == null)
            {
                Company = null;
                return;
            }
            Company = SelectedCompany;
        }

        /// <summary>
        /// Same pattern as the other lookups: detach, store on success or report the error, then
        /// dispose.
        /// </summary>
        private void wc_Companies_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= new DownloadStringCompletedEventHandler(wc_Companies_DownloadStringCompleted);

            if (e.Error == null)
            {

                Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        public SampleTypeCollection SampleTypes
        {
            get
            {
                return _SampleTypes;
            }

            set
            {
                if (!object.Equals(value, SampleTypes))
                {
                    _SampleTypes = value;
                    RaisePropertyChanged(() => SampleTypes);
                }
            }
        }

        public SampleType SampleType
        {
            get
            {
                return _SampleType;
            }

            set
            {
                if (!object.Equals(value, SampleType))
                {
                    _SampleType = value;
                    RaisePropertyChanged(() => SampleType);
                }
            }
        }

        /// <summary>
        /// Follows the same prompt rules as SelectedSampleTypeDiscount, but a change reloads the
        /// discount list instead of a single discount. On No it copies the edited discount into the
        /// baseline and updates SampleType before reloading, and the reload then clears both
        /// discounts. On Yes the target sample type is parked until the update succeeds; on Cancel
        /// the old selection is restored.
        /// </summary>
        public SampleType SelectedSampleType
        {
            get
            {
                return _SelectedSampleType;
            }

            set
            {
                if (!object.Equals(value, SelectedSampleType))
                {
                    if (SelectedSampleType == null || !HasChanges())
                    {
                        _SelectedSampleType = value;
                        RaisePropertyChanged(() => SelectedSampleType);
                        LoadSampleTypeDiscounts();
                    }
                    else
                    {
                        MessageBoxResult result = SavePromptWindow.Show("Save Changes?", "Yes", "No", "Do you wish to save changes?", true, true);

                        if (result == MessageBoxResult.No)
                        {
                            _SelectedSampleType = value;
                            OrigSampleTypeDiscount = SampleTypeDiscount;
                            RaisePropertyChanged(() => SelectedSampleType);
                            LoadSampleType();
                            LoadSampleTypeDiscounts();
                        }
                        else if (result == MessageBoxResult.Yes)
                        {
                            newSampleTypeselection = value;
                            UpdateSampleTypeDiscount();
                        }
                        else if (result == MessageBoxResult.Cancel)
                        {
                            ReselectSampleType();
                        }
                    }
                }
            }
        }


       
        /// <summary>
        /// Same null-then-restore sequence as ReselectSampleTypeDiscount, applied to the sample
        /// type selection and bypassing its setter.
        /// </summary>
        private void ReselectSampleType()
        {
            SampleType currSampleType = SelectedSampleType;

            _SelectedSampleType = null;
            RaisePropertyChanged(() => SelectedSampleType);
           
            BackgroundWorker wkr = new BackgroundWorker();

            wkr.DoWork += delegate (object s, DoWorkEventArgs args)
            {
                Thread.Sleep(125);
            };

            wkr.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs args)
            {
                _SelectedSampleType = currSampleType;
                RaisePropertyChanged(() => SelectedSampleType);
            };

            wkr.RunWorkerAsync();
        }

        /// <summary>
        /// Refuses while another save runs; otherwise it marks saving and posts the whole edited
        /// discount as JSON, with the outcome handled in
        /// SampleTypeDiscount_wc_uploadStringCompleted.
        /// </summary>
        private void UpdateSampleTypeDiscount()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(SampleTypeDiscount_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/updateSampleTypeDiscount/"), JsonConvert.SerializeObject(SampleTypeDiscount));
        }

        /// <summary>
        /// Clears IsSaving first, so the selection changes below can start new loads or saves. The
        /// server's reply replaces the edited discount even when it reports errors, and a null
        /// reply stops there. On a clean reply the baseline and the list item are refreshed,
        /// pending selections are applied, the view may close, and a confirmation appears. On
        /// HasErrors or a transport error both selections are restored and all pending state is
        /// dropped.
        /// </summary>
        private void SampleTypeDiscount_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;

            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(SampleTypeDiscount_wc_uploadStringCompleted);

            if (e.Error == null)
            {
                SampleTypeDiscount newSampleTypeDiscount = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);
                SampleTypeDiscount = newSampleTypeDiscount;

                if (newSampleTypeDiscount != null)
                {
                    if (!newSampleTypeDiscount.HasErrors)
                    {
                        OrigSampleTypeDiscount = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);

                        // Replace the item in the list so it shows the saved values, then select it
                        int index = SampleTypeDiscounts.IndexOf(SelectedSampleTypeDiscount);
                        SampleTypeDiscounts.RemoveAt(index);

                        // A third deserialization gives the list its own instance, apart from the
                        // edited and original copies.
                        SampleTypeDiscount newOutstanding = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);
                        SampleTypeDiscounts.Insert(index, newOutstanding);

                        // Goes through the setter, which refetches this discount by id once it
                        // finds no pending changes.
                        SelectedSampleTypeDiscount = newOutstanding;

                        // The pending sample type is applied before the pending discount; choosing
                        // it reloads the discount list through the setter.
                        if(newSampleTypeselection != null)
                        {
                            SelectedSampleType = newSampleTypeselection;
                            newSampleTypeselection = null;
                        }

                        if(newSampleTypeDiscountselection != null)
                        {
                            SelectedSampleTypeDiscount = newSampleTypeDiscountselection;
                            newSampleTypeDiscountselection = null;
                        }

                        // Raised before the confirmation message appears.
                        if (_closeSave)
                        {
                            CloseView(this, new EventArgs());
                        }

                        MessageBox.Show("Discount Updated");
                        
                    }
                    else
                    {
                        // The save failed on the server, so both selections return to their
                        // previous items and the parked targets and close request are discarded.
                        ReselectSampleType();
                        ReselectSampleTypeDiscount();
                        _closeSave = false;
                        newSampleTypeselection = null;
                        newSampleTypeDiscountselection = null;
                    }
                }
            }
            else
            {
                
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
                ReselectSampleType();
                ReselectSampleTypeDiscount();
                _closeSave = false;
                newSampleTypeselection = null;
                newSampleTypeDiscountselection = null;
            }

            wc.Dispose();
        }

        public event EventHandler CloseView;

        /// <summary>
        /// Same guard and flag as UpdateSampleTypeDiscount, but posts to the add endpoint and
        /// reports back through addSampleTypeDiscount_wc_uploadStringCompleted.
        /// </summary>
        private void AddSampleTypeDiscount()
        {
            if (IsSaving)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            IsSaving = true;

            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadStringCompleted += new UploadStringCompletedEventHandler(addSampleTypeDiscount_wc_uploadStringCompleted);
            wc.UploadStringAsync(WebFactory.BuildUri("api/lookupmaintenance/addSampleTypeDiscount/"), JsonConvert.SerializeObject(SampleTypeDiscount));
        }

        /// <summary>
        /// Replaces the edited discount with the server's reply. SampleTypeDiscountAdded is raised
        /// only for a non-null reply without errors when someone has subscribed. This handler does
        /// not touch the list, the baseline or _closeSave.
        /// </summary>
        private void addSampleTypeDiscount_wc_uploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            IsSaving = false;

            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= new UploadStringCompletedEventHandler(addSampleTypeDiscount_wc_uploadStringCompleted);

            if (e.Error == null)
            {

                SampleTypeDiscount newSampleTypeDiscount = JsonConvert.DeserializeObject<SampleTypeDiscount>(e.Result);
                SampleTypeDiscount = newSampleTypeDiscount;

                if (SampleTypeDiscount != null && !SampleTypeDiscount.HasErrors && SampleTypeDiscountAdded != null)
                {
                    SampleTypeDiscountAdded(this, new EventArgs());
                }
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        public event EventHandler SampleTypeDiscountAdded;

        /// <summary>
        /// Disposes the three commands only on the disposing path; managed objects are not touched
        /// when called with false.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                UpdateCommand.Dispose();
                AddCommand.Dispose();
                AddNewWindowCommand.Dispose();

            }
        }
    }
}
