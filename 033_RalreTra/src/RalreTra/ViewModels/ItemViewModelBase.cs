/*
 * Wraps a data object together with a snapshot copy made by ChangeTrackingHelper.Clone, so
 * HasChanges can compare the live object with its state at the last UpdateData. UpdateData is the
 * one place that replaces the data, rebuilds the snapshot and raises notifications; UndoChanges
 * reuses it with the snapshot. Validation is forwarded to the data when it implements
 * IDataErrorInfo. Disposal follows the standard pattern, with a DoDispose hook for subclasses.
 */
using FecpakG2DataSync.Helpers;
using System;
using System.ComponentModel;
using ObvoTia.Helpers;

namespace RalreTra.ViewModels
{
	/// <summary>
	/// Viewmodel for a single item to be used across multiple windows.
	/// </summary>
	/// <typeparam name="T">Data object i.e Order</typeparam>
	public class ItemViewModelBase<T> : PropertyChangedBase, IDataErrorInfo, IDisposable where T : class, new()
	{
		#region Constructor
		public ItemViewModelBase(T data)
		{
			this.UpdateData(data);
		}
		#endregion

		#region Data Setup
		private T _originalData;
		protected T OriginalData
		{
			get { return this._originalData; }
		}

		private T _Data;
		public T Data
		{
			get { return this._Data; }

		}

		public void UpdateData(T data)
		{
			this._Data = data;
			this.RaisePropertyChanged(() => this.Data);
			// The new() constraint allows a fresh T here, so the snapshot is a separate object and
			// edits to Data do not reach it.
			this._originalData = new T();
			ChangeTrackingHelper.Clone(this.Data, this._originalData);
			// HasChanges is computed rather than stored, so it is announced here after the
			// snapshot is rebuilt.
			this.RaisePropertyChanged(() => this.HasChanges);
			this.DataUpdateComplete();
		}

		public virtual void DataUpdateComplete()
		{

		}

		public void RefreshData()
		{
			this.RaisePropertyChanged(() => this.Data);
		}

		#endregion

		#region Public Properties
		public bool HasChanges
		{
			get { return ChangeTrackingHelper.HasChanges(this._originalData, this.Data); }
		}

		#endregion

		#region Methods
		public void UndoChanges()
		{
			// The snapshot object itself becomes Data and a new snapshot is cloned from it, so
			// later edits are tracked against the undone values.
			this.UpdateData(this._originalData);
			this.UndoChangesComplete();
		}

		public virtual void UndoChangesComplete()
		{

		}
		#endregion

		#region Data errors
		public virtual string Error
		{
			get
			{
				var item = this.Data as IDataErrorInfo;
				// When T has no validation, an empty string is returned, which WPF binding treats
				// as no error.
				return item != null ? item.Error : string.Empty;
			}
		}

		public virtual string this[string columnName]
		{
			get
			{
				var item = this.Data as IDataErrorInfo;
				return item != null ? item[columnName] : string.Empty;
			}
		}
		#endregion

		#region Disposing Logic
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		protected void Dispose(bool disposing)
		{
			// The flag makes a second Dispose call do nothing, so DoDispose runs at most once.
			if (this.disposed)
				return;
			DoDispose(disposing);
			this.disposed = true;
		}
		~ItemViewModelBase()
		{
			Dispose(false);
		}
		private bool disposed;
		protected virtual void DoDispose(bool disposing)
		{

		}
		#endregion
	}
}
