/*
 * Offers four ways to finish an audit, around the AuditCompleteResponse passed in. Each command
 * stores its AuditAction in Result and raises Close, so the owner reads Result once Close fires.
 * If the dialog ends without any command, Result stays null.
 */
using System;
using DalbeNia.Web.Models;
using RalreTra.ViewModels;

namespace MarkupWindowLibrary.ViewModels
{
    public class AuditActionViewModel : ViewModelBase
    {
        public AuditCompleteResponse Response { get; private set; }

        public AuditActionViewModel(AuditCompleteResponse response)
        {
            Response = response;
            SetupCommands();
        }

        private void SetupCommands()
        {
            // Each command property is paired with its execute method through the base class's
            // SetupCommand.
            SetupCommand(() => SaveUseExistingCommand, SaveUseExistingCommandExecute);
            SetupCommand(() => IgnoreChangesCommand, IgnoreChangesCommandExecute);
            SetupCommand(() => SaveNoNotifyCommand, SaveNoNotifyCommandExecute);
            SetupCommand(() => SaveNotifyCommand, SaveNotifyCommandExecute);
        }


        public RelayCommand SaveUseExistingCommand { get; set; }
        public void SaveUseExistingCommandExecute()
        {
            DoClose(AuditAction.SaveUseExisting);
        }

        public RelayCommand IgnoreChangesCommand { get; set; }
        public void IgnoreChangesCommandExecute()
        {
            DoClose(AuditAction.IgnoreChanges);
        }

        public RelayCommand SaveNoNotifyCommand { get; set; }
        public void SaveNoNotifyCommandExecute()
        {
            DoClose(AuditAction.SaveNoNotify);
        }

        public RelayCommand SaveNotifyCommand { get; set; }
        public void SaveNotifyCommandExecute()
        {
            DoClose(AuditAction.SaveNotify);
        }

        private void DoClose(AuditAction result)
        {
            // Result is stored before Close is raised, so Close handlers already see the chosen
            // action.
            Result = result;
            Close?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler Close;

        /// <summary>
        /// Null until a command runs, which tells the owner that no choice was made.
        /// </summary>
        public AuditAction? Result { get; set; }
    }
}
