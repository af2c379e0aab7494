/*
 * Edits a send schedule, with dates trimmed to whole days and four send frequencies behaving as
 * one exclusive choice. Weekly, monthly and annual are stored on the model. SendOnce is kept only
 * in this view model and is derived as true when none of the three is set. Selecting a frequency
 * clears the others, while settingSendFrequency is raised. A plain attempt to untick the current
 * one is turned back into true, so the choice moves only when another option is picked. After an
 * undo, UndoChangesComplete must rebuild SendOnce, because it is not part of the model.
 */
using NotificationMessageModule.Model;
using System;
using System.Linq.Expressions;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels.ItemViewModels
{
    public class NotificationMessageScheduleItemViewModel : ItemViewModelBase<NotificationMessageSchedule>
    {
        public NotificationMessageScheduleItemViewModel(NotificationMessageSchedule data) : base(data)
        {
            SetupSendOnce();
        }

        #region Send frequency setup
        /// <summary>
        /// While true, setters may take false; this is how one option clears the others without the
        /// untick guard forcing them back to true.
        /// </summary>
        private bool settingSendFrequency = false;

        /// <summary>
        /// Derives SendOnce from the model flags with the guard raised, so a false result is
        /// accepted.
        /// </summary>
        private void SetupSendOnce()
        {
            settingSendFrequency = true;

            SendOnce = !SendAnnually && !SendMonthly && !SendWeekly;

            settingSendFrequency = false;
        }

        /// <summary>
        /// Undo restores only the model, so SendOnce is recomputed before notifications, and the
        /// view then reads a consistent set of options.
        /// </summary>
        public override void UndoChangesComplete()
        {
            RaisePropertyChanged(() => this.ScheduleStartDate);
            RaisePropertyChanged(() => this.ScheduleEndDate);

            SetupSendOnce();
            RaisePropertyChanged(() => this.SendOnce);
            RaisePropertyChanged(() => this.SendWeekly);
            RaisePropertyChanged(() => this.SendMonthly);
            RaisePropertyChanged(() => this.SendAnnually);
        }
        #endregion

        /// <summary>
        /// An id of zero or below means the schedule has not been given a stored id.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return Data.Id <= 0;
            }
        }

        /// <summary>
        /// IsNew is computed from Data.Id, so it is re-announced when the data is updated.
        /// </summary>
        public override void DataUpdateComplete()
        {
            RaisePropertyChanged(() => this.IsNew);
        }

        public DateTime ScheduleStartDate
        {
            get
            {
                return Data.ScheduleStartDate;
            }
            set
            {
                // The time part is dropped, so 14:30 on a day is stored as midnight of that day,
                // and picking another time on the same day counts as no change.
                value = value.Date;

                if (!object.Equals(value, ScheduleStartDate))
                {
                    Data.ScheduleStartDate = value;

                    RaisePropertyChanged(() => this.ScheduleStartDate);
                }
            }
        }

        public DateTime? ScheduleEndDate
        {
            get
            {
                return Data.ScheduleEndDate;
            }
            set
            {
                // A null end date is kept as null; only a real date is cut to its day.
                if (value != null)
                {
                    value = value.Value.Date;
                }

                if (!object.Equals(value, ScheduleEndDate))
                {
                    Data.ScheduleEndDate = value;

                    RaisePropertyChanged(() => this.ScheduleEndDate);
                }
            }
        }

        private bool _SendOnce = false;
        public bool SendOnce
        {
            get
            {
                return _SendOnce;
            }
            set
            {
                // Outside the guard, false becomes true: unticking the selected option leaves it
                // selected, and the equality check below then makes this a no-op.
                if (!value && !settingSendFrequency)
                {
                    value = true;
                }

                if (!object.Equals(value, SendOnce))
                {
                    // Choosing SendOnce clears the three stored flags, which is what "once" means
                    // in the model.
                    if (value)
                    {
                        settingSendFrequency = true;

                        SendWeekly = false;
                        SendMonthly = false;
                        SendAnnually = false;

                        settingSendFrequency = false;
                    }

                    _SendOnce = value;

                    RaisePropertyChanged(() => this.SendOnce);
                }
            }
        }

        public bool SendWeekly
        {
            get
            {
                return Data.SendWeekly;
            }
            set
            {
                // Picking weekly while monthly is set turns monthly off under the guard, then
                // stores weekly and raises its notification. SendOnce is false already and does
                // not change.
                if (!value && !settingSendFrequency)
                {
                    value = true;
                }

                if (!object.Equals(value, SendWeekly))
                {
                    if (value)
                    {
                        settingSendFrequency = true;

                        SendOnce = false;
                        SendMonthly = false;
                        SendAnnually = false;

                        settingSendFrequency = false;
                    }

                    Data.SendWeekly = value;

                    RaisePropertyChanged(() => this.SendWeekly);
                }
            }
        }

        public bool SendMonthly
        {
            get
            {
                return Data.SendMonthly;
            }
            set
            {
                if (!value && !settingSendFrequency)
                {
                    value = true;
                }

                if (!object.Equals(value, SendMonthly))
                {
                    if (value)
                    {
                        settingSendFrequency = true;

                        SendOnce = false;
                        SendWeekly = false;
                        SendAnnually = false;

                        settingSendFrequency = false;
                    }

                    Data.SendMonthly = value;

                    RaisePropertyChanged(() => this.SendMonthly);
                }
            }
        }

        public bool SendAnnually
        {
            get
            {
                return Data.SendAnnually;
            }
            set
            {
                if (!value && !settingSendFrequency)
                {
                    value = true;
                }

                if (!object.Equals(value, SendAnnually))
                {
                    if (value)
                    {
                        settingSendFrequency = true;

                        SendOnce = false;
                        SendWeekly = false;
                        SendMonthly = false;

                        settingSendFrequency = false;
                    }

                    Data.SendAnnually = value;

                    RaisePropertyChanged(() => this.SendAnnually);
                }
            }
        }
    }
}
