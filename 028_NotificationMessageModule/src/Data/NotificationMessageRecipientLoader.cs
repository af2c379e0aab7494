/*
 * Wraps the NotificationMessage web API for schedule recipients as static calls on the shared
 * loader base. Each public method builds a relative API path, sometimes holding a schedule or
 * recipient id, and hands it with the caller's callbacks to an inherited load or upload helper.
 * Results come back through the result callback, not as a return value, so callers carry on inside
 * that callback. Every operation has a shorter overload that passes a null error callback. The
 * mock override supplies one fixed recipient for design-time use instead of calling the API.
 */
using System;
using System.Collections.Generic;
using NotificationMessageModule.Model;

namespace NotificationMessageModule.Data
{
    /// <summary>
    /// The base is given this loader as its own first type argument and recipients as the item
    /// type.
    /// </summary>
    public class NotificationMessageRecipientLoader : DataLoaderBase<NotificationMessageRecipientLoader, NotificationMessageRecipient>
    {
        /*************************************************
         * Provide mock-up data for design-time support
         *************************************************/
        #region MockCollection
        protected override IEnumerable<NotificationMessageRecipient> MockCollectionData ()
        {
            // One recipient tied to schedule 1 is enough for design-time lists to show a row
            // without a server.
            return new List<NotificationMessageRecipient>() { new NotificationMessageRecipient() { Id = 1, ScheduleId = 1, Email = "recipient@mail.example" } };
        }
        #endregion

        /********************************
         * Data loader-related methods
         ********************************/
        #region Loader methods
        public static void LoadNotificationMessageRecipients (int scheduleId, Action <IEnumerable<NotificationMessageRecipient>> resultAction)
        {
            // Passes null for errorAction, so failures get no error callback from this overload.
            LoadNotificationMessageRecipients(scheduleId, resultAction, null);
        }

        public static void LoadNotificationMessageRecipients (int scheduleId, Action <IEnumerable<NotificationMessageRecipient>> resultAction, Action errorAction)
        {
            // The schedule id goes into the query string, so scheduleId 7 requests
            // api/NotificationMessage/NotificationMessageRecipients?scheduleid=7. The result
            // callback receives the returned collection.
            LoadDataRelative(
                string.Format("api/NotificationMessage/NotificationMessageRecipients?scheduleid={0}", scheduleId),
                resultAction, errorAction);
        }

        public static void LoadNotificationMessageRecipient(int recipientId, Action<NotificationMessageRecipient> resultAction)
        {
            LoadNotificationMessageRecipient(recipientId, resultAction, null);
        }

        public static void LoadNotificationMessageRecipient(int recipientId, Action<NotificationMessageRecipient> resultAction, Action errorAction)
        {
            // Here the recipient id is a path segment, so id 3 requests
            // api/NotificationMessage/NotificationMessageRecipient/3. The callback receives a
            // single recipient.
            LoadDataRelative(
                string.Format("api/NotificationMessage/NotificationMessageRecipient/{0}", recipientId),
                resultAction, errorAction);
        }

        #endregion
        #region Save methods
        public static void SaveNotificationMessageRecipient(NotificationMessageRecipient recipient, Action<NotificationMessageRecipient> resultAction)
        {
            SaveNotificationMessageRecipient(recipient, resultAction, null);
        }

        public static void SaveNotificationMessageRecipient(NotificationMessageRecipient recipient, Action<NotificationMessageRecipient> resultAction, Action errorAction)
        {
            // The recipient is sent as the upload body, and the response is read back as a
            // recipient and passed to the callback.
            UploadDataRelative <NotificationMessageRecipient, NotificationMessageRecipient>
                ("api/NotificationMessage/SaveNotificationMessageRecipient", recipient, resultAction, errorAction);
        }

        public static void SaveNotificationMessageRecipients (IEnumerable<NotificationMessageRecipient> recipients, Action<IEnumerable<NotificationMessageRecipient>> resultAction)
        {
            SaveNotificationMessageRecipients(recipients, resultAction, null);
        }

        public static void SaveNotificationMessageRecipients (IEnumerable<NotificationMessageRecipient> recipients, 
            Action<IEnumerable<NotificationMessageRecipient>> resultAction, Action errorAction)
        {
            // A single type argument is given here, the collection type, which matches the
            // callback's collection of recipients.
            UploadDataRelative<IEnumerable<NotificationMessageRecipient>>
                ("api/NotificationMessage/SaveNotificationMessageRecipients", recipients, resultAction, errorAction);
        }

        #endregion
        
        #region Delete methods

        public static void DeleteNotificationMessageRecipient(int recipientId, Action<NotificationMessageRecipient> resultAction)
        {
            DeleteNotificationMessageRecipient(recipientId, resultAction, null);
        }

        public static void DeleteNotificationMessageRecipient(int recipientId, Action<NotificationMessageRecipient> resultAction, Action errorAction)
        {
             // Deletion goes through the same load helper as reads, with the id as a path segment.
             // The callback receives a single recipient.
             LoadDataRelative(
                string.Format("api/NotificationMessage/DeleteNotificationMessageRecipient/{0}", recipientId),
                resultAction, errorAction);
        }
        #endregion

    }
}
