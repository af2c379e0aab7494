/*
 * Drives a report screen for one staff member. It loads that staff record and a list of date-range
 * presets, fetches the staff member's completed samples for the chosen range from a web API, and
 * exposes a count, an average time and graph points per day or per month. Setting Samples is the
 * hub: it re-raises the derived summary properties and rebuilds the graph data. Commands export
 * the samples to xlsx or csv, open the selected sample, or open a results window for its lab.
 * Searches need Staff loaded first, and IsSearching and IsExporting block overlapping work while
 * an operation runs.
 */
using System;
using System.Net;
using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Documents;
using Newtonsoft.Json;
using NorvoVio.Models;
using NorvoVio.Shared;
using NorvoVio.ClientWindows;
using NorvoVio.TestSubmissionWindows;
using System.Text;
using Microsoft.Win32;
using Syncfusion.Pdf;
using System.IO;
using System.Drawing.Imaging;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using RalreTra.ViewModels;
using RalreTra.Converters;
using RalreTra.Shared;
using ObvoTia.Helpers;

namespace NorvoVio.ViewModels
{
    public class IndividualStaffReportViewModel : RalreTra.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Builds the commands and the date presets. Selecting the first preset inside LoadLookups
        /// fills DateFrom and DateTo. Staff stays null here, so a search shows a message until
        /// Staff is set.
        /// </summary>
        public IndividualStaffReportViewModel()
        {
            SetupCommands();
            LoadLookups();
        }

        /// <summary>
        /// Chains to the default constructor so commands and presets exist before the staff request
        /// starts. Staff is only filled in later, when wc_staff_DownloadStringCompleted runs.
        /// </summary>
        public IndividualStaffReportViewModel(int staffId)
            : this()
        {
            LoadStaff(staffId);
        }

        #region setup
        
        /// <summary>
        /// RelayCommand gets only an execute action. Each Execute method runs its own CanExecute
        /// check and shows a message when that check fails.
        /// </summary>
        private void SetupCommands()
        {
            SearchSamplesCommand = new RelayCommand(SearchSamplesCommandExecute);
            ExportDataCommand = new RelayCommand(ExportDataCommandExecute);
            ViewResultsReportCommand = new RelayCommand(ViewResultsReportCommandExecute);
            ViewSampleCommand = new RelayCommand(ViewSampleCommandExecute);
        }

        /// <summary>
        /// Busy flag shared by the export command and the results-report command, so neither can
        /// start while the other holds it.
        /// </summary>
        private bool _IsExporting;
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

        /// <summary>
        /// Set before the async sample request and cleared in its completion handler, so a second
        /// search during a pending download only shows a message.
        /// </summary>
        private bool _IsSearching;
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
		
		#region commands

        private RelayCommand _SearchSamplesCommand;
        public RelayCommand SearchSamplesCommand
        {
            get { return _SearchSamplesCommand; }
            set
            {
                _SearchSamplesCommand = value;
                RaisePropertyChanged(() => SearchSamplesCommand);
            }
        }

        /// <summary>
        /// SearchDates is filled in the constructor, so this returns false only if the list is
        /// later set to null.
        /// </summary>
        private bool SearchSamplesCommandCanExecute()
        {
            return (SearchDates != null);
        }

        private void SearchSamplesCommandExecute()
        {
            if (SearchSamplesCommandCanExecute())
            {
                SearchSamples();
            }
            else
            {
                MessageBox.Show("Please enter search dates");
            }
        }

