/*
 * Lists, creates and saves the parameters of one subscription type, with the generic base doing
 * the list and save handling. LoadParameters records the type id and starts a load, and ReturnData
 * uses that id to fetch from the service. New rows get that type id and a temporary negative id
 * below every id already in the list. DoSaveItem hands each row to the service.
 */
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.Shared.Models.Subscriptions;
using ClientManagementModule.Shared.Validation.Subscriptions;
using ClientManagementModule.ViewModels.ItemViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels
{
    public class SubscriptionTypeParameterViewModel: ViewModelBaseExtended<SubscriptionTypeParameter, SubscriptionTypeParameterItemViewModel, ValidateSubscriptionTypeParameter>
    {
        private ISubscriptionTypeParameterService subTypeParamService;
        private int SubscriptionTypeId;

        public SubscriptionTypeParameterViewModel(ISubscriptionTypeParameterService subTypeParamService)
        {
            this.subTypeParamService = subTypeParamService;
        }

        /// <summary>
        /// This view adds no commands of its own.
        /// </summary>
        protected override void SetupCommands()
        {
        }

        protected override async Task<IEnumerable<SubscriptionTypeParameter>> ReturnData()
        {
            return await subTypeParamService.ReturnSubscriptionTypeParameters(SubscriptionTypeId);
        }

        protected override SubscriptionTypeParameter ReturnNewData()
        {
            var q = new SubscriptionTypeParameter { SubscriptionTypeId = this.SubscriptionTypeId };
            if (DataList.Any())
            {
                // Example: with ids 5 and 8 the minimum is 5, so id becomes 4 and Math.Min raises
                // it to -1; with ids -1 and 3 it gives -2. An empty list leaves Id at its default.
                int id = DataList.Min((v) => v.Data.Id) -1;
                id = Math.Min(id, -1);
                q.Id = id;
            }
            return q;
        }

        protected async override Task<SubscriptionTypeParameter> DoSaveItem(SubscriptionTypeParameter data)
        {
            return await subTypeParamService.SaveChanges(data);
        }

        public void LoadParameters(int subscriptionTypeId)
        {
            this.SubscriptionTypeId = subscriptionTypeId;
            // Not awaited; the id must be set first because ReturnData reads it.
            LoadDataAsync();
        }
    }
}
