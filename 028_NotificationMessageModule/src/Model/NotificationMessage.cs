/*
 * Notification message record with subject, body, active flag, owning agent and a client-setup
 * flag.
 */
namespace NotificationMessageModule.Model
{
    public class NotificationMessage
    {
        public int Id { get; set; }

        public bool Active { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool SetupByClient { get; set; }

        public int AgentId { get; set; }
    }
}
