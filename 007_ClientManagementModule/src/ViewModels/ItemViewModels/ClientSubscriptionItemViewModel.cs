/*
 * Wraps a client subscription for display, exposing its dates as fixed-pattern text and adding a
 * settable Type label.
 */
using ClientManagementModule.Shared.Models.Subscriptions;
using System;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class ClientSubscriptionItemViewModel : ItemViewModelBase<ClientSubscription>
    {
        /// <summary>
        /// Held only in this view model, not in the wrapped subscription.
        /// </summary>
        private string _Type;
        public ClientSubscriptionItemViewModel(ClientSubscription data)
            : base(data)
        {

        }

        public string Type
        {
            get { return _Type; }
            set
            {
                _Type = value;
                RaisePropertyChanged("Type");
            }
        }
        public string DateFrom
        {
            // The fixed year-month-day pattern lets these strings sort correctly as text.
            get { return Data.DateFrom.ToString("yyyy-MM-dd"); }
        }
        public string DateTo
        {
            get
            {
                // A subscription with no end date shows an empty string.
                if (!Data.DateTo.HasValue)
                    return string.Empty;
                return Data.DateTo.Value.ToString("yyyy-MM-dd");
            }
        }
        public bool Active
        {
            get { return Data.Active; }
        }
    }
}
