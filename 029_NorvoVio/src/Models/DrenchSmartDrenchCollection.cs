/*
 * Observable list of DrenchSmartDrench. CopyFrom replaces the contents from a sequence and raises
 * one Reset, so bound lists refresh once.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class DrenchSmartDrenchCollection : System.Collections.ObjectModel.ObservableCollection<DrenchSmartDrench>
    {
        public void CopyFrom(IEnumerable<DrenchSmartDrench> drenchSmartDrenches)
        {
            // A null argument throws at the foreach after the clear has already run.
            this.Items.Clear();
            foreach (var item in drenchSmartDrenches)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
