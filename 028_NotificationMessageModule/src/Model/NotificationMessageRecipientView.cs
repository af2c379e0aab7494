/*
 * Read-only recipient row with flags for its kind, the unsubscribed state and optional client and
 * staff ids.
 */
namespace NotificationMessageModule.Model
{
    public class NotificationMessageRecipientView
    {
        public int Id { get; set; }

        public string Email { get; set; }

        public bool IsClient { get; set; }

        public bool IsStaff { get; set; }

        public bool IsRep { get; set; }

        public bool IsEmail { get; set; }

        public bool Unsubscribed { get; set; }

        public int? ClientId { get; set; }

        public int? StaffId { get; set; }
    }
}
