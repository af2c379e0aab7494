/*
 * Backs a monthly report screen that picks a date range, fetches sample records for that range
 * from the web API and saves counts to a CSV file. Choosing a preset range fills DateFrom and
 * DateTo. Each command then reloads Samples synchronously from its endpoint, groups the records,
 * asks for a file name through a save dialog, writes the rows and opens the saved file. The
 * rejected-samples report counts per client, while the completed-samples report counts per agent
 * or per client depending on the ByAgent and ByClient flags, which clear each other. IsExporting
 * is a flag shared by both commands and checked before either opens a dialog.
 */
using FecpakG2DataSync.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using NorvoVio.Models;
using RalreTra.Shared;
using WebFactory = RalreTra.Shared.WebFactory;
using RalreTra.ViewModels;

namespace NorvoVio.ViewModels
{
    public class MiscMonthlyReportViewModel : ViewModelBase
    {
        private RelayCommand _RejectedSamplesCommand;
        private RelayCommand _SampleCountsCommand;

        /// <summary>
        /// The order matters here. LoadLookups selects the Last Month preset, which sets the dates
        /// before any command can run, and ByAgent = true then makes the per-agent layout the
        /// starting choice.
        /// </summary>
        public MiscMonthlyReportViewModel()
        {
            SetupCommands();
            LoadLookups();
            ByAgent = true;
        }

        private void SetupCommands()
        {
            RejectedSamplesCommand = new RelayCommand(RejectedSamplesCommandExecute);
            SampleCountsCommand = new RelayCommand(SampleCountsCommandExecute);
        }

        public RelayCommand RejectedSamplesCommand
        {
            get
            {
                return _RejectedSamplesCommand;
            }
            set
            {
                _RejectedSamplesCommand = value;
                RaisePropertyChanged(() => RejectedSamplesCommand);
            }
        }

        public RelayCommand SampleCountsCommand
        {
            get
            {
                return _SampleCountsCommand;
            }
            set
            {
                _SampleCountsCommand = value;
                RaisePropertyChanged(() => SampleCountsCommand);
            }
        }
        private bool _ByClient;
        public bool ByClient
        {
            get { return _ByClient; }
            set {
                // The equality guard stops the mutual updates with ByAgent from looping: setting
                // ByClient true sets ByAgent false, and ByAgent's setter, receiving false, leaves
                // ByClient alone. Setting either flag false does not turn the other on, so both
                // flags can be false at once.
                if (!Object.Equals(value, ByClient))
                {
                    _ByClient = value;
                    RaisePropertyChanged(() => ByClient);
                    if (value)
                    {
                        ByAgent = false;
                    }
                }
                }
        }

        private bool _ByAgent; 
        public bool ByAgent
        {
            get { return _ByAgent; }
            set {
                // Mirrors ByClient; see that setter for how the two flags exclude each other.
                if (!Object.Equals(value, ByAgent))
                {
                    _ByAgent = value;
                    RaisePropertyChanged(() => ByAgent);
                    if (value)
                    {
                        ByClient = false;
                    }
                }
                }
        }

        /// <summary>
        /// Set while a command has its save dialog open or is writing. A command started meanwhile
        /// shows a message and returns without exporting.
        /// </summary>
        private bool IsExporting;

