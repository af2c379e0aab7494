using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace ObvoTia.AttachedProperties
{
    /// <summary>
    /// Runs an ICommand on MouseDoubleClick of any element whose type exposes that event, not only
    /// ListView.
    /// </summary>
    public static class ListViewExtensions
    {
        //Register the MouseDoubleClick event in ListView, binding ICommand.
        public static ICommand GetDoubleClickCommand(DependencyObject obj)
        {
            return (ICommand)obj.GetValue(DoubleClickCommandProperty);
        }
        public static void SetDoubleClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DoubleClickCommandProperty, value);
        }

        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("DoubleClickCommand", typeof(ICommand), typeof(ListViewExtensions),
                new PropertyMetadata(null, new PropertyChangedCallback(OnDoubleClickChanged)));


        /// <summary>
        /// This function will be invoked when change the DoubleClickCommand property. 
        /// </summary>
        private static void OnDoubleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null)
                return;
            //Use reflection to get the type of the mouse double click event.
            var eventInfo = d.GetType().GetEvent("MouseDoubleClick");
            // Types without MouseDoubleClick are silently ignored. Removing with a freshly created
            // delegate works because delegates to the same static method compare equal.
            if (eventInfo == null)
                return;
            // Create an event handler for the mouse double click event.
            MouseButtonEventHandler handler = new MouseButtonEventHandler(DependencyObject_MouseDoubleClick);
            // When the value has change, check if it is null, 
            // if yes, the old handler will be removed, 
            // if no and the old value was null, add a new handler.
            if (e.NewValue == null)
                eventInfo.RemoveEventHandler(d, handler);
            else if (e.OldValue == null)
                eventInfo.AddEventHandler(d, handler);
        }

        private static void DependencyObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            //Obtain ICommand for the ListView.
            var command = GetDoubleClickCommand(sender as DependencyObject);
            // The command is read at click time, so the current property value is what runs.
            if (command == null)
                return;

            // Passes null as the parameter to both CanExecute and Execute.
            if (command.CanExecute(null))
                command.Execute(null);
        }
    }
}
