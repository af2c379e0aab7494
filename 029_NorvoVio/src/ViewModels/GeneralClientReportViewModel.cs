/*
 * Builds a cross-client report of completed samples for a chosen date range, then shows it as
 * totals and graphs and exports it. The constructor creates the commands and loads the date-range
 * presets, and choosing a preset fills DateFrom and DateTo. The search command starts an
 * asynchronous web request, and its completion handler assigns Samples, which refreshes the totals
 * and the graphs, and then SampleCounts, the summary and a default FileName. The export command
 * writes Samples to an .xlsx file, with per-particle columns taken from SampleCounts, or to a .csv
 * file. The IsSearching and IsExporting flags make a repeated command show a wait message instead
 * of starting again.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using NorvoVio.ClientWindows;
using NorvoVio.Models;
using NorvoVio.TestSubmissionWindows;
using NorvoVio.ViewModels;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class GeneralClientReportViewModel : ViewModelBase
    {
        #region Properties

        /// <summary>
        /// Shared by ExportDataCommandExecute and ViewResultsReportCommandExecute, so a running
        /// export blocks the results window and an open results window blocks an export.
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
        /// Set just before the download starts and cleared first thing in the completion handler,
        /// so a second search while a request is in flight only shows a wait message.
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
        /// <summary>
        /// SetupCommands gives RelayCommand only the execute delegate, so each CanExecute check
        /// runs inside its Execute method, which shows a message instead of disabling the button.
        /// </summary>
        private bool ViewSampleCommandCanExecute()
        {
            return SelectedSamples != null;
        }
        private void ViewSampleCommandExecute()
        {
            if (ViewSampleCommandCanExecute())
            {
                // ShowDialog is modal, so this command does not return until the sample window
                // closes.
                var win = new EditSampleWindow(true);
                win.LoadExistingSample(SelectedSamples.SampleID);
                win.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a sample to view.");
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
        /// <summary>
        /// An empty collection still passes. The CSV path then writes an empty file, and the xlsx
        /// path writes the header row only.
        /// </summary>
        private bool ExportDataCommandCanExecute()
        {
            return Samples != null;
        }
        private void ExportDataCommandExecute()
        {
            if (ExportDataCommandCanExecute())
            {
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine
                    + "Please wait.");
                    return;
                }
                // The flag is raised before the save dialog opens, so every exit path below has to
                // clear it, including a cancelled dialog.
                IsExporting = true;
                var dialog = new SaveFileDialog();
                dialog.FileName = FileName;
                dialog.Filter = "Excel documents (.xlsx)|*.Xlsx|Comma Seperated Values (.csv)|*.csv";
                // ShowDialog returns a nullable bool, and comparing with true sends both false and
                // null to the else branch.
                if (dialog.ShowDialog() == true )
                {
                    // FilterIndex is 1-based and follows the order in the Filter string: 1 is
                    // .xlsx and 2 is .csv.
                    // One catch serves both formats: a failed write clears the flag and says why.
                    try
                    {
                        if (dialog.FilterIndex == 1)
                        {
                            ExportDataXlsx(dialog.FileName);
                            IsExporting = false;
                            // Process.Start with a file path opens the file in whatever
                            // application is associated with its extension.
                            System.Diagnostics.Process.Start(dialog.FileName);
                        }
                        else if (dialog.FilterIndex == 2)
                        {
                            // Opening the writer creates or truncates the file right away, even
                            // when ExportDataAsCSV then returns early because Samples is empty.
                            using (var sw = new System.IO.StreamWriter(dialog.FileName))
                            {
                                ExportDataAsCSV(dialog.FileName, sw);
                                IsExporting = false;
                                System.Diagnostics.Process.Start(dialog.FileName);
                            }
                        }
                    }
                    catch
                    {
                        IsExporting = false;
                        MessageBox.Show("Cannot export to file '" + dialog.FileName + "'" + Environment.NewLine
                            + "The file may be open. Please close the file if the file is open.");
                    }
                }
                else
                {
                    IsExporting = false;
                }
            }
            else
            {
                MessageBox.Show("There is no sample data to export.");
            }
        }
        /// <summary>
        /// Writes a header of quoted, upper-cased public property names taken from the runtime type
        /// of the first sample. Then each sample becomes one row of quoted property values. Every
        /// field is followed by a comma, so each line ends in a trailing comma: properties SampleID
        /// and EPG give "SAMPLEID","EPG", and then rows such as "123","450",.
        /// </summary>
        private void ExportDataAsCSV(String title, System.IO.StreamWriter sw)
        {

            if (Samples == null || Samples.Count == 0) { return; }
            Type objectType = Samples[0].GetType();
            string rowTerminator = Environment.NewLine;
            // Disposes the writer it was handed, so the caller cannot write to it after this call
            // returns.
            using (sw)
            {
                // Activator.CreateInstance needs a public parameterless constructor on the sample
                // type and throws otherwise, which the caller's catch reports.
                var propertyInfo = Activator.CreateInstance(objectType).GetType().GetProperties();
                foreach (var iterator in propertyInfo)
                {
                    sw.Write("\"" + iterator.Name.ToUpper() + "\",");
                }
                sw.Write(rowTerminator);
                foreach (var sample in Samples)
                {
                    foreach (var iterator in propertyInfo)
                    {
                        // Each value is looked up by name on the sample's own type.
                        // Convert.ToString turns a null value into an empty string, so a missing
                        // value gives "".
                        string value = Convert.ToString(sample.GetType().GetProperty(iterator.Name).GetValue(sample, null));
                        sw.Write("\"" + value + "\",");
                    }
                    sw.Write(rowTerminator);
                }
            }
        }
        /// <summary>
        /// Builds a one-sheet workbook: twelve fixed columns, then one per distinct EPG particle
        /// type and an "EPG" total, then the same for SPG, then Comments. For example, two EPG
        /// types and no SPG types give 12 + 2 + 1 + 1 = 16 columns, A to P.
        /// </summary>
        private void ExportDataXlsx(string filename)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(filename, SpreadsheetDocumentType.Workbook))
            {

                #region WorkArea DataAssignment

                

                // The workbook part holds the worksheet part, whose SheetData receives the rows.
                // The Sheets list that points at the worksheet is appended only after all rows are
                // saved.
                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();

                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet();
                SheetData csvReport = new SheetData();
                worksheetPart.Worksheet.AppendChild(csvReport);


                var header = new List<string>() { "Client", "Product", "Recieved", "Sample Completed", "Submission Completed", "Mob Name", "Individual Name", "Animal Type", "Sample Type Name", "SampleID", "LabID", "SIL Number" 
                };



                // These LINQ queries are deferred, so they run again at every enumeration,
                // including once per sample in the row loop. Distinct on the anonymous type
                // compares ID and name by value, giving one column per particle type in order of
                // first appearance. A type flagged for both EPG and SPG appears in both groups.
                var epgParticles = SampleCounts.Where(v => v.UsesEPG).Select(v => new {ParticleTypeID = v.ParticleTypeID, ParticleTypeFullName = v.ParticleTypeFullName }).Distinct();
                var spgParticles = SampleCounts.Where(v => v.UsesSPG).Select(v => new { ParticleTypeID = v.ParticleTypeID, ParticleTypeFullName = v.ParticleTypeFullName }).Distinct();
                
                foreach (var epgParticle in epgParticles)
                {
                    header.Add(epgParticle.ParticleTypeFullName);
                }
                if (epgParticles.Any())
                {
                    header.Add("EPG");
                }
                foreach (var spgParticle in spgParticles)
                {
                    header.Add(spgParticle.ParticleTypeFullName);
                }
                if (spgParticles.Any())
                {
                    header.Add("SPG");
                }
                header.Add("Comments");
                
                // Spreadsheet rows are 1-based: the header is row 1 and data starts at row 2.
                Row rr = CreateNewRow(1, header.ToArray());
                csvReport.AppendChild(rr);
                int newRow = 2;
                foreach (var sample in Samples)
                {
                    string silNumber = "N/A";
                    // A null SILNumber is written as "N/A".
                    if (sample.SILNumber != null)
                    {
                        silNumber = sample.SILNumber.ToString();
                    }
                    string sCompleted, tsCompleted;
                    if (sample.sCompleted != null)
                    {
                        // The stored ticks are relabelled as UTC whatever their Kind was, then
                        // converted to local time and formatted with the current culture. For
                        // example, 02:00 stored on a machine at UTC+10 prints as 12:00. A null
                        // date prints "Not Completed".
                        DateTime sComplete = (DateTime)sample.sCompleted;
                        sComplete = new DateTime(sComplete.Ticks, DateTimeKind.Utc);
                        sComplete = sComplete.ToLocalTime();
                        sCompleted = sComplete.ToString(); 
                    }
                    else
                    {
                        sCompleted = "Not Completed";
                    }
                    if (sample.tsCompleted != null)
                    {
                        DateTime tsComplete = (DateTime)sample.tsCompleted;
                        tsComplete = new DateTime(tsComplete.Ticks, DateTimeKind.Utc);
                        tsComplete = tsComplete.ToLocalTime();
                        tsCompleted = tsComplete.ToString(); 
                    }
                    else
                    {
                        tsCompleted = "Not Completed";
                    }
                    // Recieved is not nullable, so it always gets the same UTC-to-local conversion
                    // with no fallback text.
                    DateTime submissionDate = sample.Recieved;
                    submissionDate = new DateTime(submissionDate.Ticks, DateTimeKind.Utc);
                    submissionDate = submissionDate.ToLocalTime();
                    String submissionDateString = submissionDate.ToString();

                    
                    // These twelve values must stay in the same order as the first twelve header
                    // entries so that each cell lands under its own heading. A null IndividualName
                    // becomes an empty string.
                    var collection = new List<string>() {
                        sample.ClientName.ToString(),
                        sample.ProductName.ToString(),
                        submissionDateString,
                        sCompleted,
                        tsCompleted,
                        sample.MobName.ToString(),
                        sample.IndividualName ?? "",
                        sample.AnimalName.ToString(),
                        sample.SampleTypeName.ToString(),
                        sample.SampleID.ToString(),
                        sample.LabID.ToString(),
                        silNumber
                    };

                    // For each EPG column, this looks for the count row matching both this sample
                    // and that particle type. It uses the first match if there are several and a
                    // blank cell if there is none, so every row has exactly as many cells as the
                    // header.
                    foreach (var epgParticle in epgParticles)
                    {
                        var epgSampleCount = SampleCounts.Where(v => v.SampleID == sample.SampleID && v.ParticleTypeID == epgParticle.ParticleTypeID);
                        if (epgSampleCount.Any())
                        {
                            collection.Add(epgSampleCount.First().ParticleCount.ToString());
                        }
                        else
                        {
                            collection.Add("");
                        }
                    }
                    // The EPG total cell is added under the same condition as its header, so the
                    // columns stay aligned.
                    if (epgParticles.Any())
                    {
                        collection.Add(sample.EPG.ToString());
                    }
                    foreach (var spgParticle in spgParticles)
                    {
                        var spgSampleCount = SampleCounts.Where(v => v.SampleID == sample.SampleID && v.ParticleTypeID == spgParticle.ParticleTypeID);
                        if (spgSampleCount.Any())
                        {
                            collection.Add(spgSampleCount.First().ParticleCount.ToString());
                        }
                        else
                        {
                            collection.Add("");
                        }
                    }
                    if (spgParticles.Any())
                    {
                        collection.Add(sample.SPG.ToString());
                    }
                    // Comments is always the last column, with null written as an empty string.
                    collection.Add(sample.Comments ?? "");
                    
                    Row r = CreateNewRow(newRow, collection.ToArray());

                    csvReport.AppendChild(r);

                    newRow++;
                }

                // The worksheet is saved before the workbook, which then gets its Sheets list and
                // sheet entry.
                worksheetPart.Worksheet.Save();
                workbookPart.Workbook.AppendChild(new Sheets());
                // The Sheet entry links to the worksheet part through its relationship id, and
                // Name is the text shown on the sheet tab.
                workbookPart.Workbook.GetFirstChild<Sheets>().AppendChild(new Sheet()
                {
                    Id = workbookPart.GetIdOfPart(worksheetPart),
                    SheetId = 1,
                    Name = "General Client Data"
                });
                workbookPart.Workbook.Save();
                #endregion WorkArea DataAssignment

            }
        }
        /// <summary>
        /// Builds a row of inline-string cells, so no shared string table is needed. The column
        /// letters follow spreadsheet naming: index 0 is A, index 11 is L and index 26 is AA.
        /// </summary>
        private static Row CreateNewRow(int rowIndex, params string[] data)
        {
            // RowIndex is an unsigned value in the spreadsheet model, so the int is cast. The same
            // index is used in every cell reference below.
            Row row = new Row() { RowIndex = (UInt32)rowIndex };
            for (int i = 0; i < data.Length; i++)
            {
                string currentLetter = IndividualClientReportViewModel.ColumnLetters(i);
                Cell cell = new Cell()
                {
                    DataType = CellValues.InlineString,
                    CellReference = currentLetter + rowIndex.ToString()
                };
                // Each value sits in a Text element inside an InlineString element, which matches
                // the cell's InlineString data type.
                Text text = new Text { Text = data[i] };
                InlineString inL1 = new InlineString();
                inL1.AppendChild(text);
                cell.AppendChild(inL1);
                row.AppendChild(cell);
            }
            return row;
        }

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

        private bool SearchSamplesCommandCanExecute()
        {
            // This checks the preset list, which the constructor always fills, not whether a range
            // is selected, so after construction the check passes.
            return SearchDates != null;
        }
        private void SearchSamplesCommandExecute()
        {
            if (SearchSamplesCommandCanExecute())
            {
                SearchSamples();
            }
            else
            {
                MessageBox.Show("Please enter search dates.");
            }
        }

        private RelayCommand _ViewRecommendationCommand;
        public RelayCommand ViewRecommendationCommand
        {
            get { return _ViewRecommendationCommand; }
            set
            {
                _ViewRecommendationCommand = value;
                RaisePropertyChanged(() => ViewRecommendationCommand);
            }
        }
        private Boolean ViewRecommendationCommandCanExecute()
        {
            return SelectedSamples != null;
        }
        private void ViewRecommendationCommandExecute()
        {
            if (ViewRecommendationCommandCanExecute())
            {
                // The window is read-only and modal, and it loads the recommendations of the
                // selected sample by SampleID.
                var win = new ReadOnlyRecommendationsWindow();
                win.LoadSampleRecommendations(SelectedSamples.SampleID);
                win.ShowDialog();                
            }
            else
            {
                MessageBox.Show("Please select a sample in order to view decision supports.");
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
        /// The results window is given the sample's LabID, not its SampleID, and IsExporting stays
        /// true while it is open. The flag is cleared on the way out, even when no sample was
        /// selected. If an export was already running, the early return leaves that export's flag
        /// in place.
        /// </summary>
        private void ViewResultsReportCommandExecute()
        {
            if (ViewResultsReportCommandCanExecute())
            {
                if (IsExporting)
                {
                    MessageBox.Show("Exporting in progress. " + Environment.NewLine
                    + "Please wait.");
                    return;
                }
                IsExporting = true;
                var wn = new ExportResultsWindow(SelectedSamples.LabID);
                wn.ShowDialog();
            }
            else
            {
                MessageBox.Show("Please select a sample in order to export a results report.");
            }
            IsExporting = false;
        }

        private void LoadLookups()
        {            
            // The date-range presets are the only lookup data loaded here.
            LoadDateRangeOptions();
            }

        public StaffInformation StaffUser
        {
            // Reads the shared static staff record on every get and raises no change notification.
            get { return WebFactory.Staff; }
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
        /// True only when the selected range is the "Custom Range" entry with ID -1, and false when
        /// nothing is selected. It has no setter, so the SelectedDateRange setter raises its change
        /// notification.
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
                    return true;
                }
                return false;
            }
        }

        private SearchDateRange _selectedDateRange;
        public SearchDateRange SelectedDateRange
        {
            get { return _selectedDateRange; }
            set
            {
                if (!Equals(value, SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => SelectedDateRange);
                    // A preset range sets DateTo to the current UTC time and DateFrom to the
                    // preset's function applied to that time. For example, "Last Week" gives the
                    // UTC date minus seven days. The custom entry leaves both dates as they were
                    // so the user can edit them.
                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        // These values carry DateTimeKind.Utc, so the ToUniversalTime calls in
                        // SearchSamples leave them unchanged.
                        DateTime dt = DateTime.UtcNow;
                        DateTime result = SelectedDateRange.FromDateFunction(dt);
                        DateFrom = result;
                        DateTo = dt;
                    }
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
        /// The per-product totals below match ProductName against exact strings, so a product
        /// spelled any other way is counted only in this overall total.
        /// </summary>
        public int SearchSamplesCompleted
        {
            get
            {
                if (Samples != null)
                {
                    
                    return Samples.Count;
                }

                return 0;
            }
        }
        public int TPSSearchSamplesCompleted
        {
            get
            {
                if (Samples != null)
                {
                    return Samples.Where(v => v.ProductName == "TPS").ToList().Count;
                }

                return 0;
            }
        }
        public int DSSearchSamplesCompleted
        {
            get
            {
                if (Samples != null)
                {
                    return Samples.Where(v => v.ProductName == "DrenchSmart").ToList().Count;
                }

                return 0;
            }
        }

        public int BSRSearchSamplesCompleted
        {
            get
            {
                if (Samples != null)
                {
                    return Samples.Where(v => v.ProductName == "BSR").ToList().Count;
                }
                return 0;
            }
        }
        /// <summary>
        /// The getter returns null whenever Samples is null, even if an older dictionary is still
        /// stored in the field.
        /// </summary>
        private Dictionary<String, int> _summaryDataList;
        public Dictionary<String, int> SummaryDataList
        {
            get { if (Samples != null)
                {
                return _summaryDataList;
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (!Equals(value, SummaryDataList))
                {
                    _summaryDataList = value;
                    RaisePropertyChanged(() => SummaryDataList);
                }
            }
        }

        /// <summary>
        /// Groups the samples by ProductName and counts each group after Distinct, which uses the
        /// sample type's own equality. For example, three TPS samples and two BSR samples give
        /// {TPS: 3, BSR: 2}. With no samples it returns without replacing the current summary.
        /// </summary>
        private void LoadSummaryData()
        {
            Dictionary <string, int> summaryData = new Dictionary<string, int>();
            if (Samples == null) { return; }
            foreach (var item in Samples.GroupBy(sample => sample.ProductName))
            {
                var key = item.Key;
                summaryData.Add(key, item.Distinct().Count());
            }
            SummaryDataList = summaryData;
        }

        private IEnumerable<SampleParticleTypeCountResult> _sampleCounts;
        /// <summary>
        /// Read by ExportDataXlsx to build the particle columns. Its setter stores the value
        /// without raising a change notification.
        /// </summary>
        public IEnumerable<SampleParticleTypeCountResult> SampleCounts
        {
            get { return _sampleCounts; }
            set
            {
                if (!Equals(value, SampleCounts))
                {
                    _sampleCounts = value;

                }
            }
        }

        private IndividualClientReportViewCollection _samples;
        public IndividualClientReportViewCollection Samples
        {
            get { return _samples; }
            set
            {
                // Setting Samples refreshes the totals and the toggle binding and rebuilds the
                // selected EPG or SPG graph and the mob graph. Those rebuilds read only Samples,
                // not SampleCounts.
                if (!Equals(value, Samples))
                {
                    _samples = value;
                    RaisePropertyChanged(() => Samples);
                    RaisePropertyChanged(() => SearchSamplesCompleted);
                    RaisePropertyChanged(() => TPSSearchSamplesCompleted);
                    RaisePropertyChanged(() => DSSearchSamplesCompleted);
                    RaisePropertyChanged(() => BSRSearchSamplesCompleted);
                    RaisePropertyChanged(() => EpgSpgToggle);
                    if (EpgSpgToggle == false)
                    {
                        LoadEPGGraphData();
                    }
                    else
                    {
                        LoadSPGGraphData();
                    }
                    LoadMobGraphData();
                }
            }
        }

        private IndividualClientReportView _selectedSamples;
        /// <summary>
        /// Also raises ViewRecommendationCommand so that bindings on that command are refreshed
        /// when the selection changes.
        /// </summary>
        public IndividualClientReportView SelectedSamples
        {
            get { return _selectedSamples; }
            set
            {
                if (!Equals(value, SelectedSamples))
                {
                    _selectedSamples = value;
                    RaisePropertyChanged(() => SelectedSamples);
                    RaisePropertyChanged(() => ViewRecommendationCommand);
                }
            }
        }


        private Client _Client;
        public Client Client
        {
            get { return _Client; }
            set
            {
                if (!Equals(value, Client))
                {
                    _Client = value;
                    RaisePropertyChanged(() => Client);
                }
            }
        }

        private List<ClientSearchData> _graphValues;

        public List<ClientSearchData> GraphValues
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
        private bool _epgSpgToggle;

        /// <summary>
        /// False shows the EPG graph and true shows the SPG graph. Both loaders write GraphValues,
        /// so only one kind is shown at a time.
        /// </summary>
        public bool EpgSpgToggle
        {
            get { return _epgSpgToggle; }
            set
            {
                if (!Equals(value, EpgSpgToggle))
                {
                    _epgSpgToggle = value;
                    RaisePropertyChanged(() => EpgSpgToggle);
                    if (EpgSpgToggle == false)
                    {
                        LoadEPGGraphData();
                    }
                    else
                    {
                        LoadSPGGraphData();
                    }
                    
                }
            }
        }

        private List<ClientMobGraphData> _seriesList;

        /// <summary>
        /// Holds one series per mob, built by LoadMobGraphData each time Samples changes.
        /// </summary>
        public List<ClientMobGraphData> SeriesList
        {
            get { return _seriesList; }
            set
            {
                if (!Equals(value, SeriesList))
                {
                    _seriesList = value;
                    RaisePropertyChanged(() => SeriesList);
                }
            }
        }

        #endregion Properties

        #region Constructors
        public GeneralClientReportViewModel()
        {
            // Commands are created first. LoadLookups then selects the "Today" preset, whose
            // setter fills DateFrom and DateTo before any search can run.
            SetupCommands();
            LoadLookups();
        }

        private void SetupCommands()
        {
            SearchSamplesCommand = new RelayCommand(SearchSamplesCommandExecute);
            ExportDataCommand = new RelayCommand(ExportDataCommandExecute);
            ViewResultsReportCommand = new RelayCommand(ViewResultsReportCommandExecute);
            ViewRecommendationCommand = new RelayCommand(ViewRecommendationCommandExecute);
            ViewSampleCommand = new RelayCommand(ViewSampleCommandExecute);
        }

       

        #endregion Constructors

        #region Helper Methods

        /// <summary>
        /// Both bounds are cut to midnight with .Date and converted to UTC, then formatted with the
        /// invariant culture so the query string does not depend on locale. For example, a custom
        /// date at local midnight on a machine at UTC+10 is sent as 14:00 on the previous day.
        /// </summary>
        private void SearchSamples()
        {
            if (IsSearching)
            {
                MessageBox.Show("Search in progress. " + Environment.NewLine
                + "Please wait.");
                return;
            }
            DateTime searchFrom, searchTo;
            searchFrom = DateFrom.Date.ToUniversalTime();
            searchTo = DateTo.Date.ToUniversalTime();

            IsSearching = true;
            var wc = WebFactory.ReturnWebClient();

            // The handler is attached before the download starts so the completion event cannot be
            // missed, and the handler detaches itself.
            wc.DownloadStringCompleted += wc_cliSamples_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ClientStatistics/returnGeneralClientSamplesAndCountByDateRange/?fromDate=" + searchFrom.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + "&toDate=" + searchTo.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)));
        }



        /// <summary>
        /// WebClient raises this event on the synchronization context captured by
        /// DownloadStringAsync, so when the search starts from the UI thread the handler can set
        /// bound properties and show message boxes.
        /// </summary>
        private void wc_cliSamples_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The flag is cleared before the result is checked, so a new search is allowed after
            // an error as well as after success.
            IsSearching = false;
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_cliSamples_DownloadStringCompleted;
            if (e.Error == null)
            {
                ClientReportSampleCountResult sampleAndCountResult = JsonConvert.DeserializeObject<ClientReportSampleCountResult>(e.Result);
                Samples = sampleAndCountResult.ReportData;
                SampleCounts = sampleAndCountResult.Counts;

                // When the result is empty, the summary and FileName are not refreshed, so they
                // keep their values from the previous search.
                if (!Samples.Any())
                {
                    MessageBox.Show("No completed samples found.");
                }
                else
                {
                    LoadSummaryData();
                    // The name uses the displayed DateFrom and DateTo, not the UTC-shifted search
                    // bounds. Each date is formatted with the current culture as a two-digit day,
                    // an abbreviated month and a two-digit year.
                    FileName = "General Client Stats " + DateFrom.ToString("ddMMMyy") + "-" + DateTo.ToString("ddMMMyy");
                }

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            // The client is disposed only after the handler has finished reading the result.
            wc.Dispose();
        }
        private void LoadDateRangeOptions()
        {
            // Four choices: three presets with a function that computes the start date, and
            // "Custom Range" with ID -1 and no function. The SelectedDateRange setter calls the
            // function only when the ID is not -1.
            var searchDates = new List<SearchDateRange>();
            searchDates.Insert(0, new SearchDateRange() { SearchDateRangeID = 1, SearchDateRangeName = "Today", FromDateFunction = d => d.Date });
            searchDates.Insert(1, new SearchDateRange() { SearchDateRangeID = 2, SearchDateRangeName = "Last Week", FromDateFunction = d => d.Date.AddDays(-7) });
            searchDates.Insert(2, new SearchDateRange() { SearchDateRangeID = 3, SearchDateRangeName = "Last Month", FromDateFunction = d => d.Date.AddMonths(-1) });
            searchDates.Insert(3, new SearchDateRange() { SearchDateRangeID = -1, SearchDateRangeName = "Custom Range" });
            SearchDates = searchDates;
            // Going through the property setter runs the preset logic, so DateFrom and DateTo are
            // filled here.
            SelectedDateRange = searchDates.First();
        }
        /// <summary>
        /// Adds one point per sample with a non-null EPG, using SampleID on the X axis and EPG
        /// truncated to int as the count. Insert(0) reverses the order: samples 101 (EPG 200), 102
        /// (null) and 103 (EPG 50) give [103:50, 101:200].
        /// </summary>
        private void LoadEPGGraphData()
        {
            if (Samples == null) { return; }

            
                var graphValues = new List<ClientSearchData>();
                foreach (var sample in Samples)
                {
                    if ((sample.EPG != null))
                    {
                        graphValues.Insert(0,
                            new ClientSearchData
                            {
                                XAxis = sample.SampleID.ToString(),
                                SampleCount = (int)sample.EPG
                            });
                    }

                }

                GraphValues = graphValues;
            
        }

        private void LoadSPGGraphData()
        {
            if (Samples == null) { return; }


            var graphValues = new List<ClientSearchData>();
            foreach (var sample in Samples)
            {
                // Only mob-level samples are plotted, meaning those with no IndividualName. Each
                // gets one point labelled with its MobName, and as in the EPG graph the points end
                // up in reverse order.
                if ((sample.SPG != null) && String.IsNullOrEmpty(sample.IndividualName))
                {
                    graphValues.Insert(0,
                        new ClientSearchData
                        {
                            XAxis = sample.MobName,
                            SampleCount = sample.SPG
                        });
                }
            }

            GraphValues = graphValues;

        }

        /// <summary>
        /// Builds one series per mob from samples sorted by completion date. OrderBy puts null
        /// dates first, and GroupBy keeps that order within each mob. Only samples with an EPG
        /// become points, so a mob without any EPG still gets a series, but with an empty MobTotals
        /// list.
        /// </summary>
        private void LoadMobGraphData()
        {
            if (Samples == null) { return; }

            var serieses = new List<ClientMobGraphData>();
            foreach (var item in Samples.OrderBy(s => s.sCompleted).GroupBy(sample => sample.MobName))
            {
                var cmgd = new ClientMobGraphData();
                cmgd.MobName = item.Key;
                var data = new List<ClientMobData>();

                foreach (var sample in item)
                {
                    
                    var clientMobData = new ClientMobData();
                    // A sample with an EPG but no completion date still becomes a point, with Date
                    // and DateValue left at their defaults.
                    if (sample.sCompleted != null)
                    {
                        clientMobData.Date = ((DateTime)sample.sCompleted).ToString("dd-MMM-yy");
                        clientMobData.DateValue = (DateTime)sample.sCompleted;
                    }
                    if (sample.EPG != null)
                    {
                        clientMobData.SampleCount = (int)sample.EPG;
                        data.Add(clientMobData);
                    }
                }
                data.OrderBy(s => s.Date);

                cmgd.MobTotals = data;
                serieses.Add(cmgd);


            }
            SeriesList = serieses;
                
        }

        #endregion Helper Methods

        #region Disposal
        /// <summary>
        /// When disposing is true, the commands listed here are disposed.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                SearchSamplesCommand.Dispose();
                ExportDataCommand.Dispose();
                ViewResultsReportCommand.Dispose();
                ViewRecommendationCommand.Dispose();
            }
        }
        #endregion Disposal
    }
}