        /// <summary>
        /// Fetches rejected samples, counts them per ClientID, and writes one row per client with
        /// name, email and count.
        /// </summary>
        private void RejectedSamplesCommandExecute()
        {
            LoadRejectedSamples();

            // count_list runs parallel to data_list: the count at index i belongs to the first
            // sample seen for that client. For samples from clients 5, 7 and 5, the lists end as
            // [sample for 5, sample for 7] and [2, 1].
            List<int> count_list = new List<int>();
            List<SampleData> data_list = new List<SampleData>();
            foreach (var s in Samples)
            {
                int index = data_list.FindIndex(t => t.ClientID == s.ClientID);
                            if (index >= 0)
                            {
                    count_list[index]++;
                }
                else
                {
                    data_list.Add(s);
                    count_list.Add(1);
                }
            }
            
            // This check comes after the fetch, so even a blocked export has already reloaded
            // Samples.
            if (IsExporting)
            {
                MessageBox.Show("Exporting in progress. " + Environment.NewLine + "Please Wait.");
                return;
            }

            IsExporting = true;

            var dlg = new SaveFileDialog();
            // Slashes in the short date are replaced with dashes because / cannot appear in a
            // Windows file name. The rest of the date text follows the current culture.
            dlg.FileName = "Samples with issues by client " + this.DateFrom.ToShortDateString().ToString().Replace("/", "-") + " through " + this.DateTo.ToShortDateString().ToString().Replace("/", "-");
            dlg.Filter = "Comma Seperated Values (.csv)|*.csv";
            

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                // The dialog offers a single CSV filter, so index 1 is that filter.
                if (dlg.FilterIndex == 1)
                {
                    try
            {
                        using (var sw = new StreamWriter(dlg.FileName))
                        {
                            var line = Environment.NewLine;
                    sw.Write(" Firstname , Lastname , Email ,Samples with issues");
                            sw.Write(line);

                            foreach (var v in data_list)
                            {
                                sw.Write(" " + v.Firstname + " , " + v.Lastname + " , " + v.ClientEmail + " ," +
                        count_list[data_list.IndexOf(v)]);
                                sw.Write(line);
                            }
                        }
                        // Passes the saved path to Process.Start so the system opens it in the
                        // program associated with .csv.
                        System.Diagnostics.Process.Start(dlg.FileName);
                    }
                    catch
                    {
                        // Any failure while writing or opening the file lands here, and the
                        // message assumes the file is held open by another program.
                        MessageBox.Show("Cannot export to file '" + dlg.FileName + "'" + Environment.NewLine + "The file may be open. Please close the file");
                    }


            }
            }
            // Cleared whether the dialog was cancelled or the write failed or succeeded, so the
            // next command can export.
            IsExporting = false;
        }

        /// <summary>
        /// Fetches completed samples and writes one of two layouts: per agent when ByAgent is true,
        /// otherwise per client when ByClient is true. With both flags false, no dialog is shown
        /// and nothing is written.
        /// </summary>
        private void SampleCountsCommandExecute()
        {
            LoadSamples();

            if (IsExporting)
            {
                MessageBox.Show("Exporting in propgress. " + Environment.NewLine + "Please Wait.");
                return;
            }

            IsExporting = true;
            var dlg = new SaveFileDialog();
            if (ByAgent)
            {
                dlg.FileName = "Completed samples by agent " + this.DateFrom.ToShortDateString().ToString().Replace("/", "-") + " through " + this.DateTo.ToShortDateString().ToString().Replace("/", "-");
                dlg.Filter = "Comma Seperated Values (.csv)|*.csv";

                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    if (dlg.FilterIndex == 1)
            {
                try
                {
                            var line = Environment.NewLine;

                            // Groups on AgentID and AgentName together, so one agent id carrying
                            // two different names produces two rows. Only the name and count are
                            // written.
                            var groupedByClient = from v in Samples
                                                  group v by new { v.AgentID, v.AgentName } into g
                                                  select new
                                                  {
                                                      AgentName = g.Key.AgentName,
                                                      Count = g.Count()
                                                  };

                            using (var sw = new StreamWriter(dlg.FileName))
                            {
                                sw.Write(" Agent , Completed Samples ");
                                sw.Write(line);

                                foreach (var v in groupedByClient)
                                {
                                    sw.Write(" " + v.AgentName + " , " + v.Count.ToString());
                                    sw.Write(line);
                                }
                            }
                            System.Diagnostics.Process.Start(dlg.FileName);
                        }
                        catch
                        {
                            MessageBox.Show("Cannot export to file '" + dlg.FileName + "'" + Environment.NewLine + "The file may be open. Please close the file");
                        }
                    }
                }
            }
            else if (ByClient)
            {
                dlg.FileName = "Completed samples by client " + this.DateFrom.ToShortDateString().ToString().Replace("/", "-") + " through " + this.DateTo.ToShortDateString().ToString().Replace("/", "-");
                dlg.Filter = "Comma Seperated Values (.csv)|*.csv";
                Nullable<bool> result = dlg.ShowDialog();
                if (result == true)
                {
                    if (dlg.FilterIndex == 1)
                    {
                        try
                        {

                            // The key holds every field that is written, so a client whose samples
                            // carry different agent names or emails appears on more than one row.
                            // For example, three samples for client 12, two under agent A and one
                            // under agent B, give two rows with counts 2 and 1.
                            var groupedByClient = from v in Samples
                                                  group v by new { v.ClientID, v.Firstname, v.Lastname, v.AgentName, v.ClientEmail} into g
                                                  select new
                                                  {
                                                      FirstName = g.Key.Firstname,
                                                      LastName = g.Key.Lastname,
                                                      AgentName = g.Key.AgentName,
                                                      ClientEmail = g.Key.ClientEmail,
                                                      Count = g.Count()
                                                  };


                            using (var sw = new StreamWriter(dlg.FileName))
                            {
                                var line = Environment.NewLine;
                                sw.Write(" Firstname , Lastname , Agent , Completed Samples , Email ");
                                sw.Write(line);

                                foreach (var v in groupedByClient)
                                {
                                    sw.Write(" " + v.FirstName + " ,  " + v.LastName + " , " + v.AgentName + " , " +
                                        v.Count.ToString() + " , " + v.ClientEmail + " ");
                                    sw.Write(line);
                                }
                            }

                            System.Diagnostics.Process.Start(dlg.FileName);
                        }
                        catch
                        {
                            MessageBox.Show("Cannot export to file '" + dlg.FileName + "'" + Environment.NewLine + "The file may be open. Please close the file");
                        }
                    }
                }
            }

