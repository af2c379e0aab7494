/*
 * When a message is sent: start date, optional end date, repeat flags, last send time and active
 * state.
 */
using System;

namespace NotificationMessageModule.Model
{
    public class NotificationMessageSchedule
    {
        public int Id { get; set; }

        public int MessageId { get; set; }

        public DateTime ScheduleStartDate { get; set; }

        public DateTime? ScheduleEndDate { get; set; }

        public bool SendWeekly { get; set; }

        public bool SendMonthly { get; set; }

        public bool SendAnnually { get; set; }

        public DateTime? DateLastSent { get; set; }

        public bool Active { get; set; }
    }
}
