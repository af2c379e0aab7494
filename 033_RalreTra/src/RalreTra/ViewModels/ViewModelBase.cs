/*
 * Base for view models, adding command wiring and disposal on top of property-change support. The
 * SetupCommand overloads create a command, record it in a private list and assign it to the named
 * property by reflection. Dispose then disposes every recorded command after the DoDispose hook
 * has run. One overload finds the execute method by naming convention, so a command property needs
 * a matching method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Linq.Expressions;
using ValvaRex.Validation;
using DelayHelper = ObvoTia.Helpers.DelayHelper;
using MessageBoxViewModel = RalreTra.MessageBoxControl.ViewModels.MessageBoxViewModel;
using MessageResult = RalreTra.MessageBoxControl.ViewModels.MessageResult;
using FecpakG2DataSync.Helpers;

namespace RalreTra.ViewModels
{
	public abstract class ViewModelBase : PropertyChangedBase, IDisposable
	{
		#region Support Function

		/// <summary>
		/// Looks up an instance method, public or not, named after the property plus "Execute". For
		/// example, SaveCommand resolves to SaveCommandExecute, which is then called by reflection
		/// with no arguments. If no such method exists, the call throws ArgumentException.
		/// </summary>
		protected void SetupCommand<P>(Expression<Func<P>> propertyExpression) where P : RelayCommand
		{
			string propertyName = BaseValidate.GetPropertyName(propertyExpression);
			string methodName = string.Format("{0}Execute", propertyName);

			Type thisType = GetType();
			MethodInfo executeMethodInfo = thisType.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			if (executeMethodInfo == null)
			{
				throw new ArgumentException(string.Format("No Execute method found for property: {0}  Expecting: {1}", propertyName, methodName), "propertyExpression");
			}

			Action action = (() => executeMethodInfo.Invoke(this, null));
			SetupCommand(propertyExpression, action, null);
		}

		protected void SetupCommand<P>(Expression<Func<P>> propertyExpression, Action executeAction) where P : RelayCommand
		{
			SetupCommand(propertyExpression, executeAction, null);
		}

		/// <summary>
		/// Each command is recorded for disposal even if no public property with that name is found
		/// to receive it.
		/// </summary>
		protected void SetupCommand<P>(Expression<Func<P>> propertyExpression, Action executeAction, Func<bool> canExecute) where P : RelayCommand
		{
			var newRelayCommand = new RelayCommand(executeAction, canExecute);
			commands.Add(newRelayCommand);
			string propertyName = BaseValidate.GetPropertyName(propertyExpression);
			if (!string.IsNullOrWhiteSpace(propertyName))
			{
				PropertyInfo propertyInfo = GetType().GetProperty(propertyName);

				if (propertyInfo != null)
				{
					propertyInfo.SetValue(this, newRelayCommand, null);
					RaisePropertyChanged(propertyName);
				}
			}
		}

		protected void SetupCommandGeneric<R>(Expression<Func<RelayCommandGeneric<R>>> propertyExpression, Action<R> executeAction)
		{
			SetupCommandGeneric(propertyExpression, executeAction, null);
		}

		protected void SetupCommandGeneric<R>(Expression<Func<RelayCommandGeneric<R>>> propertyExpression, Action<R> executeAction, Func<R, bool> canExecute)
		{
			var newRelayCommand = new RelayCommandGeneric<R>(executeAction);
			commands.Add(newRelayCommand);
			string propertyName = BaseValidate.GetPropertyName(propertyExpression);
			if (!string.IsNullOrWhiteSpace(propertyName))
			{
				PropertyInfo propertyInfo = GetType().GetProperty(propertyName);

				if (propertyInfo != null)
				{
					propertyInfo.SetValue(this, newRelayCommand, null);
					RaisePropertyChanged(propertyName);
				}
			}
		}

		#endregion

		#region Dispose

		private readonly List<IDisposable> commands = new List<IDisposable>();
		private bool disposed;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed flag turns later calls into no-ops. DoDispose runs first, for both the
		/// explicit and the finalizer path. Recorded commands are disposed only on the explicit
		/// path, where disposing is true.
		/// </summary>
		protected void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}

			DoDispose(disposing);

			if (disposing)
			{
				// Takes the first entry repeatedly and removes it after disposal until the list is
				// empty.
				while (commands.Any())
				{
					IDisposable command = commands.First();
					if (command != null)
					{
						command.Dispose();
						commands.Remove(command);
						command = null;
					}
				}
			}

			disposed = true;
		}

		#endregion

		#region Destructor

		/// <summary>
		/// The finalizer passes false, so only DoDispose(false) runs and the command list is not
		/// touched.
		/// </summary>
		~ViewModelBase()
		{
			Dispose(false);
		}

		protected virtual void DoDispose(bool disposing) { }

		#endregion
	}
}
