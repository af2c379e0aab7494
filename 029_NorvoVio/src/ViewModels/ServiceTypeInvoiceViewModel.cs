/*
 * Lets a WPF user pick a company, one of its service types, a date range and an invoiced filter,
 * fetch the matching invoice rows from a web API, and write them to a CSV file in the temp folder,
 * which is then opened. The constructor starts an asynchronous company download and selects a
 * default date range. Choosing a company starts a second download of that company's service types.
 * SearchCommand checks the selections, SearchSamples sends the query, and its completion handler
 * stores the rows and calls ExportReport, which writes the file through ExportDataAsCSV. The
 * shared IsExporting flag blocks a new search while a request is in flight, and each request uses
 * its own WebClient, which is unhooked and disposed in its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


using System.Linq.Expressions;
using NorvoVio.Models;

using System.Net;
using System.IO;
using RalreTra.ViewModels;
using Newtonsoft.Json;
using ObvoTia.Helpers;
using System.Reflection;
using RalreTra.Shared;
using System.Globalization;

namespace NorvoVio.ViewModels
{
    public class ServiceTypeInvoiceViewModel : ViewModelBase
    {
        #region "CTOR"
        /// <summary>
        /// Commands are created first so the bound button has a command at once. The company list
        /// arrives later, when its download completes. All = true makes "all invoices" the starting
        /// filter.
        /// </summary>
        public ServiceTypeInvoiceViewModel()
        {
            SetupCommands();
            LoadLookups();
            All = true;
        }

        private void LoadLookups()
        {
            LoadCompanies();
            LoadDateRangeOptions();
        }
        private void LoadDateRangeOptions()
        {
            List<SearchDateRange> dates = new List<SearchDateRange>();

            // The FromDateFunction receives the "to" instant and returns the start of the range.
            // It drops the time of day, then goes back one calendar month.
            dates.Insert(0, new SearchDateRange() { SearchDateRangeID = 1, SearchDateRangeName = "Last Month", FromDateFunction = new Func<DateTime, DateTime>(d => d.Date.AddMonths(-1)) });
            // ID -1 marks the custom entry. It has no FromDateFunction, and the SelectedDateRange
            // setter checks this ID so the function is never called for it.
            dates.Insert(1, new SearchDateRange() { SearchDateRangeID = -1, SearchDateRangeName = "Custom Range" });
            SearchDates = dates;

            var first = dates.First();
            // Assigning through the property, not the field, runs the setter, which fills DateFrom
            // and DateTo from "Last Month" before the view is shown.
            SelectedDateRange = first;



        }

        private void SetupCommands()
        {
            SearchCommand = new RelayCommand(SearchCommandExecute);
        }
        #endregion


        #region "Props"

        private bool _IsExporting;
        /// <summary>
        /// Set true when a search request is sent and back to false when its response has been
        /// handled. While true, SearchSamples refuses to start another request.
        /// </summary>
        public bool IsExporting
        {
            get
            {
                return _IsExporting;
            }
            set
            {
                if (value != IsExporting)
                {
                    _IsExporting = value;
                    RaisePropertyChanged(() => IsExporting);
                }
            }
        }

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
        /// In effect a search needs a selected company and a selected service type.
        /// </summary>
        private bool SearchCommandCanExecute()
        {
            return SelectedCompany != null && SelectedServiceType != null && SelectedCompany!=null && DateFrom!=null && DateTo!=null;
        }

        /// <summary>
        /// When the check fails, only the first missing selection is reported, with company checked
        /// before service type.
        /// </summary>
        private void SearchCommandExecute()
        {
            if (SearchCommandCanExecute())
            {
                SearchSamples();
            }
            else
            {
                if(SelectedCompany ==null)
                {
                    MessageBox.Show("Please select a company");
                } else if (SelectedServiceType == null)
                {
                    MessageBox.Show("Please select a service type");
                }
                 
            }
        }


        private List<SearchDateRange> _searchDates;
        public List<SearchDateRange> SearchDates
        {
            get
            {
                return _searchDates;
            }
            set
            {
                if (!Object.Equals(value, SearchDates))
                {
                    _searchDates = value;
                    RaisePropertyChanged(() => SearchDates);
                }
            }
        }

        private SearchDateRange _dateRange;
        public SearchDateRange DateRange
        {
            get
            {
                return _dateRange;
            }
            set
            {
                if (!Object.Equals(value, DateRange))
                {
                    _dateRange = value;
                    RaisePropertyChanged(() => DateRange);
                }
            }
        }

        /// <summary>
        /// True only for the "Custom Range" entry (ID -1). The view can use it to let the user edit
        /// the dates by hand.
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

        private SearchDateRange _selectedDateRange;
        /// <summary>
        /// For a preset range, both dates are recomputed from the current UTC time. For example,
        /// "Last Month" chosen at 10:30 UTC on the 15th gives DateTo at 10:30 on the 15th and
        /// DateFrom at 00:00 on the 15th of the previous month. Choosing "Custom Range" leaves
        /// whatever dates were already set.
        /// </summary>
        public SearchDateRange SelectedDateRange
        {
            get
            {
                return _selectedDateRange;
            }
            set
            {
                if (!Object.Equals(value, SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => SelectedDateRange);

                    if (SelectedDateRange.SearchDateRangeID != -1)
                    {
                        DateTime to = DateTime.UtcNow;
                        DateTime from = SelectedDateRange.FromDateFunction(to);
                        DateFrom = from;
                        DateTo = to;
                    }

                    // Raised after the dates change because CustomSelected is computed from
                    // SelectedDateRange and has no setter of its own.
                    RaisePropertyChanged(() => CustomSelected);
                }
            }
        }

        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get
            {
                return _dateFrom;
            }
            set
            {
                if (!Object.Equals(value, DateFrom))
                {
                    _dateFrom = value;
                    RaisePropertyChanged(() => DateFrom);


                }
            }
        }

        private DateTime _dateTo;
        public DateTime DateTo
        {
            get
            {
                return _dateTo;
            }
            set
            {
                if (!Object.Equals(value, DateTo))
                {
                    _dateTo = value;
                    RaisePropertyChanged(() => DateTo);


                }
            }
        }

        private ServiceTypeInvoiceViewCollection _ServiceTypeInvoiceViews;
        public ServiceTypeInvoiceViewCollection ServiceTypeInvoiceViews
        {
            get
            {
                return _ServiceTypeInvoiceViews;
            }
            set
            {
                if (!Object.Equals(value, ServiceTypeInvoiceViews))
                {
                    _ServiceTypeInvoiceViews = value;
                    RaisePropertyChanged(() => ServiceTypeInvoiceViews);


                }
            }
        }

        private ServiceTypeInvoiceView _ServiceTypeInvoiceView;
        public ServiceTypeInvoiceView ServiceTypeInvoiceView
        {
            get
            {
                return _ServiceTypeInvoiceView;
            }
            set
            {
                if (!Object.Equals(value, ServiceTypeInvoiceView))
                {
                    _ServiceTypeInvoiceView = value;
                    RaisePropertyChanged(() => ServiceTypeInvoiceView);


                }
            }
        }
        #endregion

        private CompanyCollection _Companies;
        public CompanyCollection Companies
        {
            get
            {
                return _Companies;
            }
            set
            {
                if (!Object.Equals(value, Companies))
                {
                    _Companies = value;
                    RaisePropertyChanged(() => Companies);


                }
            }
        }

        private Company _SelectedCompany;
        /// <summary>
        /// Each change of company starts a new service-type download. Setting it to null clears the
        /// service-type list instead.
        /// </summary>
        public Company SelectedCompany
        {
            get
            {
                return _SelectedCompany;
            }
            set
            {
                if (!Object.Equals(value, SelectedCompany))
                {
                    _SelectedCompany = value;
                    RaisePropertyChanged(() => SelectedCompany);
                    LoadCompanyServiceTypes();

                }
            }
        }


        private ServiceType _SelectedServiceType;
        public ServiceType SelectedServiceType
        {
            get
            {
                return _SelectedServiceType;
            }
            set
            {
                if (!Object.Equals(value, SelectedServiceType))
                {
                    _SelectedServiceType = value;
                    RaisePropertyChanged(() => SelectedServiceType);


                }
            }
        }

        private ServiceTypeCollection _companyServiceTypes;
        /// <summary>
        /// Also raises CompanyServiceTypesEnabled, which is computed from this list, so the
        /// service-type selector turns off when the list is null or empty.
        /// </summary>
        public ServiceTypeCollection CompanyServiceTypes
        {
            get
            {
                return _companyServiceTypes;
            }
            set
            {
                if (!Object.Equals(value, CompanyServiceTypes))
                {
                    _companyServiceTypes = value;
                    RaisePropertyChanged(() => CompanyServiceTypes);
                    RaisePropertyChanged(() => CompanyServiceTypesEnabled);
                }
            }
        }

        public bool CompanyServiceTypesEnabled
        {
            get
            {
                return CompanyServiceTypes != null && CompanyServiceTypes.Any();
            }
        }

        #region "Excel"
        /// <summary>
        /// Runs from the search completion handler once the rows are stored. An empty or null
        /// result only produces a message, and no file is written.
        /// </summary>
        private void ExportReport()
        {
            if (ServiceTypeInvoiceViews != null && ServiceTypeInvoiceViews.Count > 0)
            {
                // The file name joins company name, service name and the current local date (for
                // example "ddMMMyy" gives a day, a three-letter month and a two-digit year). It is
                // placed directly in the temp folder, because GetTempPath ends with a directory
                // separator.
                string title = SelectedCompany.CompanyName+SelectedServiceType.ServiceName + " ServiceTypeInvoice-" + DateTime.Now.ToString("ddMMMyy");
                var path = System.IO.Path.GetTempPath();
                title = $@"{path}{title}.csv";



                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
                // Any failure, whether opening the writer, writing the rows or starting the file,
                // lands in this catch and shows the same "file may be open" message.
                try
                {
                    using (var sw = new StreamWriter(title))
                    {
                        // ExportDataAsCSV disposes the writer itself, so the file is flushed and
                        // closed before Process.Start is handed its path.
                        ExportDataAsCSV(title, sw);
                        IsExporting = false;
                        System.Diagnostics.Process.Start(title);

                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Cannot export to file '" + title + "'" + Environment.NewLine + "The file may be open. Please close the file.");

                }



            }
            else
            {
                MessageBox.Show("No invoice data exists for the selected criteria", "No data to export");
            }
        }

        /// <summary>
        /// The column list comes from the runtime type of the first row, so
        /// Activator.CreateInstance needs that type to have a public parameterless constructor.
        /// Every header and value is wrapped in double quotes and followed by a comma, so each line
        /// ends with a trailing comma. For example, properties Name and Total give the header
        /// "NAME","TOTAL",
        /// </summary>
        private void ExportDataAsCSV(string title, StreamWriter sw)

        {
            if(ServiceTypeInvoiceViews==null || ServiceTypeInvoiceViews.Count==0)
            {
                MessageBox.Show("No samples were found");
                return;
            }
            var type = ServiceTypeInvoiceViews[0].GetType();

            string newLine = Environment.NewLine;

            using (sw)
            {

                var instance = Activator.CreateInstance(type);
                var props = instance.GetType().GetProperties();
                // The same props array drives both the header and every row, so columns stay
                // aligned whatever order GetProperties returns.
                foreach (PropertyInfo p in props)
                {
                    sw.Write("\"" + p.Name.ToUpper() + "\",");
                }
                sw.Write(newLine);

                foreach (ServiceTypeInvoiceView r in ServiceTypeInvoiceViews)
                {
                    foreach (PropertyInfo p in props)
                    {
                        
                        // Each row's property is looked up by name on that row's own type.
                        // Convert.ToString turns a null value into an empty string, so empty cells
                        // appear as "".
                        string data = Convert.ToString(r.GetType().GetProperty(p.Name).GetValue(r, null));
                        sw.Write("\"" + data + "\",");
                    }
                    
                    sw.Write(newLine);
                }



            }

        }


        #endregion

        #region "web"

        /// <summary>
        /// The request is asynchronous, and Companies stays null until the completion handler
        /// deserializes the response.
        /// </summary>
        private void LoadCompanies()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += companies_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/companies/"));
        }

        private void companies_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient client = (WebClient)sender;
            // Unhooking before disposing keeps the client from holding a reference to this view
            // model through its event.
            client.DownloadStringCompleted -= companies_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                string JSONstring = e.Result;
                // Assigning through the property raises change notification, so the bound company
                // list refreshes when the data arrives.
                Companies = Newtonsoft.Json.JsonConvert.DeserializeObject<CompanyCollection>(JSONstring);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            client.Dispose();
        }


        /// <summary>
        /// The company ID is sent as a query-string value. The response replaces
        /// CompanyServiceTypes when its own callback runs.
        /// </summary>
        private void LoadCompanyServiceTypes()
        {
            if (SelectedCompany == null)
            {
                CompanyServiceTypes = null;
                return;
            }
            
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += companyServiceTypes_wc_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/StaffReport/ServiceTypesByCompanyID/?companyId=" + SelectedCompany.CompanyID.ToString()));
        }

        private void companyServiceTypes_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {

            var client = (WebClient)sender;
            client.DownloadStringCompleted -= companyServiceTypes_wc_DownloadStringCompleted;
            if (e.Error == null)
            {


                string JSONstring = e.Result;

                var csc = JsonConvert.DeserializeObject<ServiceTypeCollection>(JSONstring);
                CompanyServiceTypes = csc;

            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            client.Dispose();
        }



        private bool _all;
        /// <summary>
        /// All, Invoiced and NotYetInvoiced act as a radio group. Setting one to true sets the
        /// other two to false. Setting one to false changes nothing else, so all three can end up
        /// false. For example, Invoiced = true runs All = false and NotYetInvoiced = false, and
        /// those false assignments do not cascade further.
        /// </summary>
        public bool All
        {
            get
            {
                return _all;
            }
            set
            {
                if (!Object.Equals(value, All))
                {
                    _all = value;
                    RaisePropertyChanged(() => All);

                    if(value==true)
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
            get
            {
                return _Invoiced;
            }
            set
            {
                if (!Object.Equals(value, Invoiced))
                {
                    _Invoiced = value;
                    RaisePropertyChanged(() => Invoiced);

                    if (value == true)
                    {
                        All = false;
                        NotYetInvoiced =false;
                    }
                }
            }
        }


        private bool _NotYetInvoiced;
        public bool NotYetInvoiced
        {
            get
            {
                return _NotYetInvoiced;
            }
            set
            {
                if (!Object.Equals(value, NotYetInvoiced))
                {
                    _NotYetInvoiced = value;
                    RaisePropertyChanged(() => NotYetInvoiced);

                    if (value == true)
                    {
                       
                        All = false;
                        Invoiced =false;
                    }
                }
            }
        }
        /// <summary>
        /// Refuses to start while a previous request is outstanding, because the results and export
        /// state are shared.
        /// </summary>
        private void SearchSamples()
        {
            if (IsExporting)
            {
                MessageBox.Show($"Save is progress. {Environment.NewLine}Please wait.");
                return;
            }

            // Only the date part of each value is kept, then it is converted to UTC. Values of Utc
            // kind, such as those set from a preset range, are unchanged by ToUniversalTime, while
            // Unspecified or Local values are treated as local time and shifted. A preset "to" of
            // 10:30 UTC is therefore sent as 00:00 of that day.
            DateTime fromUtc = DateFrom.Date.ToUniversalTime();
            DateTime toUtc = DateTo.Date.ToUniversalTime();

            // Set before the request starts, so a second click during the download is rejected by
            // the check above.
            IsExporting = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += LoadClientResultsReport_wc_DownloadStringCompleted;
            // Dates use the invariant "yyyy-MM-dd HH:mm" pattern. The three filter flags are
            // appended with bool.ToString, giving "True" or "False".
            wc.DownloadStringAsync(WebFactory.BuildUri("api/ServiceTypeInvoice/ServiceTypeInvoice/?companyId="+ SelectedCompany.CompanyID+"&servicetypeid="+SelectedServiceType.ServiceTypeID
                + "&from=" + fromUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                                                                     + "&to=" + toUtc.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) +
                                                                     "&all=" + All+ "&invoiced=" + Invoiced + "&notinvoiced=" + NotYetInvoiced));
        }
        /// <summary>
        /// On success the rows are stored and exported in this callback. IsExporting is cleared
        /// afterwards whether the request succeeded or failed, so a failed request does not block
        /// later searches.
        /// </summary>
        private void LoadClientResultsReport_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {


            string JSONstring;

            var client = (WebClient)sender;
            client.DownloadStringCompleted -= LoadClientResultsReport_wc_DownloadStringCompleted;
            if (e.Error == null)
            {
                JSONstring = e.Result;

                var results = Newtonsoft.Json.JsonConvert.DeserializeObject<ServiceTypeInvoiceViewCollection>(JSONstring);

                ServiceTypeInvoiceViews = results;
                ExportReport();


            }
            else
            {

                WebErrorHelper.ProcessWebError(e.Error);
            }
            IsExporting = false;
            client.Dispose();


        }
        #endregion



        /// <summary>
        /// Only the search command is released, and only when disposing is true.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (SearchCommand != null)
                {
                    SearchCommand.Dispose();

                }
            }


        }
    }
}
