/*
 * Loads the DrenchSmart sample label records for one lab, splits them into drench groups and
 * larval cultures for display, and prints labels for them. The constructor sets up the print and
 * add-sample commands and starts the first load. The asynchronous completion handler refills the
 * two lists and copies header details from the first record. The add command opens a modal window
 * and reloads afterwards, and IsLoading stops a second load from starting while one is in flight.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using NorvoVio.Helpers;
using NorvoVio.TestSubmissionWindows;
using DalbeNia.Web.Models;
using RalreTra.ViewModels;
using RalreTra.Shared;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using System.Windows;

namespace NorvoVio.ViewModels
{
    public class ViewDrenchSmartSamplesViewModel : RalreTra.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Set from the constructor argument and used for every label-data request.
        /// </summary>
        private int _labId;
        private bool _IsLoading;
        private bool _IsPrinting;

        private RelayCommand _AddDrenchSmartSampleWindowCommand;
        private RelayCommand _PrintCommand;

        /// <summary>
        /// The three collections are created in the constructor. DrenchGroups and LarvalCultures
        /// are cleared and refilled on every successful load, while _DSSampleLabelData is replaced
        /// by the deserialized list.
        /// </summary>
        private ObservableCollection<DSSampleLabelData> _DrenchGroups;
        private ObservableCollection<DSSampleLabelData> _LarvalCultures;
        private ObservableCollection<DSSampleLabelData> _DSSampleLabelData;


        private string _clientName;
        private string _animalName;
        private bool? _isDayOne;

        public ViewDrenchSmartSamplesViewModel(int labId)
            : base()
        {

            _labId = labId;
            _DSSampleLabelData = new ObservableCollection<DSSampleLabelData>();
            _DrenchGroups = new ObservableCollection<DSSampleLabelData>();
            _LarvalCultures = new ObservableCollection<DSSampleLabelData>();                        

            SetupCommands();
            LoadDSSampleLabelData();
        }

        private void SetupCommands()
        {

            PrintCommand = new RelayCommand(PrintCommandExecute);
            AddDrenchSmartSampleWindowCommand = new RelayCommand(AddDrenchSmartSampleWindowCommandExecute);
        }


        #region Properties
        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                if (value != _IsLoading)
                {
                    _IsLoading = value;
                    RaisePropertyChanged(() => IsLoading);
                }
            }
        }

        public bool IsPrinting
        {
            get { return _IsPrinting; }
            set
            {
                if (value != _IsPrinting)
                {
                    _IsPrinting = value;
                    RaisePropertyChanged(() => IsPrinting);
                }
            }
        }

        public RelayCommand AddDrenchSmartSampleWindowCommand
        {
            get { return _AddDrenchSmartSampleWindowCommand; }
            set
            {
                if (!Object.Equals(value, AddDrenchSmartSampleWindowCommand))
                {
                    _AddDrenchSmartSampleWindowCommand = value;
                    RaisePropertyChanged(() => AddDrenchSmartSampleWindowCommand);
                }
            }
        }

        private bool AddDrenchSmartSampleWindowCommandCanExecute()
        {
            if (this.DSSampleLabelData == null)
            {
                return false;
            }
            else if (this.DSSampleLabelData.Count <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises AddingDSSamples before the dialog opens, then blocks on ShowDialog until the add
        /// window closes, so the reload that follows picks up any samples added there.
        /// </summary>
        private void AddDrenchSmartSampleWindowCommandExecute()
        {
            if (this.AddingDSSamples != null)
            {
                AddingDSSamples(this, new EventArgs());
            }
            AddDrenchSmartSampleWindow w = new AddDrenchSmartSampleWindow(LabId);
            w.ShowDialog();

            // If an earlier load is still running, this shows the please-wait message instead of
            // reloading.
            LoadDSSampleLabelData();
        }
        public event EventHandler AddingDSSamples;

        public RelayCommand PrintCommand
        {
            get { return _PrintCommand; }
            set
            {
                if (!Object.Equals(value, PrintCommand))
                {
                    _PrintCommand = value;
                    RaisePropertyChanged(() => PrintCommand);
                }
            }
        }

        private bool PrintCommandCanExecute()
        {
            if (DrenchGroups != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// PrintCommandCanExecute only checks that DrenchGroups is not null, so an empty list still
        /// goes on to PrintLabel.
        /// </summary>
        private void PrintCommandExecute()
        {
            if (PrintCommandCanExecute())
            {
                PrintLabel();
            }
            else
            {
                // When the check fails, the user is told no samples exist and nothing is printed.
                MessageBox.Show("DrenchSmart samples do not exist under this TestSubmission");
            }
        }

        public ObservableCollection<DSSampleLabelData> DrenchGroups
        {
            get { return _DrenchGroups; }
        }

        public ObservableCollection<DSSampleLabelData> LarvalCultures
        {
            get { return _LarvalCultures; }
        }

        public ObservableCollection<DSSampleLabelData> DSSampleLabelData
        {
            get { return _DSSampleLabelData; }
        }

        public String ClientName
        {
            get { return _clientName; }
            set
            {
                if (!Object.Equals(value, ClientName))
                {
                    _clientName = value;
                    RaisePropertyChanged(() => ClientName);
                }
            }
        }

        public String AnimalName
        {
            get { return _animalName; }
            set
            {
                if (!Object.Equals(value, AnimalName))
                {
                    _animalName = value;
                    RaisePropertyChanged(() => AnimalName);
                }
            }
        }

        public bool? IsDayOne
        {
            get { return _isDayOne; }
            set
            {
                if (!Object.Equals(value, IsDayOne))
                {
                    _isDayOne = value;
                    RaisePropertyChanged(() => IsDayOne);
                }
            }
        }

        public int LabId
        {
            get { return _labId; }
            set
            {
                if (!Object.Equals(value, LabId))
                {
                    _labId = value;
                    RaisePropertyChanged(() => LabId);
                }
            }
        }

        /// <summary>
        /// True when the current label list holds at least one record; an empty list hides the
        /// print button.
        /// </summary>
        public bool ShowPrintButton
        {
            get
            {
                if (_DSSampleLabelData.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region Operations

        private void LoadDSSampleLabelData()
        {
            // IsLoading guards against overlapping requests: while it is true, a call only shows a
            // message and sends nothing.
            if (this.IsLoading)
            {
                MessageBox.Show("Loading label data. \r\nPlease wait.");
            }
            else
            {
                this.IsLoading = true;

                WebClient wc = WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_DSSampleLabelData_DownloadStringCompleted);
                wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/DSSampleLabelData/?labId=" + _labId));
            }
        }

        private void wc_DSSampleLabelData_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // IsLoading is cleared before the error check, so a failed request also allows the
            // next load.
            this.IsLoading = false;
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_DSSampleLabelData_DownloadStringCompleted;
            if (e.Error == null)
            {
                // The lists are cleared before deserializing, so with a null result both stay
                // empty.
                this.DrenchGroups.Clear();
                this.LarvalCultures.Clear();
                _DSSampleLabelData = JsonConvert.DeserializeObject<ObservableCollection<DSSampleLabelData>>(e.Result);
                // Raised right after the list is replaced, because ShowPrintButton reads the new
                // collection's count.
                RaisePropertyChanged(() => ShowPrintButton);
                if (DSSampleLabelData != null)
                {
                if (DSSampleLabelData.Count > 0)
                {
                    // Each record goes to at most one list. Larval cultures go to LarvalCultures,
                    // and other records go to DrenchGroups unless they are D1 barcode labels,
                    // which stay only in DSSampleLabelData. For example, one larval record, one D1
                    // barcode record and one plain record give one entry in each list and three in
                    // DSSampleLabelData.
                    foreach (var dsSampleLabel in DSSampleLabelData)
                    {
                        if (!dsSampleLabel.isLarvalCulture)
                        {
                            if (!dsSampleLabel.IsD1BarcodeLabel)
                            {
                                this.DrenchGroups.Add(dsSampleLabel);
                            }
                        }
                        else
                        {
                            this.LarvalCultures.Add(dsSampleLabel);
                        }
                    }
                    // Client name, animal name, day-one flag and lab id all come from the first
                    // record, so for a mixed list the header shows only the first record's values.
                    this.ClientName = this.DSSampleLabelData.First().ClientName;
                    this.AnimalName = this.DSSampleLabelData.First().AnimalName;
                    this.IsDayOne = this.DSSampleLabelData.First().IsDayOne;
                    // LabId is updated too, so later reloads and the add window use the first
                    // record's lab id.
                    this.LabId = this.DSSampleLabelData.First().LabId;
                }
                else
                {
                    // An empty list resets IsDayOne to null and tells the user. ClientName,
                    // AnimalName and LabId keep their previous values.
                    this.IsDayOne = null;
                    MessageBox.Show("No samples have been registered.");
                }
             }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }



        private void PrintLabel()
        {
            if (DSSampleLabelData == null)
            {
                MessageBox.Show("Sample could not be found.");
                return;
            }

            // The whole label list is printed, including the D1 barcode labels left out of
            // DrenchGroups.
            DSPrintHandler handler = new DSPrintHandler(DSSampleLabelData, true);
            handler.Print();

                // LabelsPrinted is raised only after Print returns, and only when the list was not
                // null.
                if (this.LabelsPrinted != null)
                {
                    LabelsPrinted(this, new EventArgs());
                }
        }

        public event EventHandler LabelsPrinted;

        #endregion Operations


        protected override void DoDispose(bool disposing)
        {
            // Only PrintCommand is disposed, and only when called with disposing true.
            if (disposing)
            {
                this.PrintCommand.Dispose();
            }
        }
    }
}
