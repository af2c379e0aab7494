/*
 * Wraps a NotificationMessage for the view layer, passing it to ItemViewModelBase and adding no
 * members.
 */
using NotificationMessageModule.Model;
using System.Linq.Expressions;
using RalreTra.ViewModels;

namespace NotificationMessageModule.ViewModels.ItemViewModels
{
    public class NotificationMessageItemViewModel : ItemViewModelBase<NotificationMessage>
    {
        public NotificationMessageItemViewModel(NotificationMessage data) : base(data)
        {
        }
    }
}
