/*
 * One log entry's summary, which builds its download link from a URL template.
 */
using System;

namespace DalbeNia.Web.Models
{
    public class LogSummary
    {
        public LogSummary(int id, DateTime? logDate, string logUrlPath, string note)
        {
            Id = id;
            LogDate = logDate;
            LogUrlPath = logUrlPath;
            Note = note;
        }

        public int Id { get; set; }
        public DateTime? LogDate { get; set; }
        public string Note { get; set; }
        public string LogUrlPath { get; set; }

        public string LogDownloadUrl()
        {
            // A blank template comes back unchanged; otherwise the {0} placeholder takes the Id,
            // e.g. "logs/{0}" with Id 7 gives "logs/7".
            if (string.IsNullOrWhiteSpace(LogUrlPath)) return LogUrlPath;
            return string.Format(LogUrlPath, Id);
        }
    }
}
