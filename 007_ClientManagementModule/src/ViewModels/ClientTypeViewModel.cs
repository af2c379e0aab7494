using ClientManagementModule.Shared.Models.Clients;
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.ViewModels.ItemViewModels;
using RalreTra.ViewModels;
using FecpakG2DataSync.Helpers.Attributes;
using System;
using System.Collections.Generic;

namespace ClientManagementModule.ViewModels
{
    /// <summary>
    /// This viewmodel is used to manipulate ClientType
    /// </summary>
    public class ClientTypeViewModel : ViewModelBaseExtended<ClientType, ClientTypeItemViewModel, ValidateClientType>
    {
        /// <summary>
        /// The service is filled by injection rather than by this constructor, so it is not set
        /// until that injection has run.
        /// </summary>
        [Inject]
        private IClientTypeService ClientTypeService;

        /// <summary>
        /// ClientType
        /// </summary>
        public ClientTypeViewModel()
        {
            //load initial viewmodel data
            LoadDataAsync();
        }

        protected override void SetupCommands()
        {
            //add and delete commands should not be available to this model
        }

        /// <summary>
        /// Save changes and return the updated object
        /// </summary>
        /// <param name="data">ClientType Item</param>
        /// <returns>Saved object</returns>
        protected override async Task<ClientType> DoSaveItem(ClientType data)
        {
            return await ClientTypeService.SaveChanges(data);
        }


        /// <summary>
        /// Get client type objects
        /// </summary>
        /// <returns>List of objects</returns>
        protected override async Task<IEnumerable<ClientType>> ReturnData()
        {
            return await ClientTypeService.ReturnClientTypes();
        }

        /// <summary>
        /// New unsaved items get negative ids so they cannot clash with stored ids or with each
        /// other.
        /// </summary>
        protected override ClientType ReturnNewData()
        {
            var clientType = new ClientType();

            if (DataList.Any())
            {
                // One below the current lowest id, for example ids 3 and 7 give 2, which the next
                // line turns into -1.
                var id = DataList.Min(v => v.Data.Id) - 1;
                // Never above -1, so when there are only positive ids the first new item gets -1
                // and later ones -2, -3 and so on.
                id = Math.Min(id,-1);
                clientType.Id = id;
            }

            return clientType;
        }
    }
}
