/*
 * Loads, lists and saves notification messages through the shared web loader. Each public method
 * builds a path under "api/NotificationMessage/" and passes the caller's callbacks straight
 * through. Saving POSTs the message as JSON and expects the saved message back. In design mode the
 * overrides below replace the server: four sample messages with mixed active flags, plain and HTML
 * bodies, and a single HTML-bodied item.
 */
using System;
using System.Collections.Generic;
using NotificationMessageModule.Model;

namespace NotificationMessageModule.Data
{
    public class NotificationMessageLoader : DataLoaderBase<NotificationMessageLoader, NotificationMessage>
    {
        /// <summary>
        /// Gives the designer varied rows: an inactive message and bodies of increasing length, so
        /// trimming and markup rendering can both be seen.
        /// </summary>
        protected override IEnumerable<NotificationMessage> MockCollectionData()
        {
            return new List<NotificationMessage>()
            {
                new NotificationMessage() { Id = 1, Active = true, Subject = "Test Subject 1", Body = "Test Body 1" },
                new NotificationMessage() { Id = 2, Active = false, Subject = "Test Subject 2", Body = "Test Body 2 has a longer text" },
                new NotificationMessage() { Id = 3, Active = true, Subject = "Test Subject 3", Body = "Test Body 3 has a longer text that is over 50 characters long so will need to be trimmed to be sorter" },
                new NotificationMessage() { Id = 4, Active = true, Subject = "Test Subject 4", Body = "<html><body><b>Bold Text</b> FECPAK<sup>G2</sup><br/><p>Here is some text in a paragraph</p></body></html>" }
            };
        }

        protected override NotificationMessage MockItemData()
        {
            return new NotificationMessage()
            {
                Id = 1,
                Active = true,
                Subject = "Test Subject 1",
                Body = "<html><body><b>Bold Text</b> FECPAK<sup>G2</sup><br/><p>Here is some text in a paragraph</p><img src='http://www.sample-site.example/images/logos/Fecpak_Logo_Small.png'/></body></html>"
            };
        }

        /// <summary>
        /// The overloads without errorAction pass null, so on failure only WebErrorHelper sees the
        /// error and no callback runs.
        /// </summary>
        public static void LoadNotificationMessages(bool includeClientNotifications, int agentId, Action<IEnumerable<NotificationMessage>> resultAction)
        {
            LoadNotificationMessages(includeClientNotifications, agentId, resultAction, null);
        }

        public static void LoadNotificationMessages(bool includeClientNotifications, int agentId, Action<IEnumerable<NotificationMessage>> resultAction, Action errorAction)
        {
            // Both values go into the query string; true with agent 7 gives
            // "?includeClientNotifications=True&agentId=7".
            LoadDataRelative(string.Format("api/NotificationMessage/NotificationMessages/?includeClientNotifications={0}&agentId={1}", includeClientNotifications, agentId), resultAction, errorAction);
        }

        public static void LoadNotificationMessage(int messageId, Action<NotificationMessage> resultAction)
        {
            LoadNotificationMessage(messageId, resultAction, null);
        }

        public static void LoadNotificationMessage(int messageId, Action<NotificationMessage> resultAction, Action errorAction)
        {
            // The message id is part of the path, so id 5 requests ".../NotificationMessage/5".
            LoadDataRelative(string.Format("api/NotificationMessage/NotificationMessage/{0}", messageId), resultAction, errorAction);
        }

        public static void SaveNotificationMessage(NotificationMessage message, Action<NotificationMessage> resultAction)
        {
            SaveNotificationMessage(message, resultAction, null);
        }

        public static void SaveNotificationMessage(NotificationMessage message, Action<NotificationMessage> resultAction, Action errorAction)
        {
            // Both the upload and the response type are NotificationMessage. In design mode the
            // same object is handed back to resultAction unchanged.
            UploadDataRelative<NotificationMessage, NotificationMessage>("api/NotificationMessage/SaveNotificationMessage", message, resultAction, errorAction);
        }
    }
}
