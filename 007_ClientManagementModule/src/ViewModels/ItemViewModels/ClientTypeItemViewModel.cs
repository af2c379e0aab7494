/*
 * Wraps a client type record in the base item view model, adding no members.
 */
using ClientManagementModule.Shared.Models.Clients;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class ClientTypeItemViewModel : ItemViewModelBase<ClientType>
    {
        public ClientTypeItemViewModel(ClientType data) : base(data)
        {

        }
    }
}
