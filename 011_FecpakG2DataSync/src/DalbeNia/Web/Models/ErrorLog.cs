using System;

namespace DalbeNia.Web.Models
{
    /// <summary>
    /// An error report posted to api/ErrorLog/Log; the local upload queue builds on it.
    /// </summary>
    public class ErrorLog
    {
        public int ProgramID { get; set; }
        public DateTime ErrorDate { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public string Version { get; set; }
    }
}
