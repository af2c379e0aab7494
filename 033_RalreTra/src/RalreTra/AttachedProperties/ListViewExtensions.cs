/*
 * Attached property that runs an ICommand when its element is double-clicked. Setting a command
 * hooks the element's MouseDoubleClick event through reflection, clearing it unhooks the event,
 * and the shared handler reads the command back from the clicked element before running it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalreTra.AttachedProperties
{
    public static class ListViewExtensions
    {
        public static readonly DependencyProperty DoubleClickCommandProperty =
            DependencyProperty.RegisterAttached("DoubleClickCommand", typeof(ICommand), typeof(ListViewExtensions),
                                                new PropertyMetadata(null, OnDoubleClickChanged));

        public static ICommand GetDoubleClickCommand(DependencyObject obj)
        {
            return (ICommand) obj.GetValue(DoubleClickCommandProperty);
        }

        public static void SetDoubleClickCommand(DependencyObject obj, ICommand value)
        {
            obj.SetValue(DoubleClickCommandProperty, value);
        }

        private static void OnDoubleClickChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d == null)
                return;

            // Reflection lets any element type with a MouseDoubleClick event take part; elements
            // without one are ignored.
            var eventInfo = d.GetType().GetEvent("MouseDoubleClick");
            if (eventInfo == null)
                return;

            var handler = new MouseButtonEventHandler(DependencyObject_MouseDoubleClick);

            // Subscribing only on a change from null avoids stacking handlers when one command
            // replaces another; removal works because a new delegate to the same static method
            // compares equal.
            if (e.NewValue == null)
                eventInfo.RemoveEventHandler(d, handler);
            else if (e.OldValue == null)
                eventInfo.AddEventHandler(d, handler);

        }

        private static void DependencyObject_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var command = GetDoubleClickCommand((DependencyObject)sender);

            object param = null;
            // Only ListViewItem senders pass their data item as the command parameter; other
            // elements pass null.
            if (sender is ListViewItem)
            {
                param = ((ListViewItem) sender).Content;
            }

            if (command == null)
                return;

            if (command.CanExecute(param))
                command.Execute(param);
        }
    }
}
