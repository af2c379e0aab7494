/*
 * Wraps a client sync record for display and exposes its full name. That name is computed on every
 * read, so it only refreshes in bindings when the base class reports that a data update has
 * finished.
 */
using FecpakG2DataSync.Entities.Shared;

namespace RalreTra.ViewModels.ItemViewModel
{
    public class ClientItemViewModel : ItemViewModelBase<ClientSync>
    {
        public ClientItemViewModel(ClientSync data) : base(data)
        {

        }

        public string FullName { get { return Data.FullName(); } }

        /// <summary>
        /// Raises the change for the computed name before running the base completion work.
        /// </summary>
        public override void DataUpdateComplete()
        {
            RaisePropertyChanged(() => FullName);
            base.DataUpdateComplete();
        }
    }
}
