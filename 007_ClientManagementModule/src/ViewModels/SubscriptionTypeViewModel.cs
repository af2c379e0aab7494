/*
 * Lists, creates and saves subscription types through the generic base, loading them from the
 * service as soon as the view model is built. A command opens a modal window with the parameters
 * of the selected type. New rows get a temporary negative id below every id already listed, and
 * DoSaveItem sends each row to the service.
 */
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using ClientManagementModule.Shared.Validation.Subscriptions;
using ClientManagementModule.ViewModels.ItemViewModels;
using ClientManagementModule.Views;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class SubscriptionTypeViewModel: ViewModelBaseExtended<SubscriptionType, SubscriptionTypeItemViewModel, ValidateSubscriptionType>
    {
        private ISubscriptionTypeService subTypeService;

        public SubscriptionTypeViewModel(ISubscriptionTypeService subTypeService)
        {
            this.subTypeService = subTypeService;
            // The load starts here without being awaited, so the list fills after the constructor
            // returns.
            LoadDataAsync();
        }

        protected override void SetupCommands()
        {
            SetupCommand(() => SubscriptionTypeParametersCommand, SubscriptionTypeParametersCommandExecute);
        }

        public RelayCommand SubscriptionTypeParametersCommand { get; set; }

        private void SubscriptionTypeParametersCommandExecute()
        {
            // With no selection, the command does nothing.
            if (SelectedItem == null)
            {
                return;
            }

            SubscriptionTypeParameterWindow subTypeParameterWindow = new SubscriptionTypeParameterWindow();
            // Passes the row's current id, which is still negative for a type that has not been
            // saved yet.
            subTypeParameterWindow.LoadParameters(SelectedItem.Data.Id);
            subTypeParameterWindow.ShowDialog();
        }

        protected override async Task<IEnumerable<SubscriptionType>> ReturnData()
        {
            return await subTypeService.ReturnSubscriptionTypes();
        }

        protected override SubscriptionType ReturnNewData()
        {
            var q = new SubscriptionType();
            if (DataList.Any())
            {
                // Example: with ids 2 and 6 this gives 1, which Math.Min raises to -1; with ids -3
                // and 4 it gives -4. An empty list leaves Id at its default.
                int id = DataList.Min((v) => v.Data.Id) - 1;
                id = System.Math.Min(id, -1);
                q.Id = id;
            }
            return q;
        }

        protected async override Task<SubscriptionType> DoSaveItem(SubscriptionType data)
        {
            return await subTypeService.SaveChanges(data);
        }
    }
}
