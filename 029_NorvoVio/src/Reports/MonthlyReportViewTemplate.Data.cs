using System;
using NorvoVio.Models;

namespace NorvoVio.Reports
{
    /// <summary>
    /// The data the monthly report sheet is filled from: the samples of one company and service
    /// type between From and To.
    /// </summary>
    partial class MonthlyReportViewTemplate
    {
        private MonthlyReportViewCollection monthlyReportView = new MonthlyReportViewCollection();

        public Company Company { get; set; }

        public ServiceType ServiceType { get; set; }

        public DateTime From { get; set; }

        public DateTime To { get; set; }

        public int NumberOfSamples { get; set; }
    }
}
