using System;
using System.Collections.ObjectModel;
using System.Threading;

namespace RalreTra.Helpers
{
	/// <summary>
	/// An ObservableCollection that may be changed from any thread: a change made on another
	/// thread is carried out on the thread (synchronisation context) that created the collection,
	/// so a bound view only sees changes, and their notices, on its own thread.
	/// </summary>
	public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
	{
		private readonly SynchronizationContext context = SynchronizationContext.Current;

		protected override void InsertItem(int index, T item)
		{
			OnOwnThread(() => base.InsertItem(index, item));
		}

		protected override void RemoveItem(int index)
		{
			OnOwnThread(() => base.RemoveItem(index));
		}

		protected override void SetItem(int index, T item)
		{
			OnOwnThread(() => base.SetItem(index, item));
		}

		protected override void MoveItem(int oldIndex, int newIndex)
		{
			OnOwnThread(() => base.MoveItem(oldIndex, newIndex));
		}

		protected override void ClearItems()
		{
			OnOwnThread(() => base.ClearItems());
		}

		/// <summary>
		/// Send waits until the owning thread has made the change, so changes keep their order.
		/// </summary>
		private void OnOwnThread(Action change)
		{
			if (context == null || SynchronizationContext.Current == context)
			{
				change();
			}
			else
			{
				context.Send(_ => change(), null);
			}
		}
	}
}
