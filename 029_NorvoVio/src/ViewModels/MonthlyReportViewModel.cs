/*
 * Builds a monthly report for one company and service type and writes it to a CSV file. Companies
 * load on construction; picking a company loads its service types. The date range comes either
 * from a preset computed from the current UTC time or from dates the user enters. A search sends
 * company, service type, UTC date bounds and three invoice filters to a staff-report endpoint. The
 * reply fills MonthlyReportViews, which ExportReport writes to the temp folder and opens with the
 * shell. IsExporting stays set for the whole request and blocks a second search until the reply
 * has been handled.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Windows;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class MonthlyReportViewModel : ViewModelBase
    {
        #region Ctor
        public MonthlyReportViewModel()
        {
            SetupCommands();

            // Companies load asynchronously, while the date range options are filled at once, so
            // DateFrom and DateTo already hold preset values when the constructor returns.
            LoadLookups();

            // All starts true, so a first search covers every invoice state unless the user
            // changes the filter.
            All = true;
        }



        private void LoadLookups()
        {
            LoadCompanies();
            LoadSearchRangeOptionsandChoices();
        }

        private void LoadSearchRangeOptionsandChoices()
        {
            var list = new List<SearchDateRange>();
            // Last Month subtracts one calendar month from the date part. AddMonths clamps to the
            // end of shorter months, so the 31st becomes the 30th when the previous month has 30
            // days. Custom Range has ID -1 and no function; that ID is what CustomSelected and the
            // SelectedDateRange setter test for.
            list.Insert(0, new SearchDateRange() { SearchDateRangeID = 1, SearchDateRangeName = "Last Month", FromDateFunction = d => d.Date.AddMonths(-1) });
            list.Insert(1, new SearchDateRange() { SearchDateRangeID = -1, SearchDateRangeName = "Custom Range" });
            SearchDates = list;

            // Assigning the first entry runs the setter, which fills the dates. With UTC now on
            // the 15th of a month, DateFrom becomes midnight on the 15th of the previous month,
            // and DateTo becomes the 14th of this month at the current time of day.
            SelectedDateRange = list.First();
        }


        #endregion
        #region Commands
        private void SetupCommands()
        {
            SearchCommand = new RelayCommand(SearchCommandExecute);
        }

        #endregion

        #region Savign - Exporting spreadsheet

        #region Saving Bool

        /// <summary>
        /// Set from the moment a search request starts until its reply has been exported or its
        /// error reported; SearchSamples refuses to start while it is true.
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

        #endregion
        #endregion
        #region Radio buttons - All, Invoiced, NotYetInvoiced
        
        /// <summary>
        /// The three flags act as one radio group: setting one true sets the other two false.
        /// Setting one false changes nothing else.
        /// </summary>
        private bool _all;
        public bool All
        {
            get { return _all; }
            set
            {
                if (!object.Equals(value, All))
                {
                    _all = value;
                    RaisePropertyChanged(() => All);

                    // The nested setters receive false, so they do not cascade back into this one.
                    if (value == true)
                    {
                        NotYetInvoiced = false;
                        Invoiced = false;
                    }
                }
            }
        }

        private bool _Invoiced;
        public bool Invoiced
        {
            get { return _Invoiced; }
            set
            {
                if (!object.Equals(value, Invoiced))
                {
                    _Invoiced = value;
                    RaisePropertyChanged(() => Invoiced);

                    if (value == true)
                    {
                        All = false;
                        NotYetInvoiced = false;
                    }
                }
            }
        }

        private bool _NotYetInvoiced;
        public bool NotYetInvoiced
        {
            get { return _NotYetInvoiced; }
            set
            {
                if (!object.Equals(value, NotYetInvoiced))
                {
                    _NotYetInvoiced = value;
                    RaisePropertyChanged(() => NotYetInvoiced);

                    if (value == true)
                    {
                        All = false;
                        Invoiced = false;
                    }
                }
            }
        }

        #endregion

        #region SearchCommand
        private RelayCommand _SearchCommand;
        public RelayCommand SearchCommand
        {
            get
            {
                return _SearchCommand;
            }
            set
            {
                _SearchCommand = value;
                RaisePropertyChanged(() => SearchCommand);
            }
        }

        /// <summary>
        /// A search needs both a company and a service type selected.
        /// </summary>
        private bool SearchCommandCanExecute()
        {

            if (SelectedCompany != null && SelectedServiceType != null)
            {
                if (SelectedCompany != null && DateFrom != null && DateTo != null)
                {
                     return true;
                }
            }

            return false;
        }

        private void SearchCommandExecute()
        {
            if (SearchCommandCanExecute())
            {
                SearchSamples();
            }
            else
            {
                // Only the first missing choice is reported, company before service type.
                if (SelectedCompany == null)
                {
                    MessageBox.Show("Please select a company");
                    return;
                }
                if (SelectedServiceType == null)
                {
                    MessageBox.Show("Please select a service type");
                    return;
                }
            }
        }



        #endregion

        #region Date Search Range



        #region SearchDate

        /// <summary>
        /// The preset and custom entries built in LoadSearchRangeOptionsandChoices.
        /// </summary>
        private List<SearchDateRange> _searchDates;
        public List<SearchDateRange> SearchDates
        {
            get { return _searchDates; }
            set
            {
                if (!object.Equals(value, SearchDates))
                {
                    _searchDates = value;
                    RaisePropertyChanged(() => SearchDates);
                }
            }
        }

        #endregion


        #region Date range
        private SearchDateRange _dateRange;
        public SearchDateRange DateRange
        {
            get { return _dateRange; }
            set
            {
                if (!object.Equals(value, DateRange))
                {
                    _dateRange = value;
                    RaisePropertyChanged(() => DateRange);
                }
            }
        }
        #endregion

        #region Selected Date range

        private SearchDateRange _selectedDateRange;
        /// <summary>
        /// Selected time range, pre-defined or custom
        /// </summary>
        public SearchDateRange SelectedDateRange
        {
            get { return _selectedDateRange; }
            set
            {
                if (!object.Equals(value, SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => SelectedDateRange);

                    // A preset recomputes both ends from the current UTC time every time it is
                    // chosen. Custom Range keeps the current DateFrom and DateTo for the user to
                    // edit.
                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        var utcNow = DateTime.UtcNow;
                        DateTime dtFrom = SelectedDateRange.FromDateFunction(utcNow);
                        DateFrom = dtFrom;
                        // DateTo is yesterday, the same bound that MaxDate gives, so a preset
                        // never reaches into today.
                        DateTo = utcNow.AddDays(-1);
                    }
                    // CustomSelected depends on the selection, so it is re-announced even when the
                    // preset branch is skipped.
                    RaisePropertyChanged(() => CustomSelected);
                }
            }
        }
        #endregion
        #region CustomSelected
        public bool CustomSelected
        {
            get
            {
                // True only for the Custom Range entry (ID -1); false when nothing is selected.
                if (SelectedDateRange != null)
                {
                    if (SelectedDateRange.SearchDateRangeID == -1)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
        }
        #endregion
        #region MaxDate
        public DateTime MaxDate
        {
            get
            {
                // Recomputed on each read: one day before the current UTC time, including the time
                // of day.
                return DateTime.UtcNow.AddDays(-1);
            }
        }
        #endregion
        #region DateFrom

        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (!object.Equals(value, DateFrom))
                {
                    _dateFrom = value;

                    RaisePropertyChanged(() => DateFrom);
                }
            }
        }

        #endregion

        #region DateTo

        private DateTime _dateTo;
        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                if (!object.Equals(value, DateTo))
                {
                    _dateTo = value;
                    RaisePropertyChanged(() => DateTo);
                }
            }
        }

        #endregion

        #endregion

        #region Monthly Report Views

        /// <summary>
        /// Replaced as a whole by each search reply; ExportReport reads it right after.
        /// </summary>
        private MonthlyReportViewCollection _MonthlyReportViews;
        public MonthlyReportViewCollection MonthlyReportViews
        {
            get { return _MonthlyReportViews; }
            set
            {
                if (!object.Equals(value, MonthlyReportViews))
                {
                    _MonthlyReportViews = value;
                    RaisePropertyChanged(() => MonthlyReportViews);
                }
            }
        }


        #endregion

        #region Monthly Report View

        private MonthlyReportView _MonthlyReportView;
        public MonthlyReportView MonthlyReportView
        {
            get { return _MonthlyReportView; }
            set
            {
                if (!object.Equals(value, MonthlyReportView))
                {
                    _MonthlyReportView = value;
                    RaisePropertyChanged(() => MonthlyReportView);
                }
            }
        }


        #endregion
        #region Companies

        private CompanyCollection _Companies;
        public CompanyCollection Companies
        {
            get { return _Companies; }
            set
            {
                if (!object.Equals(value, Companies))
                {
                    _Companies = value;
                    RaisePropertyChanged(() => Companies);
                }
            }
        }

        #endregion

        #region Selected Company

        private Company _SelectedCompany;
        public Company SelectedCompany
        {
            get { return _SelectedCompany; }
            set
            {
                // Changing company reloads its service types; setting it to null clears them
                // without a request.
                if (!object.Equals(value, SelectedCompany))
                {
                    _SelectedCompany = value;
                    RaisePropertyChanged(() => SelectedCompany);

                    LoadCompanyServiceTypes();
                }
            }
        }
        #endregion

        #region ServiceType
        private ServiceType _SelectedServiceType;
        public ServiceType SelectedServiceType
        {
            get { return _SelectedServiceType; }
            set
            {
                if (!object.Equals(value, SelectedServiceType))
                {
                    _SelectedServiceType = value;
                    RaisePropertyChanged(() => SelectedServiceType);
                }
            }
        }

        private ServiceTypeCollection _companyServiceTypes;
        public ServiceTypeCollection CompanyServiceTypes
        {
            get { return _companyServiceTypes; }
            set
            {
                if (!object.Equals(value, CompanyServiceTypes))
                {
                    _companyServiceTypes = value;
                    RaisePropertyChanged(() => CompanyServiceTypes);
                    // CompanyServiceTypesEnabled is derived from this list, so its change is
                    // announced here.
                    RaisePropertyChanged(() => CompanyServiceTypesEnabled);
                }
            }
        }

        public bool CompanyServiceTypesEnabled
        {
            get
            {
                // True only when the list exists and has at least one entry.
                return
                    CompanyServiceTypes != null && CompanyServiceTypes.Any();
            }
        }

        #endregion


        #region Save-Export


        // after receiving results from server, export report to the temp folder if there were results
        // from server
        private void ExportReport()
        {
                // Null and empty results both end in the same "No Tests" message; only a non-empty
                // result is written to a file.
                if (MonthlyReportViews != null)
                {
                  if (MonthlyReportViews.Count > 0)
                  {

                    var time = DateTime.Now;
                    // The name joins the company name and service name directly, then the local
                    // date as a two-digit day, abbreviated month name in the current culture and
                    // two-digit year.
                    var filename = SelectedCompany.CompanyName + SelectedServiceType.ServiceName + " MonthlyReport-" + time.ToString("ddMMMyy");
                    var path = Path.GetTempPath();
                    // Path.GetTempPath returns a path ending in a directory separator, so plain
                    // concatenation gives a full file path.
                    filename = path + filename + ".csv";

                     if (!System.IO.Directory.Exists(path))
                      {
                        System.IO.Directory.CreateDirectory(path);
                      }
                    // One catch covers creating the writer, writing the rows and launching the
                    // file, so every failure shows the same message.
                    try
                    {
                        using (StreamWriter sw = new StreamWriter(filename))
                        {
                            ExportDataAsCSV(filename, sw);
                            IsExporting = false;
                        }

                        // Passing a file path opens it with whatever program is associated with
                        // .csv files.
                        System.Diagnostics.Process.Start(filename);
                    }
                    catch (Exception)
                    {
                         MessageBox.Show("Cannot export to file '" + filename + "'" + Environment.NewLine + "The file may be open. Please close the file.");
                    }
                  }
                  else
                  {
                    MessageBox.Show("No Tests were submitted under the" + Environment.NewLine 
                        + SelectedCompany.CompanyName + " - " + SelectedServiceType.ServiceName 
                        + " between " + DateFrom.ToShortDateString() + " and " + DateTo.ToString());
                    return;
                  }
                }
                else
                {
                    MessageBox.Show("No Tests were submitted under the" + Environment.NewLine
                        + SelectedCompany.CompanyName + " - " + SelectedServiceType.ServiceName
                        + " between " + DateFrom.ToShortDateString() + " and " + DateTo.ToString());
                return;

                }
        }

        #region ExportFile
        /// <summary>
        /// This function will read samples from the MonthlyReportViews and write them as csv
        /// into the given StreamWriter
        /// </summary>
        private void ExportDataAsCSV(string title, StreamWriter sw)
        {
            // Guard for an empty result; ExportReport only calls this with at least one row.
            if (MonthlyReportViews == null || MonthlyReportViews.Count == 0)
            {
                MessageBox.Show("No samples were found");
                return;
            }

            // Columns come from the runtime type of the first row and are then read by name from
            // every row.
            Type sampleType = MonthlyReportViews[0].GetType();
            string newLine = Environment.NewLine;

            // this using statement will open and close the connection between the system and the file
            using (sw)
            {
                // write header to file
                PropertyInfo[] properties = Activator.CreateInstance(sampleType).GetType().GetProperties();

                // Header row: every public property name, upper-cased and quoted, each followed by
                // a comma, then a SERVICE TYPE column. Every row therefore ends with a trailing
                // comma before the line break.
                foreach (PropertyInfo p in properties)
                {
                    sw.Write("\"" + p.Name.ToUpper() + "\",");
                }

                sw.Write("\"SERVICE TYPE\",");
                sw.Write(newLine);

                //write each MonthlyReportView to the file currently opened (connected).

                foreach (MonthlyReportView sample in MonthlyReportViews)
                {
                    foreach (PropertyInfo p in properties)
                    {
                        // Convert.ToString gives the current-culture text of each value, and null
                        // values become empty strings.
                        string value = Convert.ToString(sample.GetType().GetProperty(p.Name).GetValue(sample, null));
                        // Recieved and Completed are parsed back from that text as UTC and written
                        // as local calendar dates. For example, 23:30 UTC in a zone two hours
                        // ahead becomes the next day's date.
                        if (String.Equals(p.Name, "Recieved"))
                        {
                            DateTime dt = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AssumeUniversal);
                            var localTime = dt.ToLocalTime();
                            value = localTime.ToString("yyyy-MM-dd");
                        }
                        else if(String.Equals(p.Name, "Completed"))
                        {
                            DateTime dt = DateTime.Parse(value, null, System.Globalization.DateTimeStyles.AssumeUniversal);

                            value = dt.ToLocalTime().ToString("yyyy-MM-dd");
                        }
                        sw.Write("\"" + value + "\",");
                    }

                    // The service type column repeats the current selection on every row rather
                    // than coming from the row data.
                    sw.Write("\"" + SelectedServiceType.ServiceName + "\",");

                    sw.Write(newLine);
                }
            }
        }
        #endregion
        #endregion

        #region Loading calls


        #region Companies

        /// <summary>
        /// Started from the constructor; the list arrives through the completion handler below.
        /// </summary>
        private void LoadCompanies()
        {
            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += companies_wc_DownloadStringCompleted;

            wc.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/companies/"));
        }

        private void companies_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            // Detached before Dispose so the finished client keeps no reference to this view
            // model.
            wc.DownloadStringCompleted -= companies_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                Companies = JsonConvert.DeserializeObject<CompanyCollection>(e.Result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion
        #region Service Type
        private void LoadCompanyServiceTypes()
        {

            // No company means no service types; the list is cleared without a request, which also
            // disables its control.
            if (SelectedCompany == null)
            {
                CompanyServiceTypes = null;
                return;
            }

            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += companyServiceTypes_wc_DownloadStringCompleted;

            // Each company change starts a new request, and the latest reply to arrive is the one
            // that stays in CompanyServiceTypes.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/ServiceTypesByCompanyID/?companyId=" + SelectedCompany.CompanyID));
        }

        private void companyServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= companyServiceTypes_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<ServiceTypeCollection>(e.Result);
                CompanyServiceTypes = result;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }
        #endregion

        #region Search date

        private void SearchSamples()
        {

            // Blocks a second request while the previous reply has not been handled yet.
            if (IsExporting == true)
            {
                MessageBox.Show("Save is progress. " + Environment.NewLine + "Please wait.");

                return;
            }

            // Only the date part is sent. ToUniversalTime leaves Utc values unchanged and treats
            // Local and Unspecified ones as local time. Preset dates, built from UtcNow, therefore
            // pass through as they are, while entered dates shift by the zone offset. In a zone
            // two hours ahead, a picked midnight becomes 22:00 of the day before.
            var localFrom = DateFrom.Date;
            DateTime utcFrom = localFrom.ToUniversalTime();
            var localTo = DateTo.Date;
            DateTime utcTo = localTo.ToUniversalTime();

            // Set only after the guard, so a refused search leaves the flag as it was.
            IsExporting = true;

            var wc = WebFactory.ReturnWebClient();

            wc.DownloadStringCompleted += LoadClientResultsReport_wc_DownloadStringCompleted;

            // Dates go out in invariant "yyyy-MM-dd HH:mm" form, and each filter flag as the text
            // True or False.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/returnMonthlyReport/?companyId="
                + SelectedCompany.CompanyID + "&servicetypeid=" + SelectedServiceType.ServiceTypeID
                + "&from=" + utcFrom.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                + "&to=" + utcTo.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                + "&all=" + All.ToString() + "&invoiced=" + Invoiced.ToString()
                + "&NotYetInvoiced=" + NotYetInvoiced.ToString()));
        }

        private void LoadClientResultsReport_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= LoadClientResultsReport_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                MonthlyReportViews = JsonConvert.DeserializeObject<MonthlyReportViewCollection>(e.Result);

                // Runs while IsExporting is still true, so a new search cannot replace
                // MonthlyReportViews during the export.
                ExportReport();
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            // Cleared on both the success and the error path, so a failed request does not block
            // later searches.
            IsExporting = false;

            wc.Dispose();
        }

        #endregion

        #endregion

        #region Dispose
        /// <summary>
        /// Sets the command to dispose its self so memory doesnt leak
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            // Releases the search command created in SetupCommands.
            if (disposing)
            {
                SearchCommand.Dispose();
            }
        }
        #endregion
    }
}
