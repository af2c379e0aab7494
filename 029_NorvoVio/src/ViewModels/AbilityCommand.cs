/*
 * Wraps a delegate as a WPF ICommand whose availability comes from a bindable IsEnabled dependency
 * property. When a Binding is passed in, IsEnabled tracks its source, and every change to
 * IsEnabled raises CanExecuteChanged so command-bound controls query CanExecute again.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

namespace NorvoVio.ViewModels
{
    public class AbilityCommand : DependencyObject, ICommand
    {
        /// <summary>
        /// Without a binding, IsEnabled keeps the bool default of false, so CanExecute reports
        /// false until IsEnabled is set.
        /// </summary>
        public AbilityCommand(Action<object> executeDelegate)
            : this(executeDelegate, null)
        {

        }

        public AbilityCommand(Action<object> executeDelegate, Binding isEnabledBinding)
        {
            _executeDelegate = executeDelegate;

            if (isEnabledBinding != null)
            {
                BindingOperations.SetBinding(this, AbilityCommand.IsEnabledProperty, isEnabledBinding);
            }
        }

        Action<object> _executeDelegate;

        void ICommand.Execute(object parameter)
        {
            _executeDelegate(parameter);
        }

        /// <summary>
        /// The parameter is ignored; availability depends only on IsEnabled.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return IsEnabled;
        }

        public event EventHandler CanExecuteChanged;

        private void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, new EventArgs());
        }

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(AbilityCommand),
            new PropertyMetadata(OnIsEnabledChanged));

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// WPF calls this only when the effective value changes, such as a bound source going from
        /// false to true.
        /// </summary>
        static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            (d as AbilityCommand).RaiseCanExecuteChanged();
        }


    }
}
