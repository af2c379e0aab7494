/*
 * Observable list of EmailAttachment. CopyFrom clears it, adds each attachment from the sequence
 * and raises one Reset notification.
 */
using System.Collections.Generic;

namespace NorvoVio.Models
{
    class EmailAttachmentCollection : System.Collections.ObjectModel.ObservableCollection<EmailAttachment>
    {
        public void CopyFrom(IEnumerable<EmailAttachment> attachments)
        {
            this.Items.Clear();
            foreach (var item in attachments)
            {
                this.Items.Add(item);
            }
            this.OnCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }
    }
}
