/*
 * Records one change to the tree: whether a value was added or deleted, the item ID, and what it
 * affects.
 */
namespace ClientManagementModule.ViewModels.ItemViewModels.Changes
{
    public class ChangeLogItem
    {
        public enum Change_Type
        {
            No_Change = 0,
            Added_Value = 1,
            Deleted_Value = 2
        }

        public Change_Type change { get; set; }
        public int id { get; set; }
        public object owner { get; set; }
    }
}
