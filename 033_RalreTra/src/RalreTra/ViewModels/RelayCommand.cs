/*
 * Provides ICommand implementations that forward Execute and CanExecute to delegates for WPF
 * binding. RelayCommand adapts parameterless actions onto RelayCommandGeneric<object> and ignores
 * the parameter. RelayCommandGeneric hooks CanExecuteChanged handlers to
 * CommandManager.RequerySuggested only when it has a can-execute function, and removes the
 * remembered handler on Dispose. ParameterRelayCommand passes the parameter through and always
 * forwards subscriptions.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace RalreTra.ViewModels
{
	public class RelayCommand : RelayCommandGeneric<object>
	{
		public RelayCommand(Action executeAction, Func<bool> canExecuteFunc)
			: base(p => executeAction.Invoke(), p => canExecuteFunc == null || canExecuteFunc.Invoke())
		{
		}

		public RelayCommand(Action executeAction)
			: base(p => executeAction.Invoke())
		{
		}

		[DebuggerStepThrough]
		public bool CanExecute()
		{
			return this.CanExecute(null);
		}

		public void Execute()
		{
			this.Execute(null);
		}
	}

	public class RelayCommandGeneric<T> : ICommand, IDisposable
	{
		private readonly Func<T, bool> canExecuteFunc;
		private readonly Action<T> executeAction;

		public RelayCommandGeneric(Action<T> executeAction, Func<T, bool> canExecuteFunc)
		{
			this.canExecuteFunc = canExecuteFunc;
			this.executeAction = executeAction;
		}

		public RelayCommandGeneric(Action<T> executeAction)
			: this(executeAction, null)
		{
		}

		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			if (this.canExecuteFunc == null)
				return true;
			else
				return this.canExecuteFunc.Invoke((T)parameter);
		}

		private EventHandler canExecuteChangedDelegate;
		public event EventHandler CanExecuteChanged
		{
			add
			{
				if (this.canExecuteFunc != null)
				{
					// Only the latest handler is remembered, so Dispose unsubscribes just that
					// one.
					this.canExecuteChangedDelegate = value;
					CommandManager.RequerySuggested += value;
				}
			}
			remove
			{
				if (this.canExecuteFunc != null)
					CommandManager.RequerySuggested -= value;

			}
		}

		public void RaiseCanExecuteChanged()
		{
			// This asks WPF to requery CanExecute on every command, not only this one.
			CommandManager.InvalidateRequerySuggested();
		}

		public void Execute(object parameter)
		{
			if (this.executeAction != null)
			{
				// Execute checks the predicate again, so calling it directly while CanExecute is
				// false does nothing.
				if (this.canExecuteFunc == null || this.canExecuteFunc.Invoke((T)parameter))
					this.executeAction.Invoke((T)parameter);
			}
		}

		public void Dispose()
		{
			if (this.canExecuteChangedDelegate != null)
				CommandManager.RequerySuggested -= this.canExecuteChangedDelegate;
		}
	}

	public class ParameterRelayCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public ParameterRelayCommand(Action<object> execute)
			: this(execute, null)
		{
		}

		public ParameterRelayCommand(Action<object> execute, Predicate<object> canExecute)
		{
			// Execute calls _execute without a null check, so a null action is rejected here.
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
			_canExecute = canExecute;
		}

		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			return _canExecute == null || _canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			_execute(parameter);
		}
	}
}