            IsExporting = false;
        }

        
        
        private List<SampleData> _Samples;
        /// <summary>
        /// Holds whichever list the last command fetched. Each command reloads it before use, and
        /// no change notice is raised because only the commands read it.
        /// </summary>
        public List<SampleData> Samples
        {
            get
            {
                return _Samples;
            }
            set {
                _Samples = value;
            }
        }


        /// <summary>
        /// Both bounds are cut to midnight of their day, passed through ToUniversalTime, and
        /// written in invariant yyyy-MM-dd HH:mm form. For a DateTo at 14:30, the end value is
        /// built from 00:00 of that day. DownloadString blocks until the response arrives, so
        /// Samples is filled before the command continues.
        /// </summary>
        private void LoadSamples()
        {

            DateTime fromDate = this.DateFrom.Date.ToUniversalTime();
            DateTime toDate = this.DateTo.Date.ToUniversalTime();

            var fromTo = "";
            fromTo += "start=" + fromDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            fromTo += "&end=" + toDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

            //date filter
            var wc = WebFactory.ReturnWebClient();
            var result = wc.DownloadString(WebFactory.BuildUri("api/sample/returnSampleDataInDateRange/?" + fromTo));
            this.Samples = JsonConvert.DeserializeObject<List<SampleData>>(result);
            wc.Dispose();

        }

        /// <summary>
        /// Builds the range the same way as LoadSamples but calls the rejected-samples endpoint,
        /// and the result replaces Samples.
        /// </summary>
        private void LoadRejectedSamples()
        {

            DateTime fromDate = this.DateFrom.Date.ToUniversalTime();
            DateTime toDate = this.DateTo.Date.ToUniversalTime();

            var fromTo = "";
            fromTo += "start=" + fromDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
            fromTo += "&end=" + toDate.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

            var wc = WebFactory.ReturnWebClient();
            var result = wc.DownloadString(WebFactory.BuildUri("api/sample/returnRejectedSampleDataInDateRange/?" + fromTo));
            this.Samples = JsonConvert.DeserializeObject<List<SampleData>>(result);
            wc.Dispose();

        }

        /// <summary>
        /// Completion handler for an asynchronous WebClient download. It detaches itself, passes
        /// any error to WebErrorHelper, and disposes the client.
        /// </summary>
        private void sample_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= sample_wc_DownloadStringCompleted;

            if (e.Error != null)
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            wc.Dispose();
        }


        #region Lookups

        private void LoadLookups()
        {
            LoadDateRangeOptions();
        }

        #endregion

        #region Filter Properties

        private List<SearchDateRange> _searchDates;
        public List<SearchDateRange> SearchDates
        {
            get { return _searchDates; }
            set
            {
                if (!Object.Equals(value, this.SearchDates))
                {
                    _searchDates = value;
                    RaisePropertyChanged(() => this.SearchDates);
                }
            }
        }

        private SearchDateRange _dateRange;
        public SearchDateRange DateRange
        {
            get { return _dateRange; }
            set
            {
                if (!Object.Equals(value, this.DateRange))
                {
                    _dateRange = value;
                    RaisePropertyChanged(() => this.DateRange);
                }
            }
        }

        /// <summary>
        /// True only when the selected preset is the custom entry with id -1, and false when
        /// nothing is selected. The SelectedDateRange setter raises its change notice.
        /// </summary>
        public bool CustomSelected
        {
            get
            {
                if (this.SelectedDateRange != null)
                {
                    if (this.SelectedDateRange.SearchDateRangeID != -1)
                        return false;
                    else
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
                if (!Object.Equals(value, this.SelectedDateRange))
                {
                    _selectedDateRange = value;
                    RaisePropertyChanged(() => this.SelectedDateRange);
                    // A preset computes DateFrom from the current UTC time and sets DateTo to that
                    // same moment. The custom entry has no FromDateFunction, so it must skip this
                    // branch, which leaves the dates for the user to edit. For example, Last Week
                    // gives a DateFrom of midnight today minus 7 days.
                    if (this.SelectedDateRange.SearchDateRangeID != -1)
                    {
                        DateTime today = DateTime.UtcNow;
                        DateTime from = this.SelectedDateRange.FromDateFunction(today);
                        this.DateFrom = from;
                        this.DateTo = today;
                    }

                    RaisePropertyChanged(() => this.CustomSelected);
                }
            }
        }

        private DateTime _dateFrom;
        public DateTime DateFrom
        {
            get { return _dateFrom; }
            set
            {
                if (!Object.Equals(value, this.DateFrom))
                {
                    _dateFrom = value;
                    RaisePropertyChanged(() => this.DateFrom);
                }
            }
        }

        private DateTime _dateTo;
        public DateTime DateTo
        {
            get { return _dateTo; }
            set
            {
                if (!Object.Equals(value, this.DateTo))
                {
                    _dateTo = value;
                    RaisePropertyChanged(() => this.DateTo);
                }
            }
        }

        /// <summary>
        /// Builds the four presets; inserting at 0, 1, 2 and 3 into an empty list appends them in
        /// order. Selecting ranges[2] makes Last Month the starting range, so DateFrom becomes
        /// midnight on the same day one month earlier, with AddMonths clamping a 31st to the last
        /// day of a shorter month.
        /// </summary>
        private void LoadDateRangeOptions()
        {
            List<SearchDateRange> ranges = new List<SearchDateRange>();
            ranges.Insert(0, new SearchDateRange() { SearchDateRangeID = 1, SearchDateRangeName = "Today", FromDateFunction = (d => d.Date) });
            ranges.Insert(1, new SearchDateRange() { SearchDateRangeID = 2, SearchDateRangeName = "Last Week", FromDateFunction = (d => d.Date.AddDays(-7)) });
            ranges.Insert(2, new SearchDateRange() { SearchDateRangeID = 3, SearchDateRangeName = "Last Month", FromDateFunction = (d => d.Date.AddMonths(-1)) });
            ranges.Insert(3, new SearchDateRange() { SearchDateRangeID = -1, SearchDateRangeName = "Custom Range..." });
            this.SearchDates = ranges;
            this.SelectedDateRange = ranges[2];
        }
        #endregion



        /// <summary>
        /// Disposes the two commands created in SetupCommands.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                RejectedSamplesCommand.Dispose();
                SampleCountsCommand.Dispose();
            }
        }
    }
}
