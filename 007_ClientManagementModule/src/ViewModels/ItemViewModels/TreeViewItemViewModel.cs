/*
 * Wraps a TreeViewItem as a tree node view model and adds a Children list whose replacement, not
 * in-place edits, raises a change notification.
 */
using System.Collections.Generic;
using RalreTra.ViewModels;

namespace ClientManagementModule.ViewModels.ItemViewModels
{
    public class TreeViewItemViewModel : ItemViewModelBase<TreeViewItem>
    {
        public TreeViewItemViewModel(TreeViewItem data) : base(data)
        {

        }
        private IEnumerable<TreeViewItemViewModel> _Children;
        public IEnumerable<TreeViewItemViewModel> Children
        {
            get { return _Children; }
            set
            {
                // The builder swaps in whole new collections, which is when this notification
                // fires.
                if (_Children != value)
                {
                    _Children = value;
                    RaisePropertyChanged("Children");
                }
            }
        }
    }
}
