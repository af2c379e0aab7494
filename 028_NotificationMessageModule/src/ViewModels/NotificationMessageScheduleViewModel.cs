/*
 * Manages the send schedules of one notification message. Setting MessageId loads the schedules
 * through NotificationMessageScheduleLoader, and LoadSchedulesComplete rebuilds Schedules and
 * picks a selection. The SelectedSchedule setter guards unsaved work: it prompts to save, undoes
 * edits, or drops new items when the user moves away. Saves go through SaveSchedule, which runs a
 * continuation once the loader calls back. The four public flags carry intent across that
 * save-and-reload round trip, so they must be set before the save starts and are read and cleared
 * in LoadSchedulesComplete.
 */
using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using NotificationMessageModule.ViewModels.ItemViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace NotificationMessageModule.ViewModels
{
    public class NotificationMessageScheduleViewModel : RalreTra.ViewModels.ViewModelBase
    {
        /// <summary>
        /// Set when the recipients command has to save an unsaved schedule first.
        /// LoadSchedulesComplete reads it after the reload and clears it.
        /// </summary>
        public bool SaveAutoNewSchedule;
        /// <summary>
        /// While true, ScheduleRecipientsCommandExecute does not open the dialog for a saved
        /// schedule. LoadSchedulesComplete resets it to false on its recipients path.
        /// </summary>
        public bool SelectedScheduleShowDialoge;
        /// <summary>
        /// Set when a new schedule is requested while the last one is still unsaved. Together with
        /// SaveAutoNewSchedule, it makes LoadSchedulesComplete add the new schedule once the save
        /// has finished.
        /// </summary>
        public bool UnSavedScheduleWindow;
        /// <summary>
        /// Guards against a second recipients dialog being opened while one is already shown.
        /// </summary>
        public bool ScheduleRecipientsWindowOpen;
        public NotificationMessageScheduleViewModel()
        {
            SetupCommands();
        }
        #region Commands
        private void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
            SetupCommand(() => SaveCommand, SaveCommandExecute);
            SetupCommand(() => NewScheduleCommand, NewScheduleCommandExecute);
            SetupCommand(() => RemoveScheduleCommand, RemoveScheduleCommandExecute);
            SetupCommand(() => ScheduleRecipientsCommand, ScheduleRecipientsCommandExecute);
        }
        private RalreTra.ViewModels.RelayCommand _CloseCommand;
        public RalreTra.ViewModels.RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            private set
            {
                if (!object.Equals(value, CloseCommand))
                {
                    _CloseCommand = value;
                    RaisePropertyChanged(() => CloseCommand);
                }
            }
        }
        private void CloseCommandExecute()
        {
            // Closing returns true when it has started a save that will call DoClose itself, so
            // this only closes directly when no save is pending.
            if (Closing() == false)
                DoClose();
        }
        private RalreTra.ViewModels.RelayCommand _NewScheduleCommand;
        public RalreTra.ViewModels.RelayCommand NewScheduleCommand
        {
            get { return _NewScheduleCommand; }
            private set
            {
                if (!object.Equals(value, NewScheduleCommand))
                {
                    _NewScheduleCommand = value;
                    RaisePropertyChanged(() => NewScheduleCommand);
                }
            }
        }
        /// <summary>
        /// Requires MessageId to be set, because MessageId.Value throws when it is null. The new
        /// schedule starts at the current UTC time and is active.
        /// </summary>
        private void NewScheduleCommandExecute()
        {
            var schedule = new NotificationMessageScheduleItemViewModel(new NotificationMessageSchedule
            {
                MessageId = MessageId.Value,
                ScheduleStartDate = DateTime.UtcNow,
                Active = true
            });
            if (Schedules.Count != 0)
            {
                NotificationMessageScheduleItemViewModel message = Schedules.Last();
                // An Id of 0 means the last schedule was never saved. No second unsaved schedule
                // is added; the recipients path saves and reloads instead, and then adds the new
                // one. Example: [A(Id 5), N(Id 0)] with N selected. The save gives N an Id, and
                // LoadSchedulesComplete sees both flags and calls this method again. It then
                // appends and selects the new schedule.
                if (message.Data.Id == 0)
                {
                    UnSavedScheduleWindow = true;
                    ScheduleRecipientsCommandExecute();
                    return;
                }
                // The schedule is added before it is selected, so the selection is always in the
                // list. Setting SelectedSchedule also runs the save prompt for the previous
                // selection.
                Schedules.Add(schedule);
                SelectedSchedule = schedule;
            }
            else
            {
                Schedules.Add(schedule);
                SelectedSchedule = schedule;
            }
        }
        private RalreTra.ViewModels.RelayCommand _RemoveScheduleCommand;
        public RalreTra.ViewModels.RelayCommand RemoveScheduleCommand
        {
            get { return _RemoveScheduleCommand; }
            private set
            {
                if (!object.Equals(value, RemoveScheduleCommand))
                {
                    _RemoveScheduleCommand = value;
                    RaisePropertyChanged(() => RemoveScheduleCommand);
                }
            }
        }
        /// <summary>
        /// True only while Schedules.Remove runs. Any SelectedSchedule change made during that
        /// removal then skips the setter's prompt and reload.
        /// </summary>
        private bool removingScedule;
        private void RemoveScheduleCommandExecute()
        {
            // Only unsaved new schedules can be removed; saved ones are ignored. After removal the
            // list is reloaded and the selection is restored by Id or falls back to the first
            // item.
            if (SelectedSchedule != null && SelectedSchedule.IsNew)
            {
                removingScedule = true;
                Schedules.Remove(SelectedSchedule);
                removingScedule = false;
                LoadSchedules();
            }
        }
        private RalreTra.ViewModels.RelayCommand _SaveCommand;
        public RalreTra.ViewModels.RelayCommand SaveCommand
        {
            get { return _SaveCommand; }
            private set
            {
                if (!object.Equals(value, SaveCommand))
                {
                    _SaveCommand = value;
                    RaisePropertyChanged(() => SaveCommand);
                }
            }
        }
        private void SaveCommandExecute()
        {
            SaveSchedule(null);
        }
        public RalreTra.ViewModels.RelayCommand ScheduleRecipientsCommand
        {
            get;
            set;
        }
        private void ScheduleRecipientsCommandExecute()
        {
            // A null selection means nothing can be shown or saved, so the user is asked to add a
            // schedule first.
            if (SelectedSchedule == null)
            {
                MessageBox.Show("Schedule list is empty, please add schedule.");
                return;
            }
            var window = new NotificationMessageRecipientsWindow();
            // Recipients are keyed by the schedule Id, so an unsaved schedule (Id 0) is saved and
            // reloaded first. LoadSchedulesComplete then selects the last schedule and calls this
            // method again, this time with a real Id.
            if (SelectedSchedule.Data.Id != 0)
            {
                if (SelectedScheduleShowDialoge == false)
                {
                    if (ScheduleRecipientsWindowOpen == false)
                    {
                        ScheduleRecipientsWindowOpen = true;
                        window.LoadRecipients(SelectedSchedule.Data.Id);
                        window.ShowDialog();
                    }
                    // ShowDialog blocks until the dialog closes, so the guard is released only
                    // after the user is done.
                    ScheduleRecipientsWindowOpen = false;
                }
            }
            else
            {
                // Set before the save starts; the reload only begins once the save has completed,
                // so LoadSchedulesComplete sees the saved schedule and the flag.
                SaveAutoNewSchedule = true;
                SaveSchedule(LoadSchedules);
            }
        }
        #endregion
        #region Close
        public event EventHandler CloseView;
        /// <summary>
        /// Only the selected schedule is checked. On Yes, the save runs and DoClose is called from
        /// its callback, and true tells the caller not to close now. On No, or when nothing has
        /// changed, it returns false and the caller closes, discarding the edits.
        /// </summary>
        public bool Closing()
        {
            if (SelectedSchedule != null && SelectedSchedule.HasChanges &&
                RalreTra.Controls.ConfirmationPromptWindow.Show("Save Changes", "Would you like to save your changes before closing?") == MessageBoxResult.Yes)
            {
                SaveSchedule(DoClose);
                return true;
            }
            return false;
        }
        private void DoClose()
        {
            if (CloseView != null)
            {
                CloseView(this, EventArgs.Empty);
            }
        }
        #endregion

        private int? _MessageId;
        /// <summary>
        /// Every change reloads the list; setting the Id to null yields an empty list.
        /// </summary>
        public int? MessageId
        {
            get { return _MessageId; }
            set
            {
                if (!object.Equals(value, MessageId))
                {
                    _MessageId = value;
                    RaisePropertyChanged(() => MessageId);
                    LoadSchedules();
                }
            }
        }

        private ObservableCollection<NotificationMessageScheduleItemViewModel> _Schedules;
        public ObservableCollection<NotificationMessageScheduleItemViewModel> Schedules
        {
            get { return _Schedules; }
            set
            {
                if (!object.Equals(value, Schedules))
                {
                    _Schedules = value;
                    RaisePropertyChanged(() => Schedules);
                }
            }
        }

        private NotificationMessageScheduleItemViewModel _SelectedSchedule;
        /// <summary>
        /// Before switching, the previous selection is handled. An unchanged new item triggers a
        /// reload. A changed or new item prompts the user: Yes saves first and switches later in
        /// the callback, while No undoes edits on saved items. At the end, any previous new item is
        /// removed from the list.
        /// </summary>
        public NotificationMessageScheduleItemViewModel SelectedSchedule
        {
            get { return _SelectedSchedule; }
            set
            {
                if (!object.Equals(value, SelectedSchedule))
                {
                    var previous = SelectedSchedule;
                    // Skipped during RemoveScheduleCommandExecute, so removing an item does not
                    // prompt or reload.
                    if (SelectedSchedule != null && removingScedule == false)
                    {
                        if (SelectedSchedule.HasChanges == false && SelectedSchedule.IsNew == true)
                            LoadSchedules();
                        else if (SelectedSchedule.HasChanges || SelectedSchedule.IsNew)
                        {
                            if (RalreTra.Controls.ConfirmationPromptWindow.Show("Save Changes", "Would you like to save your changes before changing selection?") == MessageBoxResult.Yes)
                            {
                                // The continuation writes the backing field directly, so the
                                // setter's prompt does not run a second time. In this path the
                                // previous item is saved rather than removed.
                                SaveSchedule(() =>
                                {
                                    _SelectedSchedule = value;
                                    RaisePropertyChanged(() => SelectedSchedule);
                                    CurrentSchedule = value;
                                });
                                return;
                            }
                            // New items have no stored state to return to; they are removed from
                            // the list below instead.
                            if (SelectedSchedule.IsNew == false)
                                SelectedSchedule.UndoChanges();
                        }
                    }
                    _SelectedSchedule = value;
                    RaisePropertyChanged(() => SelectedSchedule);
                    CurrentSchedule = value;
                    // The removal happens after the selection has moved, so the item being removed
                    // is never the current selection.
                    if (previous != null && previous.IsNew)
                    {
                        Schedules.Remove(previous);
                    }
                }
            }
        }

        private NotificationMessageScheduleItemViewModel _CurrentSchedule;
        /// <summary>
        /// Mirrors SelectedSchedule. It is updated both on a direct switch and after a save
        /// completes.
        /// </summary>
        public NotificationMessageScheduleItemViewModel CurrentSchedule
        {
            get { return _CurrentSchedule; }
            set
            {
                if (!object.Equals(value, CurrentSchedule))
                {
                    _CurrentSchedule = value;
                    RaisePropertyChanged(() => CurrentSchedule);
                }
            }
        }

        private void LoadSchedules()
        {
            // With no message there is nothing to query, so the list is emptied without calling
            // the loader.
            if (MessageId == null)
            {
                Schedules = new ObservableCollection<NotificationMessageScheduleItemViewModel>();
                return;
            }
            NotificationMessageScheduleLoader.LoadNotificationMessageSchedules(MessageId.Value, LoadSchedulesComplete);
        }
        /// <summary>
        /// A null result empties the list. An empty result leaves SelectedSchedule as it was.
        /// Otherwise one branch runs, chosen by the flags.
        /// </summary>
        private void LoadSchedulesComplete(IEnumerable<NotificationMessageSchedule> result)
        {
            if (result == null)
            {
                Schedules = new ObservableCollection<NotificationMessageScheduleItemViewModel>();
                return;
            }
            Schedules = new ObservableCollection<NotificationMessageScheduleItemViewModel>(result.Select(v =>
            {
                return new NotificationMessageScheduleItemViewModel(v);
            }));
            if (Schedules.Any())
            {
                // Finishes the new-schedule request once the previously unsaved schedule has been
                // saved and reloaded.
                if (UnSavedScheduleWindow == true && SaveAutoNewSchedule == true)
                {
                    NewScheduleCommandExecute();
                    UnSavedScheduleWindow = false;
                    SaveAutoNewSchedule = false;
                }
                else if (SaveAutoNewSchedule == true)
                {
                    // Finishes the recipients request by selecting the last loaded schedule and
                    // reopening the dialog, which now sees a nonzero Id. The flags are cleared
                    // after the call.
                    SelectedSchedule = Schedules.Last();
                    ScheduleRecipientsCommandExecute();
                    SaveAutoNewSchedule = false;
                    SelectedScheduleShowDialoge = false;
                    UnSavedScheduleWindow = false;
                }
                else
                {
                    // Keeps the selection by Id across the reload. Example: if current has Id 7
                    // and 7 is loaded, that item is selected. If current is null, has Id 0, or Id
                    // 7 is gone, the first schedule is selected.
                    var current = SelectedSchedule;
                    SelectedSchedule = (current != null && current.Data.Id != 0
                        ? Schedules.FirstOrDefault(s => s.Data.Id == current.Data.Id)
                        : null) ?? Schedules.First();
                }
            }
        }
        /// <summary>
        /// Captures the selection at call time. If the selection is the same when the loader calls
        /// back, SaveScheduleComplete updates it. Otherwise the captured item is updated directly.
        /// With no selection nothing is saved, and continueWith never runs.
        /// </summary>
        private void SaveSchedule(Action continueWith)
        {
            var saving = SelectedSchedule;
            Action<NotificationMessageSchedule> scheduleSaved = schedule =>
            {
                if (saving == SelectedSchedule)
                    SaveScheduleComplete(schedule, continueWith);
                else
                {
                    saving.UpdateData(schedule);
                    if (continueWith != null)
                        continueWith();
                }
            };
            if (SelectedSchedule != null)
            {
                NotificationMessageScheduleLoader.SaveNotificationMessageSchedule(SelectedSchedule.Data, scheduleSaved);
            }
        }
        /// <summary>
        /// If the selection was cleared meanwhile, the data is not applied and the continuation is
        /// skipped.
        /// </summary>
        private void SaveScheduleComplete(NotificationMessageSchedule schedule, Action continueWith)
        {
            if (SelectedSchedule != null)
            {
                SelectedSchedule.UpdateData(schedule);
                if (continueWith != null)
                {
                    continueWith();
                }
            }
        }

        /// <summary>
        /// Disposes the close and save commands and clears them, which raises PropertyChanged for
        /// each.
        /// </summary>
        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                if (CloseCommand != null)
                {
                    CloseCommand.Dispose();
                    CloseCommand = null;
                }
                if (SaveCommand != null)
                {
                    SaveCommand.Dispose();
                    SaveCommand = null;
                }
            }
        }

    }
}
