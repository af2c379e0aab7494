/*
 * Builds a batch of DrenchSmart sample records for one lab and posts them to the sample endpoint.
 * The constructor starts three concurrent downloads for the lab: the drenches offered, whether the
 * product is DS Day One, and the animal type sample count. Their replies arrive in any order and
 * fill the matching properties. DrenchCheckCommand toggles a drench in or out of Selections and
 * gives each new row a default sample count taken from those two lookups. AddCommand checks the
 * collection date and the counts, stamps the date on every row and uploads the list. The server's
 * reply then replaces Selections and raises SamplesAdded. IsAddingSamples stops a second upload
 * while one is pending.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Windows;
using NorvoVio.Helpers;
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class AddDrenchSmartSamplesViewModel : ViewModelBase
    {
        /// <summary>
        /// Set before the upload and cleared in both branches of the completion handler.
        /// </summary>
        private bool IsAddingSamples;

        /// <summary>
        /// AddCommand RelayCommand
        /// </summary>
        private RelayCommand _AddCommand;

        private RelayCommandGeneric<DrenchSmartDrench> _DrenchCheckCommand;

        //LabId property
        private int _labId;

        //Selections property
        private ObservableCollection<DrenchSmartSampleCreate> _Selections;

        //DrenchSmartDrenches property
        private IEnumerable<DrenchSmartDrench> _DrenchSmartDrenches;

        //ProductIsDSDayOne property
        private bool _productIsDSDayOne;

        //CollectionDate property
        private DateTime _CollectionDate;

        /// <summary>
        /// Default sample count for a new row when the product is not DS Day One; it is 0 until its
        /// lookup reply arrives.
        /// </summary>
        private int _animalTypeSampleCount;

        public AddDrenchSmartSamplesViewModel(int labId)
        {
            _labId = labId;
            // Selections has no setter, so the backing field is filled directly here and in the
            // upload handler.
            _Selections = new ObservableCollection<DrenchSmartSampleCreate>();
            SetupCommands();
            LoadDrenchSmartDrenches();
            LoadProductIsDSDayOne();
            LoadAnimalType();
            // The default date is the current UTC time; the date check in AddCommandCanExecute
            // accounts for that.
            CollectionDate = DateTime.UtcNow;
        }

        private void SetupCommands()
        {
            this.AddCommand = new RelayCommand(AddCommandExecute);
            this.DrenchCheckCommand = new RelayCommandGeneric<DrenchSmartDrench>(DrenchCheckCommandExecute, DrenchCheckCommandCanExecute);
        }

        #region Properties
        public RelayCommandGeneric<DrenchSmartDrench> DrenchCheckCommand
        {
            get { return _DrenchCheckCommand; }
            set
            {
                _DrenchCheckCommand = value;
                RaisePropertyChanged(() => DrenchCheckCommand);
            }
        }

        private bool DrenchCheckCommandCanExecute(DrenchSmartDrench parameter)
        {
            // Always true, so the toggle is never disabled; a null drench is ignored in the
            // execute method instead.
            return true;
        }

        private void DrenchCheckCommandExecute(DrenchSmartDrench parameter)
        {
            if (parameter != null)
            {
                // Rows are matched on drench ID, so clicking the same drench twice adds a row and
                // then removes it.
                var resultset = Selections.Where(v => v.DrenchSmartDrenchId == parameter.DrenchSmartDrenchID);
                if (resultset.Any())
                {
                    this.Selections.Remove(resultset.First());
                }
                else
                {
                    DrenchSmartSampleCreate newSample = new DrenchSmartSampleCreate();
                    newSample.DrenchSmartDrenchId = parameter.DrenchSmartDrenchID;
                    newSample.DrenchName = parameter.DrenchName;
                    //Set sample count for new record
                    if (ProductIsDSDayOne)
                    {
                        // Example: a DS Day One product gives a new row count 1. Otherwise a
                        // lookup count of 10 gives 10. A drench ticked before the lookups return
                        // gets 0, which the add check later rejects.
                        newSample.SampleCount = 1;
                    }
                    else
                    {
                        newSample.SampleCount = AnimalTypeSampleCount;
                    }

                    // Each row carries the lab ID the view model was created with.
                    newSample.LabId = _labId;
                    this.Selections.Add(newSample);
                }
            }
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

        /// <summary>
        /// Requires a collection date that is not in the future, at least one group and a positive
        /// count in every group. For example, counts 5 and 0 fail, and 5 and 3 pass.
        /// </summary>
        private Boolean AddCommandCanExecute()
        {
            // A date picked in the calendar is local time and the default one UTC, so both are
            // compared in UTC.
            if(CollectionDate.ToUniversalTime().CompareTo(DateTime.UtcNow)>0)
            {
                // After this message, AddCommandExecute also shows its general message, so the
                // user sees two.
                ShowMessage("Collection date cannot be in the future");
                return false;
            }

            //All Selected drench groups must have a sample count
            if (Selections != null)
            {
                if (Selections.Count > 0)
                {
                    // Example: counts 0 and 0 sum to 0 and fail. Counts 6 and -2 sum to 4 but fail
                    // the next check because -2 is not positive.
                    if (Selections.Sum(v => v.SampleCount) > 0)
                    {
                        return !Selections.Any(v => v.SampleCount <= 0);
                    }
                }
                return false;
            }
            return true;
        }

        private void AddCommandExecute()
        {
            if (AddCommandCanExecute())
            {
                AddDrenchSmartSamples();
            }
            else
            {
                // The same message covers an empty selection, a non-positive count and a future
                // date.
                MessageBox.Show("A minimum of 1 drench group is required, and all selected drench groups must have a sample number");
            }
        }

        private void AddDrenchSmartSamples()
        {
            // A second add while one upload is pending stops here with no request.
            if (IsAddingSamples)
            {
                MessageBox.Show("Drenchsmart Samples are currently being added.");
                return;
            }
            IsAddingSamples = true;
            var webClient_AddDrenchSmartSamples = WebFactory.ReturnWebClient();
            webClient_AddDrenchSmartSamples.UploadStringCompleted += wc_AddDrenchSmartSamples_UploadStringCompleted;
            // The lambda returns true for each element, so All visits every row and stamps it with
            // the chosen collection date.
            bool isAllDate = Selections.All((c) => {
                c.DateSampleCollected = CollectionDate;
                return true;
            });
            // The whole Selections list is serialized as one JSON array and sent in one request.
            webClient_AddDrenchSmartSamples.UploadStringAsync(WebFactory.BuildUri("api/Sample/addDrenchSmartSample/"), JsonConvert.SerializeObject(Selections));
        }

        private void wc_AddDrenchSmartSamples_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadStringCompleted -= wc_AddDrenchSmartSamples_UploadStringCompleted;

            if (e.Error == null)
            {
                // The collection is replaced with the rows from the server's reply, and the change
                // is raised by hand because the property has no setter.
                _Selections = new ObservableCollection<DrenchSmartSampleCreate>(JsonConvert.DeserializeObject<IEnumerable<DrenchSmartSampleCreate>>(e.Result));
                RaisePropertyChanged(() => Selections);
                MessageBox.Show("Sample successfully added");
                if (SamplesAdded != null)
                    SamplesAdded(this, EventArgs.Empty);

                // Cleared only after the event handlers have run.
                IsAddingSamples = false;
            }
            else
            {

                // Cleared before error handling so the user can retry.
                IsAddingSamples = false;
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        public event EventHandler SamplesAdded;

        /// <summary>
        /// The WPF call of this screen's messages, kept apart so that its logic runs without WPF.
        /// </summary>
        protected virtual void ShowMessage(string text) { MessageBox.Show(text); }

        private void LoadDrenchSmartDrenches()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_DrenchSmartDrenches_DownloadStringCompleted;
            // The lab ID is passed in the query string; the reply is a JSON list of drenches.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/DrenchSmartDrenchesByLabId/?LabId=" + _labId.ToString()));
        }

        private void wc_DrenchSmartDrenches_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_DrenchSmartDrenches_DownloadStringCompleted;
            if (e.Error == null)
            {
                DrenchSmartDrenches = JsonConvert.DeserializeObject<IEnumerable<DrenchSmartDrench>>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadProductIsDSDayOne()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_productisdayone_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/IsProductDSDayOne/?LabId=" + _labId.ToString()));
        }

        private void wc_productisdayone_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_productisdayone_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The reply is a JSON boolean; on error the flag keeps its default of false.
                ProductIsDSDayOne = JsonConvert.DeserializeObject<bool>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        private void LoadAnimalType()
        {
            var wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AnimalTypeSampleCount_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/AnimalTypeSampleCount/?LabId=" + _labId.ToString()));
        }

        private void wc_AnimalTypeSampleCount_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AnimalTypeSampleCount_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The reply is a JSON integer; on error the count stays 0, so new rows get 0 when
                // the product is not DS Day One.
                AnimalTypeSampleCount = JsonConvert.DeserializeObject<int>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }

        /// <summary>
        /// Read-only; the collection is only replaced inside the upload completion handler.
        /// </summary>
        public ObservableCollection<DrenchSmartSampleCreate> Selections
        {
            get { return _Selections; }
        }

        public IEnumerable<DrenchSmartDrench> DrenchSmartDrenches
        {
            get { return _DrenchSmartDrenches; }
            set
            {
                // Change notification is raised only when a different list instance is assigned.
                if (!Object.Equals(value, DrenchSmartDrenches))
                {
                    _DrenchSmartDrenches = value;
                    RaisePropertyChanged(() => DrenchSmartDrenches);
                }
            }
        }

        public bool ProductIsDSDayOne
        {
            get
            {
                return _productIsDSDayOne;
            }
            set
            {
                // Unlike the guarded setters, this one raises a change notification on every
                // assignment, even when the value is the same.
                _productIsDSDayOne = value;
                RaisePropertyChanged(() => ProductIsDSDayOne);
            }
        }

        public DateTime CollectionDate
        {
            get
            {
                return _CollectionDate;
            }
            set
            {
                _CollectionDate = value;
                RaisePropertyChanged(() => CollectionDate);
            }
        }

        public int AnimalTypeSampleCount
        {
            get
            {
                return _animalTypeSampleCount;
            }
            set
            {
                _animalTypeSampleCount = value;
                RaisePropertyChanged(() => AnimalTypeSampleCount);
            }
        }
        #endregion

        #region Dispose
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                // Both commands created in SetupCommands are disposed with the view model.
                this.AddCommand.Dispose();
                this.DrenchCheckCommand.Dispose();
            }
        }
        #endregion
    }
}
