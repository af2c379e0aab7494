/*
 * One log row: completion time, record ID, agent, user and user type. It also holds a non-nullable
 * DateTime with a separate TimeZone string.
 */
using System;

namespace NorvoVio.Models
{
    public class MicroiLogsView
    {
        public Nullable<DateTime> Completed { get; set; }

        public int ICDRecordID { get; set; }

        public string AgentName { get; set; }

        public string MicroiUser { get; set; }

        public string UserType { get; set; }

        public DateTime DateTime { get; set; }

        public string TimeZone { get; set; }
    }
}
