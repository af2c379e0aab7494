/*
 * Generic list-and-detail editor for one data type, with item view models wrapping each record and
 * a validator type used on save. LoadDataAsync fills DataList from ReturnData and selects the
 * first item. Every selection change, new entry or close first goes through HasChangesPromptSave.
 * Unsaved edits are then saved, undone or the action is cancelled. Item view models and validators
 * are created by reflection through constructors that take a TData. A new record whose Id is 0 or
 * below is dropped from the list when the user moves away from it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace RalreTra.ViewModels
{
	public abstract class ViewModelBaseExtended<TData, TItemViewModel, TValidator> : ViewModelBaseExtendedBase
		where TData : BaseDataError, IDataClass, new()
		where TItemViewModel : ItemViewModelBase<TData>
		where TValidator : ValidateBase<TData>
	{
		#region Data Items

		private ObservableCollection<TItemViewModel> _DataList;

		public ObservableCollection<TItemViewModel> DataList
		{
			get
			{
				return _DataList;
			}
			set
			{
				if (Equals(value, DataList))
				{
					return;
				}

				_DataList = value;
				RaisePropertyChanged(() => DataList);
			}
		}

		#endregion

		#region Selected Item View Model

		private TItemViewModel _SelectedItem;

		/// <summary>
		/// Setting this does not store the value directly. It starts ItemSelectingAsync, which may
		/// prompt and only then commits the value through SelectItem.
		/// </summary>
		public TItemViewModel SelectedItem
		{
			get
			{
				return _SelectedItem;
			}
			set
			{
				if (Equals(value, SelectedItem))
				{
					return;
				}

				ItemSelectingAsync(_SelectedItem, value);
			}
		}

		/// <summary>
		/// Stores and announces the selection without any prompt; callers are expected to have
		/// resolved pending changes first.
		/// </summary>
		protected void SelectItem(TItemViewModel item, bool callItemSelected)
		{
			_SelectedItem = item;
			RaisePropertyChanged(() => SelectedItem);

			if (callItemSelected)
			{
				ItemSelectedAsync(SelectedItem);
			}
		}

		#endregion

		protected async Task LoadDataAsync()
		{
			// A null result yields an empty list; otherwise each record is wrapped and the first
			// item is selected through the prompting setter.
			var items = await ReturnData();
			if (items == null)
			{
				DataList = new ObservableCollection<TItemViewModel>();
			}
			else
			{
				DataList = new ObservableCollection<TItemViewModel>(items.Select(ConstructItemViewModel));
				if (DataList.Any())
				{
					SelectedItem = DataList.First();
				}
			}
		}

		protected abstract void SetupCommands();

		#region Commands

		/// <summary>
		/// Save can only execute while HasChanges reports pending edits.
		/// </summary>
		private void SetupBaseCommands()
		{
			SetupCommand(() => NewCommand, NewCommandExecute);
			SetupCommand(() => SaveCommand, SaveCommandExecute, HasChanges);
			SetupCommand(() => CloseCommand, CloseCommandExecute);
		}

		/// <summary>
		/// The base commands are created before the derived class's SetupCommands runs, and both
		/// run from the constructor.
		/// </summary>
		private void SetupViewModelCommands()
		{
			SetupBaseCommands();
			SetupCommands();
		}

		#region New Command

		public RelayCommand NewCommand { get; set; }

		private async void NewCommandExecute()
		{
			await NewEntryAsync();
		}

		#endregion

		#region Save Command

		public RelayCommand SaveCommand { get; set; }

		private async void SaveCommandExecute()
		{
			await SaveChanges();
		}

		#endregion

		#region Close Command

		public RelayCommand CloseCommand { get; set; }

		private async void CloseCommandExecute()
		{
			await Close();
		}

		#endregion

		#endregion

		#region ItemSelecting, ItemSelected

		/// <summary>
		/// When the prompt allows it, the item being left has its edits undone and other state
		/// reset. The new item is then selected and ItemSelectedAsync is notified. A never-saved
		/// item, with Id 0 or below, is removed from the list afterward. When the prompt returns
		/// false, the selection is set to null and back to the current item. This raises two change
		/// notifications, while the stored value ends unchanged.
		/// </summary>
		protected async void ItemSelectingAsync(TItemViewModel currentItem, TItemViewModel newItem)
		{
			if (await HasChangesPromptSave())
			{
				IDataClass currentIData = currentItem != null ? currentItem.Data : null;
				// The unsaved state is captured before undoing or selecting, so the later removal
				// uses the item's state at the moment the user left it.
				bool removeCurrentFromList = currentItem != null && currentIData.Id <= 0;

				if (currentItem != null)//if user is coming from an item, make sure that item is undone and all others as well.
				{
					if (currentItem.HasChanges)
					{
						currentItem.UndoChanges();
					}
					ResetOthers();
				}

				SelectItem(newItem, true);
				if (removeCurrentFromList)
				{
					DataList.Remove(currentItem);
				}
			}
			else
			{
				SelectItem(null, false);
				SelectItem(currentItem, false);
			}
		}

		protected virtual void ItemSelectedAsync(TItemViewModel itemVM) { }
		protected override async Task UndoChanges()
		{
			if (SelectedItem != null)
			{
				if (SelectedItem.HasChanges)
				{
					SelectedItem.UndoChanges();
				}

				ResetOthers();
			}
		}

		#endregion

		private static TItemViewModel ConstructItemViewModel(TData data)
		{
			// TItemViewModel must have a public constructor that takes exactly one TData.
			return (TItemViewModel)typeof(TItemViewModel).GetConstructor(new[] { typeof(TData) }).Invoke(new object[] { data });
		}

		#region Close

		private async Task Close()
		{
			await ViewClosing();
		}

		#endregion

		#region New Entry

		/// <summary>
		/// DataList must already be set by LoadDataAsync. The new item is added and selected
		/// directly because the prompt has already been answered. A previously selected item that
		/// was never saved is then removed.
		/// </summary>
		private async Task NewEntryAsync()
		{
			if (await HasChangesPromptSave())
			{
				TItemViewModel currentItem = SelectedItem;
				bool removeCurrentFromList = currentItem != null && ((IDataClass)currentItem.Data).Id <= 0;

				TItemViewModel newVM = ConstructItemViewModel(ReturnNewData());
				DataList.Add(newVM);
				SelectItem(newVM, true);

				if (removeCurrentFromList)
				{
					DataList.Remove(currentItem);
				}
			}
		}

		protected abstract Task<IEnumerable<TData>> ReturnData();
		protected abstract TData ReturnNewData();

		#endregion

		#region Save
		/// <summary>
		/// No selection counts as a successful save, so a prompt answered "Yes" lets the action
		/// proceed. Both the validator and OtherValidation always run. Only when both pass is the
		/// item saved and updated with the returned data. Otherwise, the item is refreshed, a
		/// message is shown and the method returns false, which stops the pending navigation.
		/// </summary>
		protected override async Task<bool> SaveChanges()
		{
			if (SelectedItem == null)
			{
				return true;
			}

			bool validationErrors = false;
			TItemViewModel item = SelectedItem;

			var validator = (TValidator)typeof(TValidator).GetConstructor(new[] { typeof(TData) }).Invoke(new object[] { SelectedItem.Data });
			bool isValid = validator.Validate();
			bool otherValidate = OtherValidation();
			if (isValid && otherValidate)
			{
				TData savedData = await DoSaveItem(item.Data);
				item.UpdateData(savedData);
			}
			else
			{
				item.RefreshData();
				validationErrors = true;
			}

			if (validationErrors)
			{
				await MessageBoxViewModel.DisplayMessage("Please fix errors with entered data", MessageBoxControl.ViewModels.MessageButton.Ok);
			}
			return !validationErrors;
		}

		protected abstract Task<TData> DoSaveItem(TData data);

		#endregion

		protected override bool HasChanges()
		{
			// Because && binds tighter than ||, this means (a selected item with edits) or
			// OtherHasChanges().
			return SelectedItem != null && SelectedItem.HasChanges || OtherHasChanges();
		}

		#region Other Functions

		/// <summary>
		/// Hook for derived classes that hold edits outside the selected item; these also enable
		/// Save and trigger the prompt.
		/// </summary>
		protected virtual bool OtherHasChanges()
		{
			return false;
		}

		protected virtual bool OtherValidation()
		{
			return true;
		}

		protected virtual void ResetOthers() { }

		#endregion

		public ViewModelBaseExtended()
		{
			SetupViewModelCommands();
		}
	}
}
