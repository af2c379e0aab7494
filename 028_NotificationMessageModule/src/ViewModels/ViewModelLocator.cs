/*
 * Supplies view models to views. Each instance property creates a new view model on every read, so
 * views never share one. In design mode the getters set ScheduleId or MessageId to 1, while the
 * data loaders return mock data in that mode and ignore the id. At run time the ids are left for
 * the caller. The messages list view model is exposed as a static property with no design-time
 * setup.
 */
using ObvoTia.Helpers;
using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using System.Windows.Threading;
using NorvoVio.Models;

namespace NotificationMessageModule.ViewModels
{
    public class ViewModelLocator
    {
        public NotificationMessageRecipientsViewModel NotificationMessageRecipientsViewModel
        {
            get
            {
                NotificationMessageRecipientsViewModel instance = new NotificationMessageRecipientsViewModel();

                // Set only for the designer; at run time the id stays at whatever the view model's
                // constructor gives it.
                if (DesignMode.InDesignMode)
                {
                    instance.ScheduleId = 1;
                }

                return instance;
            }
        }

        public NotificationMessageScheduleViewModel NotificationMessageScheduleViewModel
        {
            get
            {
                NotificationMessageScheduleViewModel instance = new NotificationMessageScheduleViewModel();

                if (DesignMode.InDesignMode)
                {
                    instance.MessageId = 1;
                }

                return instance;
            }
        }

        /// <summary>
        /// Static, unlike the others, and it also creates a new instance on each read.
        /// </summary>
        static public NotificationMessagesViewModel NotificationMessagesViewModel
        {
            get
            {
                NotificationMessagesViewModel instance = new NotificationMessagesViewModel();

                return instance;
            }
        }

        public NotificationMessageViewModel NotificationMessageViewModel
        {
            get
            {
                NotificationMessageViewModel instance = new NotificationMessageViewModel();
                
                if (DesignMode.InDesignMode)
                {
                    instance.MessageId = 1;
                }

                return instance;
            }
        }
    }
}
