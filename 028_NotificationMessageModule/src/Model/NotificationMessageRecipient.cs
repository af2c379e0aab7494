/*
 * Recipient of a schedule, identified by email or by one optional client, staff or rep id.
 */
namespace NotificationMessageModule.Model
{
    public class NotificationMessageRecipient
    {
        public int Id { get; set; }

        public int ScheduleId { get; set; }

        public string Email { get; set; }

        public int? StaffId { get; set; }

        public int? ClientId { get; set; }

        public int? RepId { get; set; }
    }
}
