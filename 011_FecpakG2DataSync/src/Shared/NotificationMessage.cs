/*
 * A bindable notification text built from separate singular and plural format strings and a sample
 * count; Notification formats the count into whichever format applies. Each setter raises a change
 * for itself and for Notification, so bound views refresh the text whenever any input changes, and
 * assigning an equal value raises nothing.
 */
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Shared
{
    public class NotificationMessage : PropertyChangedBase
    {
        private string notificationFormatSingular;

        public string NotificationFormatSingular
        {
            get { return notificationFormatSingular; }
            set
            {
                if (!string.Equals(notificationFormatSingular,value))
                {
                    notificationFormatSingular = value;
                    RaisePropertyChanged(() => NotificationFormatSingular);
                    RaisePropertyChanged(() => Notification);
                }
            }
        }

        private string notificationFormatPlural;

        public string NotificationFormatPlural
        {
            get { return notificationFormatPlural; }
            set
            {
                if (!string.Equals(notificationFormatPlural, value))
                {
                    notificationFormatPlural = value;
                    RaisePropertyChanged(() => NotificationFormatPlural);
                    RaisePropertyChanged(() => Notification);
                }
            }
        }

        private int sampleCount;
        public int SampleCount
        {
            get { return sampleCount; }
            set
            {
                if (value != sampleCount)
                {
                    sampleCount = value;
                    RaisePropertyChanged(() => SampleCount);
                    RaisePropertyChanged(() => Notification);
                }
            }
        }

        /// <summary>
        /// Only a count of exactly 1 uses the singular format, while 0 and larger counts use the
        /// plural. For example, "There are {0} samples with issues" shows "There are 0 samples with
        /// issues" at zero.
        /// </summary>
        public string Notification
        {
            get
            {
                if (sampleCount == 1)
                {
                    return string.Format(NotificationFormatSingular, SampleCount);
                }
                return string.Format(NotificationFormatPlural, SampleCount);
            }
        }

        public override string ToString()
        {
            return Notification;
        }

        public NotificationMessage(string notificationFormatSingular,string notifcationFormatPlural, int sampleCount)
        {
            NotificationFormatSingular = notificationFormatSingular;
            NotificationFormatPlural = notifcationFormatPlural;
            SampleCount = sampleCount;
        }
        public NotificationMessage(string notificationFormatSingular, string notifcationFormatPlural) : this(notificationFormatSingular,notifcationFormatPlural,0)
        {
        }

        /// <summary>
        /// Single-format constructors pass the same string as both formats, so the text does not
        /// switch between singular and plural wording as the count changes.
        /// </summary>
        public NotificationMessage(string notificationFormat, int sampleCount) : this(notificationFormat,notificationFormat, sampleCount)
        {
        }

        public NotificationMessage(string notificationFormat) : this(notificationFormat,0)
        {
        }
    }
}
