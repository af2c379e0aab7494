/*
 * Fetches the recipients of a notification schedule, as a list by schedule id or singly by
 * recipient id. It overrides only the mock list: three rows for a client, an email address and an
 * unsubscribed email. A single-item load in design mode therefore uses the base reflection mock,
 * which has Id 1, Email "Item 1 text", random flags and null ClientId and StaffId.
 */
using System.Collections.Generic;
using NotificationMessageModule.Model;
using System;

namespace NotificationMessageModule.Data
{
    public class NotificationMessageRecipientViewLoader : DataLoaderBase<NotificationMessageRecipientViewLoader, NotificationMessageRecipientView>
    {
        protected override IEnumerable<NotificationMessageRecipientView> MockCollectionData()
        {
            return new List<NotificationMessageRecipientView>()
            {
                new NotificationMessageRecipientView() { Id = 1, Email = "Client@b.com", IsClient = true },
                new NotificationMessageRecipientView() { Id = 4, Email = "Email@b.com", IsEmail = true },
                new NotificationMessageRecipientView() { Id = 4, Email = "Unsubscribed@b.com", IsEmail = true, Unsubscribed = true }
            };
        }

        public static void LoadNotificationMessageRecipientViews(int scheduleId, Action<IEnumerable<NotificationMessageRecipientView>> resultAction)
        {
            LoadNotificationMessageRecipientViews(scheduleId, resultAction, null);
        }

        public static void LoadNotificationMessageRecipientViews(int scheduleId, Action<IEnumerable<NotificationMessageRecipientView>> resultAction, Action errorAction)
        {
            // The schedule id goes in as the "scheduleid" query value, so schedule 3 requests
            // "...RecipientViews?scheduleid=3".
            LoadDataRelative(string.Format("api/NotificationMessage/NotificationMessageRecipientViews?scheduleid={0}", scheduleId), resultAction, errorAction);
        }

        public static void LoadNotificationMessageRecipientView(int recipientId, Action<NotificationMessageRecipientView> resultAction)
        {
            LoadNotificationMessageRecipientView(recipientId, resultAction, null);
        }

        public static void LoadNotificationMessageRecipientView(int recipientId, Action<NotificationMessageRecipientView> resultAction, Action errorAction)
        {
            LoadDataRelative(string.Format("api/NotificationMessage/NotificationMessageRecipientView/{0}", recipientId), resultAction, errorAction);
        }
    }
}
