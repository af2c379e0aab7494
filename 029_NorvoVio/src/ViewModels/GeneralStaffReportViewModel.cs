/*
 * Builds a general staff report: the user picks a date range, the matching completed samples are
 * downloaded as JSON and shown with a count, an average time and a per-day or per-month graph.
 * Picking a preset range fills DateFrom and DateTo, the search command turns those dates into UTC
 * and starts an asynchronous download, and the completion handler sets Samples. Setting Samples
 * refreshes the summary values and the graph. The loaded samples can be exported to an .xlsx or
 * .csv file, or opened one at a time in the sample and results windows. IsExporting and
 * IsSearching guard against starting a second export or search while one is still running.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Newtonsoft.Json;
using NorvoVio.ClientWindows;
using NorvoVio.Models;
using NorvoVio.TestSubmissionWindows;
using ObvoTia.Helpers;
using RalreTra.Converters;
using RalreTra.ViewModels;
using Application = System.Windows.Application;

namespace NorvoVio.ViewModels
{
    public class GeneralStaffReportViewModel : ViewModelBase
    {
        #region -------local variables

        /// <summary>
        /// Set while a file export or the results window is active, and checked before another one
        /// starts.
        /// </summary>
        private bool _IsExporting;
        /// <summary>
        /// Set from the moment a search request is sent until its completion handler runs.
        /// </summary>
        private bool _IsSearching;

        private RelayCommand _SearchSamplesCommand;
        private RelayCommand _ExportDataCommand;
        private RelayCommand _ViewSampleCommand;
        private RelayCommand _ViewResultsReportCommand;
        private string _fileName;
        private Staff _staff;
        private List<SearchDateRange> _searchDates;
        private SearchDateRange _dateRange;
        private SearchDateRange _selectedDateRange;
        private DateTime _dateFrom;
        private DateTime _dateTo;
        private IndividualStaffReportViewCollection _samples;
        private IndividualStaffReportView _selectedSamples;
        private List<StaffGraphData> _graphValues;
        private bool _dayMonthToggle;

        #endregion

        #region -------constructor

        /// <summary>
        /// The commands are created first, then the date range options are loaded, which selects
        /// "Today" and fills DateFrom and DateTo.
        /// </summary>
        public GeneralStaffReportViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            SearchSamplesCommand = new RelayCommand(SearchSamplesCommandExecute);
            ExportDataCommand = new RelayCommand(ExportDataCommandExecute);
            ViewResultsReportCommand = new RelayCommand(ViewResultsReportCommandExecute);
            ViewSampleCommand = new RelayCommand(ViewSampleCommandExecute);
        }

        #endregion

        #region -------public variables

        public bool IsExporting
        {
            get { return _IsExporting; }
            set
            {
                if (value != IsExporting)
                {
                    _IsExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }

        public bool IsSearching
        {
            get { return _IsSearching; }
            set
            {
                if (value != IsSearching)
                {
                    _IsSearching = value;
                    RaisePropertyChanged(() => IsSearching);
                }
            }
        }

        private void LoadLookups()
        {
            LoadDateRangeOptions();
        }

        #endregion

        #region -------commands

        public RelayCommand SearchSamplesCommand
        {
            get { return _SearchSamplesCommand; }
            set
            {
                _SearchSamplesCommand = value;
                RaisePropertyChanged(() => SearchSamplesCommand);
            }
        }

        private bool SearchSamplesCommandCanExecute()
        {
            // Only checks that the date range options have been loaded; it does not check DateFrom
            // or DateTo.
            return SearchDates != null;
        }

        private void SearchSamplesCommandExecute()
        {
            if (SearchSamplesCommandCanExecute())
                SearchSamples();
            else
            {
                MessageBox.Show("Please enter search dates");
            }
        }

        public RelayCommand ExportDataCommand
        {
            get { return _ExportDataCommand; }
            set
            {
                _ExportDataCommand = value;
                RaisePropertyChanged(() => ExportDataCommand);
            }
        }

        private bool ExportDataCommandCanExecute()
        {
            // Passes for an empty collection too; only a null Samples, meaning no search has
            // finished yet, is refused.
            return Samples != null;
        }

        private void ExportDataCommandExecute()
        {
            // Each command checks its own CanExecute condition inside Execute and shows a message
            // box when it fails.
            if (ExportDataCommandCanExecute())
            {
                //check exporting flag
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please wait.");
                    return;
                }

                //set the exporting flag
                IsExporting = true;

                //file dialog stuff
                var sfdPDF = new SaveFileDialog();
                sfdPDF.FileName = FileName;
                // FilterIndex is 1-based, so the first entry (.xlsx) gives 1 and the second (.csv)
                // gives 2 in the branches below.
                sfdPDF.Filter = "Excel documents (.xlsx)|*.Xlsx|Comma Seperated Values (.csv)|*.csv";

                //open the save dialog
                var result = sfdPDF.ShowDialog().GetValueOrDefault();

                //case did we select save
                if (result)
                {
                    // The flag is cleared in finally so that a failed .xlsx write leaves
                    // IsExporting false, and the file is opened only after the document has been
                    // closed.
                    if (sfdPDF.FilterIndex == 1)
                    {
                        try
                        {
                            ExportDataXlsx(sfdPDF.FileName);
                        }
                        finally
                        {
                            IsExporting = false;
                        }

                        System.Diagnostics.Process.Start(sfdPDF.FileName);
                    }
                    else if (sfdPDF.FilterIndex == 2)
                    {
                        // ExportDataAsCSV disposes the writer it is given, so the file is closed
                        // before Process.Start opens it.
                        using (var sw = new StreamWriter(sfdPDF.FileName))
                        {
                            //export the data as CSV
                            ExportDataAsCSV(sfdPDF.FileName, sw);

                            IsExporting = false;

                            System.Diagnostics.Process.Start(sfdPDF.FileName);
                        }
                    }
                }
                else
                    IsExporting = false;//undo the exporting flag indicating we are finished here
            }
            else
            {
                MessageBox.Show("There is no sample data to export");
            }

        }

        /// <summary>
        /// Writes a header row made of the public property names of the first sample's type in
        /// upper case, then one line per sample with the values in the same order. The title
        /// argument is not used.
        /// </summary>
        private void ExportDataAsCSV(string title, StreamWriter sw)
        {
            // An empty or null collection leaves the file with no content at all, not even a
            // header row.
            if (Samples == null || Samples.Count == 0)
                return;

            var sampleType = Samples[0].GetType();
            var seperator = Environment.NewLine;

            using (sw)
            {
                // The header comes from a new default instance, so the sample type needs a
                // parameterless constructor.
                var pi = Activator.CreateInstance(sampleType);

                //get the relavent sample properties
                var props = pi.GetType().GetProperties();
                foreach (var p in props)
                {
                    // Every field, including the last one on a line, is followed by a comma, so
                    // each line ends with a trailing separator.
                    sw.Write(p.Name.ToUpper() + ",");//item seperator
                }

                sw.Write(seperator);//line seperator

                foreach (var drSample in Samples)
                {
                    foreach (var p in props)
                    {
                        // Each value is looked up by property name on the sample's own runtime
                        // type and then turned into a string.
                        var value = Convert.ToString(drSample.GetType().GetProperty(p.Name)
                            .GetValue(drSample, null));
                        // Commas inside a value become spaces because fields are not quoted;
                        // "Smith, J" is written as "Smith  J,".
                        var valueNoComma = value.Replace(',', ' ') + ",";
                        sw.Write(valueNoComma);
                    }

                    sw.Write(seperator);//line seperator
                }
            }
        }

        /// <summary>
        /// Builds a single-sheet workbook: the worksheet part and its SheetData are created first,
        /// a header row goes in row 1 and each sample in the rows after it, and the sheet is then
        /// registered in the workbook under the name "General Staff Data".
        /// </summary>
        private void ExportDataXlsx(String filename)
        {
            using (var document = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook))
            {
                document.AddWorkbookPart();

                document.WorkbookPart.Workbook = new Workbook();
                document.WorkbookPart.AddNewPart<WorksheetPart>();

                document.WorkbookPart.WorksheetParts.First().Worksheet = new Worksheet();
                var sheetData = new SheetData();
                document.WorkbookPart.WorksheetParts.First().Worksheet.AppendChild(sheetData);

                // The header holds 11 columns, so its cells fill A1 to K1, and each sample row
                // below must keep the same order.
                var fixedColumns = new[]
                {
                    "StaffID", "Date Completed", "Time Completed", "SampleID", "MobName", "IndividualName", "AnimalType",
                    "ProductName", "TimeTaken", "Processed By", "Comments"
                };

                var rfirst = CreateNewRow(1, fixedColumns);

                sheetData.AppendChild(rfirst);

                // Data rows start at row 2 because row 1 holds the header.
                var j = 2;

                foreach (var sample in Samples)
                {
                    fixedColumns = new[]
                    {
                        sample.StaffID.ToString(), sample.Completed.ToString(), sample.Completed.Value.ToString("hh:mm tt"),
                        sample.SampleID.ToString(),
                        Convert.ToString(sample.MobName) ?? "",
                            Convert.ToString(sample.IndividualName) ?? "", Convert.ToString(sample.AnimalName) ?? "", Convert.ToString(sample.ProductName) ?? "",
                        sample.TimeTaken.ToString(), Convert.ToString(sample.StaffName) ?? "", Convert.ToString(sample.Comments) ?? ""
                    };

                    var rnext = CreateNewRow(j, fixedColumns);

                    sheetData.AppendChild(rnext);

                    j++;
                }

                document.WorkbookPart.WorksheetParts.First().Worksheet.Save();

                // The workbook needs a Sheets entry that points at the worksheet part through its
                // relationship id, otherwise the worksheet is not reachable from the workbook.
                document.WorkbookPart.Workbook.AppendChild(new Sheets());

                document.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet
                {
                    Id = document.WorkbookPart.GetIdOfPart(document.WorkbookPart.WorksheetParts.First()),
                    SheetId = 1,
                    Name = "General Staff Data"
                });

                document.WorkbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Each value becomes an inline string cell, so no shared string table is needed.
        /// </summary>
        private static Row CreateNewRow(int rowIndex, params string[] data)
        {
            var r = new Row { RowIndex = (UInt32)rowIndex };

            for (var i = 0; i < data.Length; i++)
            {
                // The column letter comes from the character code 65 plus the index: index 0 gives
                // "A", and index 10 gives "K", so the eleventh value in row 3 gets the reference
                // "K3".
                var colCharVal = Convert.ToChar(65 + i);
                var colTitle = colCharVal.ToString();

                var newCell = new Cell
                {
                    DataType = CellValues.InlineString,
                    CellReference = colTitle + rowIndex
                };

                var txt = new Text();
                txt.Text = data[i];

                var txt1 = new InlineString();
                txt1.AppendChild(txt);
                newCell.AppendChild(txt1);

                r.AppendChild(newCell);
            }

            return r;
        }

        public RelayCommand ViewSampleCommand
        {
            get { return _ViewSampleCommand; }
            set
            {
                _ViewSampleCommand = value;
                RaisePropertyChanged(() => ViewSampleCommand);
            }
        }

        private bool ViewSampleCommandCanExecute()
        {
            return SelectedSamples != null;
        }

        private void ViewSampleCommandExecute()
        {
            if (ViewSampleCommandCanExecute())
            {
                // The window is created with true and shown modally; the sample is loaded by its
                // SampleID before the window is shown.
                var window = new EditSampleWindow(true);
                //load the existing sample
                window.LoadExistingSample(SelectedSamples.SampleID);
                window.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a sample to view.");
            }
        }

        public RelayCommand ViewResultsReportCommand
        {
            get { return _ViewResultsReportCommand; }
            set
            {
                _ViewResultsReportCommand = value;
                RaisePropertyChanged(() => ViewResultsReportCommand);
            }
        }

        private bool ViewResultsReportCommandCanExecute()
        {
            return SelectedSamples != null;
        }

        /// <summary>
        /// Uses the IsExporting flag to block a second results window while one is open, and clears
        /// the flag after the modal window closes.
        /// </summary>
        private void ViewResultsReportCommandExecute()
        {
            if (ViewResultsReportCommandCanExecute())
            {
                //check exporting flag
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please wait.");
                    return;
                }

                //set the exporting flag
                IsExporting = true;

                // The results window is given the selected row's LabID, not its SampleID.
                var exportResultsWindow = new ExportResultsWindow(SelectedSamples.LabID);

                exportResultsWindow.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a sample in order to export a results report.");
            }

            IsExporting = false;
        }

        #endregion

        #region -------data

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (!Equals(value, FileName))
                {
                    _fileName = value;
                    RaisePropertyChanged(() => FileName);
                }
            }
        }

        /// <summary>
        /// Reads the signed-in staff information from the shared web factory each time; nothing is
        /// stored here.
        /// </summary>
        public DalbeNia.Web.Models.StaffInformation StaffUser
        {
            get { return RalreTra.Shared.WebFactory.Staff; }
        }

        public Staff Staff
        {
            get { return _staff; }
            set
            {
                if (!Equals(value, Staff))
                {
                    _staff = value;
                    RaisePropertyChanged(() => Staff);
                }
            }
        }

        public List<SearchDateRange> SearchDates
        {
            get { return _searchDates; }
            set
            {
                if (!Equals(value, SearchDates))
                {
                    _searchDates = value;

                    RaisePropertyChanged(() => SearchDates);
                }
            }
        }

        public SearchDateRange DateRange
        {
            get { return _dateRange; }
            set
            {
                if (!Equals(value, DateRange))
                {
                    _dateRange = value;

                    RaisePropertyChanged(() => DateRange);
                }
            }
        }

        /// <summary>
        /// True only when the selected option is the "Custom Range..." entry, which has id -1. The
        /// view can use this to let the user edit the dates.
        /// </summary>
        public bool CustomSelected
        {
            get
            {
                if (SelectedDateRange != null)
                {
                    if (SelectedDateRange.SearchDateRangeID == -1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        public SearchDateRange SelectedDateRange
        {
            get { return _selectedDateRange; }
            set
            {
                if (!Equals(value, SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => SelectedDateRange);

                    // Preset ranges set the dates themselves: "Last Week" sets DateFrom to the UTC
                    // date 7 days ago at midnight and DateTo to the current UTC time. The custom
                    // entry has no FromDateFunction, so the dates it has at that moment are left
                    // for the user to edit.
                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        var now = DateTime.UtcNow;
                        var from = SelectedDateRange.FromDateFunction(now); //calculate the date fromthe function           

                        DateFrom = from;
                        DateTo = now;
                    }

                    // Raised after any change of selection because CustomSelected is computed from
                    // SelectedDateRange.
                    RaisePropertyChanged(() => CustomSelected);
                }
            }
        }

        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (!Equals(value, DateFrom))
                {
                    _dateFrom = value;
                    RaisePropertyChanged(() => DateFrom);
                }
            }
        }

        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                if (!Equals(value, DateTo))
                {
                    _dateTo = value;
                    RaisePropertyChanged(() => DateTo);
                }
            }
        }
        
        /// <summary>
        /// The number of samples from the last search, or 0 before any search has finished.
        /// </summary>
        public int SearchSamplesCompleted
        {
            get
            {
                if (Samples != null)
                {
                    return Samples.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        public string SearchSamplesAvgCountTime
        {
            get
            {
                if (Samples != null && Samples.Any())
                {
                    // Each TimeTaken is divided by the count before it is added, which gives the
                    // mean. For values 30, 60 and 90 the result is 10 + 20 + 30 = 60. The cast to
                    // int drops any fraction before the converter formats it.
                    var average = Samples.Aggregate(0.0, (value, report) => (double) report.TimeTaken.Value/Samples.Count + value);
                    return new SecondsToMinSecConverter().Convert((int)average).ToString();
                }
                else
                {
                    // With no samples the text "0" is returned instead of a converted value.
                    return 0.ToString();
                }
            }
        }

        public IndividualStaffReportViewCollection Samples
        {
            get { return _samples; }
            set
            {
                // A new sample set refreshes the values computed from it and always rebuilds the
                // graph by day, whatever the toggle shows.
                if (!Equals(value, Samples))
                {
                    _samples = value;
                    RaisePropertyChanged(() => Samples);
                    RaisePropertyChanged(() => SearchSamplesCompleted);
                    RaisePropertyChanged(() => SearchSamplesAvgCountTime);
                    RaisePropertyChanged(() => DayMonthToggle);
                    LoadGraphDataByDay();
                }
            }
        }

        public IndividualStaffReportView SelectedSamples
        {
            get { return _selectedSamples; }
            set
            {
                if (!Equals(value, SelectedSamples))
                {
                    _selectedSamples = value;
                    RaisePropertyChanged(() => SelectedSamples);
                    // Raised again so that anything bound to the view command can re-check it once
                    // the selection changes.
                    RaisePropertyChanged(() => ViewSampleCommand);
                }
            }
        }

        public List<StaffGraphData> GraphValues
        {
            get { return _graphValues; }
            set
            {
                if (!Equals(value, GraphValues))
                {
                    _graphValues = value;
                    RaisePropertyChanged(() => GraphValues);
                }
            }
        }

        /// <summary>
        /// False groups the graph by day and true groups it by month; each change rebuilds
        /// GraphValues at once.
        /// </summary>
        public bool DayMonthToggle
        {
            get { return _dayMonthToggle; }
            set
            {
                if (!Equals(value, DayMonthToggle))
                {
                    _dayMonthToggle = value;
                    RaisePropertyChanged(() => DayMonthToggle);

                    if (!DayMonthToggle)
                    {
                        LoadGraphDataByDay();
                    }
                    else
                    {
                        LoadGraphDataByMonth();
                    }
                }
            }
        }

        #endregion

        #region -------private methods

        private void SearchSamples()
        {
            // Only one request can run at a time; the flag is cleared in the completion handler.
            if (IsSearching)
            {
                MessageBox.Show("Search in progress. " + Environment.NewLine + "Please wait.");
                return;
            }

            //get the dates to utc time
            var fromdate = DateFrom.Date.ToUniversalTime();
            var todate = DateTo.Date.ToUniversalTime();

            //move the sate to searching
            IsSearching = true;

            var wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            // The handler is attached to this client only for one request and is detached again in
            // the handler.
            wc.DownloadStringCompleted += wc_cliSamples_DownloadStringCompleted;
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/StaffReport/returnGeneralStaffSamplesByDateRange/?fromDate=" + fromdate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + "&toDate=" + todate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Runs when the download ends, whether it succeeded or failed. Assigning Samples triggers
        /// the summary and graph updates through its setter.
        /// </summary>
        private void wc_cliSamples_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            //finished downloading so unset the searching flag
            IsSearching = false;

            var wc = (WebClient) sender;
            wc.DownloadStringCompleted -= wc_cliSamples_DownloadStringCompleted;

            if (e.Error == null)
            {
                Samples = JsonConvert.DeserializeObject<IndividualStaffReportViewCollection>(e.Result);

                // Samples is left as the empty result, which sets the count to 0, and the file
                // name keeps its earlier value.
                if (Samples.Any() == false)
                {
                    MessageBox.Show("No completed samples found within that date range.");
                }
                else
                {
                    // For example, dates from 1 to 8 March of a year ending in 24 give "General
                    // Staff Stats 01Mar24-08Mar24"; the month part follows the current culture.
                    FileName = "General Staff Stats " + DateFrom.ToString("ddMMMyy") + "-" + DateTo.ToString("ddMMMyy");
                }
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private void LoadGraphDataByDay()
        {
            if (Samples == null)
            { return; }

            var newList = new List<StaffGraphData>();

            //we will group by days and count the samples
            foreach (var group in Samples.GroupBy((sample) => sample.Completed.Value.Date))
            {
                // Groups come in the order their first sample appears, and Insert(0) reverses that
                // order in the graph list.
                newList.Insert(0, new StaffGraphData()
                {
                    XAxis = group.Key.ToString("dd-MMM-yy"),
                    SampleCount = group.Count()
                });
            }

            GraphValues = newList;
        }

        private void LoadGraphDataByMonth()
        {
            if (Samples == null)
            { return; }

            var newList = new List<StaffGraphData>();

            //we will group by months and count the samples
            foreach (var group in Samples.GroupBy((sample) => sample.Completed.Value.Date.Month))
            {
                newList.Insert(0, new StaffGraphData()
                {
                    XAxis = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(group.Key),
                    SampleCount = group.Count()
                });
            }

            GraphValues = newList;
        }

        private void LoadDateRangeOptions()
        {
            var newValues = new List<SearchDateRange>();

            // The ids 1, 2 and 3 mark preset ranges, whose start date comes from FromDateFunction
            // applied to the current UTC time.
            newValues.Insert(0, new SearchDateRange()
            {
                SearchDateRangeID = 1,
                SearchDateRangeName = "Today",
                FromDateFunction = (d) => d.Date
            });

            newValues.Insert(1, new SearchDateRange()
            {
                SearchDateRangeID = 2,
                SearchDateRangeName = "Last Week",
                FromDateFunction = (d) => d.Date.AddDays(-7)
            });

            newValues.Insert(2, new SearchDateRange()
            {
                SearchDateRangeID = 3,
                SearchDateRangeName = "Last Month",
                FromDateFunction = (d) => d.Date.AddMonths(-1)
            });

            // The id -1 is the marker that CustomSelected and the SelectedDateRange setter check
            // for.
            newValues.Insert(3, new SearchDateRange()
            {
                SearchDateRangeID = -1,
                SearchDateRangeName = "Custom Range..."
            });

            SearchDates = newValues;
            // Selecting "Today" here runs the setter, so DateFrom becomes the start of the current
            // UTC day and DateTo the current UTC time.
            SelectedDateRange = newValues.First();
        }

        #endregion

        #region -------overloads

        /// <summary>
        /// Only the four command objects are released; the pending web client is disposed by its
        /// own completion handler.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if(disposing)
            {
                SearchSamplesCommand.Dispose();
                ExportDataCommand.Dispose();
                ViewResultsReportCommand.Dispose();
                ViewSampleCommand.Dispose();
            }
        }

        #endregion
    }
}