        private RelayCommand _ExportDataCommand;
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
            return (Samples != null);
        }

        /// <summary>
        /// The flow is: guard on Samples and IsExporting, ask for a file name, write xlsx or csv
        /// depending on the chosen filter, then open the file. The finally block clears IsExporting
        /// on every path, including exceptions.
        /// </summary>
        private void ExportDataCommandExecute()
        {
            if (ExportDataCommandCanExecute())
            {
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please wait.");
                }
                else
                {
                    IsExporting = true;

                    try
                    {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    // The suggested name is the staff name, a space, then both dates as ddMMMyy.
                    // When Staff is null the name starts with a space.
                    saveDialog.FileName = (Staff != null ? Staff.StaffName : "") + " " + DateFrom.ToString("ddMMMyy") + " - " + DateTo.ToString("ddMMMyy");
                    // FilterIndex is 1-based in the order listed here: 1 selects the xlsx branch
                    // below and 2 the csv branch.
                    saveDialog.Filter = "Excel documents (.xlsx)|*.Xlsx|Comma Seperated Values (.csv)|*.csv";

                    bool? dialogResult = saveDialog.ShowDialog();

                    // Cancelling the dialog returns false, or null, which GetValueOrDefault also
                    // treats as false, so nothing is written.
                    if (dialogResult.GetValueOrDefault())
                    {
                        if (saveDialog.FilterIndex == 1)
                        {
                            ExportDataXlsx(saveDialog.FileName);
                            IsExporting = false;
                            // Opens the saved file with whatever application the shell associates
                            // with its extension.
                            System.Diagnostics.Process.Start(saveDialog.FileName);
                        }
                        else if (saveDialog.FilterIndex == 2)
                        {
                            //csv
                            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(saveDialog.FileName))
                            {
                                // The StreamWriter opened above has already created or overwritten
                                // the file. Writing Samples through it is left to
                                // ExportCollectionAsCSV.
                                ExportDataAsCSV(saveDialog.FileName, sw);
                                IsExporting = false;
                                System.Diagnostics.Process.Start(saveDialog.FileName);
                            }
                        }
                    }
                    else
                    {
                        IsExporting = false;
                    }
                    }
                    finally
                    {
                        // Covers exceptions thrown while writing or opening the file. On the
                        // normal paths the flag has already been cleared earlier.
                        IsExporting = false;
                    }
                }
            }
            else
            {
                MessageBox.Show("No samples to export");
            }
        }

        /// <summary>
        /// The caller owns the writer and disposes it, so this method only writes rows into it.
        /// </summary>
        private void ExportDataAsCSV(string title, StreamWriter sw)
        {
            ExportCollectionAsCSV.WriteToFile(sw, Samples);
        }

        /// <summary>
        /// Builds a one-sheet workbook. The worksheet part and its SheetData are created first,
        /// then the rows are appended and the worksheet saved. Only after that is a Sheet entry
        /// added to the workbook, pointing at the worksheet by relationship id. Every cell is
        /// written as text.
        /// </summary>
        private void ExportDataXlsx(string filename)
        {
            // Create a spreadsheet document by supplying the filepath.  
            // By default, AutoSave = true, Editable = true, and Type = xlsx.  
            using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Create(filename, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                // Add a WorkbookPart to the document.  
                spreadsheetDocument.AddWorkbookPart();
                spreadsheetDocument.WorkbookPart.Workbook = new DocumentFormat.OpenXml.Spreadsheet.Workbook();

                // Add a WorksheetPart to the WorkbookPart.  
                spreadsheetDocument.WorkbookPart.AddNewPart<WorksheetPart>();
                spreadsheetDocument.WorkbookPart.WorksheetParts.First().Worksheet = new DocumentFormat.OpenXml.Spreadsheet.Worksheet();

                // Add Sheets to the Workbook.         
                DocumentFormat.OpenXml.Spreadsheet.SheetData sheetData = new DocumentFormat.OpenXml.Spreadsheet.SheetData();

                // Append a SheetData object to the Worksheet.  
                spreadsheetDocument.WorkbookPart.WorksheetParts.First().Worksheet.AppendChild(sheetData);

                // Setup header row
                string[] headerData = new string[] { "StaffID", "Date Completed", "Time Completed", "SampleID", "Animal", "MobName", "IndividualName", "ProductName", "TimeTaken", "Comments" };

                // Row 1 holds the ten header texts in columns A to J.
                Row newRow = CreateNewRow(1, headerData);

                sheetData.AppendChild(newRow);

                // Data rows start at 2 because row 1 is the header. rowNum must match the RowIndex
                // used in each cell reference.
                int rowNum = 2;
                // data rows.
                foreach (var s in Samples)
                {
                    // Completed and TimeTaken are read through .Value, so each sample needs both
                    // set; a missing text field gives an empty cell. "hh:mm tt" is 12-hour time,
                    // e.g. 02:05 PM.
                    string[] newData = new string[] { s.StaffID.ToString(), s.Completed.ToString(), s.Completed.Value.ToString("hh:mm tt"),
                        s.SampleID.ToString(), s.AnimalName + "", s.MobName + "", s.IndividualName + "", s.ProductName + "", new RalreTra.Converters.SecondsToMinSecConverter().Convert(s.TimeTaken.Value).ToString(), s.Comments + ""};

                    // Produces the next row, for example row 5 with cells A5 to J5.
                    newRow = CreateNewRow(rowNum, newData);

                    sheetData.AppendChild(newRow);

                    rowNum++;
                }

                // Save the new worksheet.  
                spreadsheetDocument.WorkbookPart.WorksheetParts.First().Worksheet.Save();
                // Create the Sheets object that will contain the WorkSheet  
                spreadsheetDocument.WorkbookPart.Workbook.AppendChild<Sheets>(new Sheets());

                // Add Sheets to the Sheets object.  
                spreadsheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>().AppendChild<Sheet>(new Sheet()
                {
                    Id = spreadsheetDocument.WorkbookPart.GetIdOfPart(spreadsheetDocument.WorkbookPart.WorksheetParts.First()),
                    SheetId = 1,
                    Name = "Sample Data"
                });

                // Save the new workbook.  
                spreadsheetDocument.WorkbookPart.Workbook.Save();
            }
        }

        /// <summary>
        /// Column letters come from char code 65 + c, so index 0 gives A and index 9 gives J. This
        /// yields valid single-letter references only for up to 26 values per row.
        /// </summary>
        private static DocumentFormat.OpenXml.Spreadsheet.Row CreateNewRow(int rowIndex, params string[] data)
        {
            // RowIndex and the number in every CellReference must agree; for rowIndex 3 the cells
            // are A3, B3 and so on.
            DocumentFormat.OpenXml.Spreadsheet.Row retVal = new DocumentFormat.OpenXml.Spreadsheet.Row() { RowIndex = (uint)rowIndex };

            for (int c = 0; c < data.Length; c++)
            {
                string colVal = Convert.ToChar(65 + c).ToString();

                // InlineString stores the text inside the cell itself, so the workbook needs no
                // shared-string table part.
                DocumentFormat.OpenXml.Spreadsheet.Cell headerCell =
                    new DocumentFormat.OpenXml.Spreadsheet.Cell()
                    {
                        DataType = DocumentFormat.OpenXml.Spreadsheet.CellValues.InlineString,
                        CellReference = colVal + rowIndex.ToString()
                    };
 
                DocumentFormat.OpenXml.Spreadsheet.Text timeText = new DocumentFormat.OpenXml.Spreadsheet.Text();  
                timeText.Text = data[c];  
  
                DocumentFormat.OpenXml.Spreadsheet.InlineString inlineString = new DocumentFormat.OpenXml.Spreadsheet.InlineString();  
  
                inlineString.AppendChild(timeText);  
  
                headerCell.AppendChild(inlineString);  
                retVal.AppendChild(headerCell); 
            }

            return retVal;
        }

        private RelayCommand _ViewSampleCommand;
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
                // Opens the window modally and loads the chosen sample by SampleID before showing
                // it.
                EditSampleWindow esw = new EditSampleWindow(true);

                esw.LoadExistingSample(SelectedSamples.SampleID);

                esw.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a sample to view");
            }
        }

        private RelayCommand _ViewResultsReportCommand;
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
        /// Reuses IsExporting so the results window cannot open while an export runs. ShowDialog
        /// blocks, so the flag stays set until the window closes.
        /// </summary>
        private void ViewResultsReportCommandExecute()
        {
            if (ViewResultsReportCommandCanExecute())
            {
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please wait.");
                    // Returns before the reset below, so the flag held by the running export is
                    // not cleared.
                    return;
                }
                else
                {
                    IsExporting = true;

                    ExportResultsWindow erw = new ExportResultsWindow(SelectedSamples.LabID);

                    erw.ShowDialog();
                }
            }
            else
            {
                MessageBox.Show("A sample must be selected in order to export a results report");
            }

            // Reached after the results window closes, or after the no-selection message.
            IsExporting = false;

        }

        #endregion

        #region properties

        /// <summary>
        /// Reads WebFactory.Staff on every access rather than keeping a copy.
        /// </summary>
        public DalbeNia.Web.Models.StaffInformation StaffUser
        {
            get
            {
                return WebFactory.Staff;
            }
        }

        private string _fileName;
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

        private Staff _staff;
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

        private List<SearchDateRange> _searchDates;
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

        private SearchDateRange _dateRange;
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
        /// True only when the selected preset has id -1, the custom range. No selection gives
        /// false.
        /// </summary>
        public bool CustomSelected
        {
            get
            {
                if (SelectedDateRange != null)
                {
                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        private SearchDateRange _selectedDateRange;
        /// <summary>
        /// The value must not be null, because its SearchDateRangeID is read right after
        /// assignment. Presets recompute both dates; the custom range (-1) keeps the current
        /// DateFrom and DateTo for the user to edit.
        /// </summary>
        public SearchDateRange SelectedDateRange
        {
            get { return _selectedDateRange; }
            set
            {
                if (!Equals(value, SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => SelectedDateRange);

                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        // With Last Week, DateFrom becomes midnight of the current UTC date minus
                        // 7 days. DateTo becomes the current UTC instant, including its time of
                        // day.
                        DateTime dt = DateTime.UtcNow;
                        DateTime dfrom = SelectedDateRange.FromDateFunction(dt);

                        DateFrom = dfrom;
                        DateTo = dt;
                    }
                    
                    // CustomSelected is derived from the selection, so bindings must be told it
                    // may have changed.
                    RaisePropertyChanged(() => CustomSelected);
                }
            }
        }

        private DateTime _dateFrom;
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

        private DateTime _dateTo;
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
        /// Returns 0 before any search has returned results.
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

        /// <summary>
        /// Adds each TimeTaken divided by the count, then truncates to whole seconds before
        /// formatting. For example, 60, 90 and 100 seconds give 20 + 30 + 33.33 = 83.33, which
        /// becomes 83. Every sample needs a TimeTaken value. A null or empty list gives "0".
        /// </summary>
        public string SearchSamplesAvgCountTime
        {
            get
            {
                if (Samples != null)
                {
                    if (Samples.Any())
                    {
                        double sec = 0;

                        foreach (IndividualStaffReportView s in Samples)
                        {
                            sec = sec + ((double)(s.TimeTaken.Value) / Samples.Count);
                        }

                        return new RalreTra.Converters.SecondsToMinSecConverter().Convert((int)sec).ToString();
                    }
                    else
                    {
                        return 0.ToString();
                    }
                }
                else
                {
                    return 0.ToString();
                }
            }
        }

        private IndividualStaffReportViewCollection _samples;
        /// <summary>
        /// Besides refreshing the count, the average and DayMonthToggle, the setter always rebuilds
        /// GraphValues by day. It does this whatever DayMonthToggle currently holds.
        /// </summary>
        public IndividualStaffReportViewCollection Samples
        {
            get { return _samples; }
            set
            {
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

        private IndividualStaffReportView _selectedSamples;
        public IndividualStaffReportView SelectedSamples
        {
            get { return _selectedSamples; }
            set
            {
                if (!Equals(value, SelectedSamples))
                {
                    _selectedSamples = value;
                    RaisePropertyChanged(() => SelectedSamples);
                    // Re-raising ViewSampleCommand tells bindings on that property to read it
                    // again after the selection changes.
                    RaisePropertyChanged(() => ViewSampleCommand);
                }
            }
        }

        private List<StaffGraphData> _graphValues;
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

        private bool _dayMonthToggle;
        /// <summary>
        /// False groups the graph by day and true by month. Changing the toggle rebuilds
        /// GraphValues immediately from the current Samples.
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
                    if(DayMonthToggle==false)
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

        #region methods

        /// <summary>
        /// Both dates are cut to midnight with .Date, so the range ends at the start of DateTo's
        /// day. ToUniversalTime leaves Utc values alone and shifts Local or Unspecified values by
        /// the local offset. Preset dates come from UtcNow, so they are not shifted.
        /// </summary>
        private void SearchSamples()
        {
            if (IsSearching)
            {
                MessageBox.Show("Search in progress. " + Environment.NewLine + "Please wait.");
            }
            else if (Staff == null)
            {
                MessageBox.Show("Staff details are not loaded.");
            }
            else
            {
                DateTime dateFrom;
                DateTime dateTo;

                dateFrom = DateFrom.Date;
                dateFrom = dateFrom.ToUniversalTime();

                dateTo = DateTo.Date;
                dateTo = dateTo.ToUniversalTime();

                IsSearching = true;

                WebClient wc_cliSamples = WebFactory.ReturnWebClient();
                wc_cliSamples.DownloadStringCompleted += wc_cliSamples_DownloadStringCompleted;
                // Dates are formatted with the invariant culture, so the query text does not
                // depend on the user's locale. The result arrives later in
                // wc_cliSamples_DownloadStringCompleted.
                wc_cliSamples.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/returnStaffSamplesByDateRange/?staffID=" + Staff.StaffID.ToString() + "&fromDate=" + dateFrom.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "&toDate=" + dateTo.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)));
            }
        }

        /// <summary>
        /// Clears IsSearching first, so a failed request still allows a new search. The handler
        /// then unsubscribes and disposes the client. On success, assigning Samples triggers the
        /// summary notifications and the graph rebuild.
        /// </summary>
        private void wc_cliSamples_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            IsSearching = false;

            using (WebClient wc_cliClientInformation = (WebClient)sender)
            {
                wc_cliClientInformation.DownloadStringCompleted -= wc_cliSamples_DownloadStringCompleted;

                if (e.Error == null)
                {
                    Samples = JsonConvert.DeserializeObject<IndividualStaffReportViewCollection>(e.Result);

                    if (!Samples.Any())
                    {
                        MessageBox.Show("No completed samples found within that date range.");
                    }
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
        }

        /// <summary>
        /// Groups samples by the calendar date of Completed, so every sample needs Completed set.
        /// Insert(0) places each new group first, so the final list is in reverse of the order each
        /// date first appears in Samples.
        /// </summary>
        private void LoadGraphDataByDay()
        {
            if (Samples != null)
            {
                List<StaffGraphData> libList = new List<StaffGraphData>();

                IEnumerable<IGrouping<DateTime,IndividualStaffReportView>> grouped = Samples.GroupBy(sample => sample.Completed.Value.Date);

                foreach (IGrouping<DateTime, IndividualStaffReportView> group in grouped)
                {
                    libList.Insert(0, new StaffGraphData { XAxis = group.Key.ToString("dd-MMM-yy"), SampleCount = group.Count() });
                }

                GraphValues = libList;
            }
        }

        /// <summary>
        /// Groups only by month number, so samples from the same month in different years fall into
        /// one bar. The label is the month name in the current culture.
        /// </summary>
        private void LoadGraphDataByMonth()
        {
            if (Samples != null)
            {
                List<StaffGraphData> libList = new List<StaffGraphData>();

                IEnumerable<IGrouping<int, IndividualStaffReportView>> grouped = Samples.GroupBy(sample => (sample.Completed.Value.Date).Month);

                foreach (IGrouping<int, IndividualStaffReportView> group in grouped)
                {
                    libList.Insert(0, new StaffGraphData { XAxis = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(group.Key), SampleCount = group.Count() });
                }

                GraphValues = libList;
            }
        }

        /// <summary>
        /// Builds four presets. Only the custom one, id -1, has no FromDateFunction, and the
        /// SelectedDateRange setter skips the date calculation for that id. Selecting the first
        /// preset at the end sets today's range.
        /// </summary>
        private void LoadDateRangeOptions()
        {
            List<SearchDateRange> dlist = new List<SearchDateRange>();

            // Today runs from midnight of the given date up to the moment passed in.
            dlist.Insert(0, new SearchDateRange { SearchDateRangeID = 1, SearchDateRangeName = "Today", FromDateFunction = (DateTime d) => d.Date });
            dlist.Insert(1, new SearchDateRange { SearchDateRangeID = 2, SearchDateRangeName = "Last Week", FromDateFunction = (DateTime d) => d.Date.AddDays(-7) });
            // AddMonths clamps to the end of a shorter month. For example, the 31st maps to the
            // last day of a previous month that has only 30 days.
            dlist.Insert(2, new SearchDateRange { SearchDateRangeID = 3, SearchDateRangeName = "Last Month", FromDateFunction = (DateTime d) => d.Date.AddMonths(-1) });
            dlist.Insert(3, new SearchDateRange { SearchDateRangeID = -1, SearchDateRangeName = "Custom Range" });

            SearchDates = dlist;
            SelectedDateRange = dlist.First();
        }

        /// <summary>
        /// Starts an async request. Staff stays null until wc_staff_DownloadStringCompleted assigns
        /// it.
        /// </summary>
        private void LoadStaff(int staffId)
        {
            WebClient wc_staff = WebFactory.ReturnWebClient();
            wc_staff.DownloadStringCompleted += wc_staff_DownloadStringCompleted;
            wc_staff.DownloadStringAsync(WebFactory.BuildUri("api/Staff/staff/?staffID=" + staffId.ToString()));
        }

        /// <summary>
        /// Unsubscribes and disposes the client. On success it sets Staff, which lets SearchSamples
        /// send its query.
        /// </summary>
        private void wc_staff_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            using (WebClient wc_cliClientInformation = (WebClient)sender)
            {
                wc_cliClientInformation.DownloadStringCompleted -= wc_staff_DownloadStringCompleted;

                if (e.Error == null)
                {
                    Staff = JsonConvert.DeserializeObject<Staff>(e.Result);
                }
                else
                {
                    WebErrorHelper.ProcessWebError(e.Error);
                }
            }
        }

        #endregion

        /// <summary>
        /// Disposes the four commands created by SetupCommands when the object is disposed
        /// explicitly.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                SearchSamplesCommand.Dispose();
                ExportDataCommand.Dispose();
                ViewResultsReportCommand.Dispose();
                ViewSampleCommand.Dispose();
            }
        }
    }
}
