/*
 * Exposes the NotificationMessage API for schedules as static calls. Loads take either a message
 * id, returning a list, or a schedule id, returning one schedule, and save uploads one schedule.
 * Each call builds a relative path and passes it with the callbacks to the inherited load or
 * upload helper. The shorter overloads forward a null error callback, and the mock override gives
 * design-time views two fixed schedules.
 */
using System;
using System.Collections.Generic;
using NotificationMessageModule.Model;

namespace NotificationMessageModule.Data
{
    public class NotificationMessageScheduleLoader : DataLoaderBase <NotificationMessageScheduleLoader, NotificationMessageSchedule>
    {
        #region MockCollection
        protected override IEnumerable<NotificationMessageSchedule> MockCollectionData()
        {
            // The two mock schedules cover both states. One is active and monthly, starting today
            // in UTC. The other is inactive and annual, with a fixed past start date.
            return new List<NotificationMessageSchedule>()
            {
                new NotificationMessageSchedule()
                {
                    Id = 1,
                    Active = true,
                    ScheduleStartDate = DateTime.UtcNow.Date,
                    SendMonthly = true
                },

                new NotificationMessageSchedule()
                {
                    Id = 2,
                    Active = false,
                    ScheduleStartDate = new DateTime(1990, 6, 15).Date,
                    SendAnnually= true
                }
            };
        }
        #endregion

        #region Loader methods
        public static void LoadNotificationMessageSchedules(int messageId, Action<IEnumerable<NotificationMessageSchedule>> resultAction)
        {
            LoadNotificationMessageSchedules(messageId, resultAction, null);
        }

        public static void LoadNotificationMessageSchedules(int messageId, Action<IEnumerable<NotificationMessageSchedule>> resultAction, Action errorAction)
        {
            // The message id goes into the query string, so messageId 5 requests
            // api/NotificationMessage/NotificationMessageSchedules?messageid=5. The callback
            // receives the returned collection.
            LoadDataRelative(
                string.Format("api/NotificationMessage/NotificationMessageSchedules?messageid={0}", messageId),
                resultAction, errorAction);
        }

        public static void LoadNotificationMessageSchedule(int scheduleId, Action<NotificationMessageSchedule> resultAction)
        {
            LoadNotificationMessageSchedule(scheduleId, resultAction, null);
        }

        public static void LoadNotificationMessageSchedule(int scheduleId, Action<NotificationMessageSchedule> resultAction, Action errorAction)
        {
            // Here the id is a path segment, not a query parameter, so scheduleId 2 requests
            // api/NotificationMessage/NotificationMessageSchedule/2.
            LoadDataRelative(
                string.Format("api/NotificationMessage/NotificationMessageSchedule/{0}", scheduleId),
                resultAction, errorAction);
        }

        #endregion
        #region Save methods
        public static void SaveNotificationMessageSchedule(NotificationMessageSchedule schedule, Action<NotificationMessageSchedule> resultAction)
        {
            SaveNotificationMessageSchedule(schedule, resultAction, null);
        }

        public static void SaveNotificationMessageSchedule(NotificationMessageSchedule schedule, Action<NotificationMessageSchedule> resultAction, Action errorAction)
        {
            // The schedule is uploaded as the body, and the response is read back as a schedule
            // for the result callback.
            UploadDataRelative<NotificationMessageSchedule, NotificationMessageSchedule>
                ("api/NotificationMessage/SaveNotificationMessageSchedule", schedule, resultAction, errorAction);
        }

        #endregion
    }
}
