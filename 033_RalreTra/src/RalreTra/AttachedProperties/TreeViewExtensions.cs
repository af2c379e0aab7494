/*
 * Attached properties that expose a TreeView's selected item for binding, since
 * TreeView.SelectedItem is read-only. Turning MonitorSelectedItem on subscribes to
 * SelectedItemChanged, and each selection change copies the tree's selected item into the
 * SelectedItem attached property. That property binds two-way by default, so a bound view model
 * receives the selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace RalreTra.AttachedProperties
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a plain binding on SelectedItem push the copied value back to
        /// its source without Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty
            = DependencyProperty.RegisterAttached(
                "SelectedItem",
                typeof(object),
                typeof(TreeViewExtensions),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    SelectedItem_Changed));

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Setting SelectedItem from the binding source changes no tree selection, as this callback
        /// does nothing.
        /// </summary>
        private static void SelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty MonitorSelectedItemProperty
            = DependencyProperty.RegisterAttached(
                "MonitorSelectedItem",
                typeof(bool),
                typeof(TreeViewExtensions),
                new PropertyMetadata(false, MonitorSelectedItem_Changed));

        public static bool GetMonitorSelectedItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorSelectedItemProperty);
        }

        public static void SetMonitorSelectedItem(DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorSelectedItemProperty, value);
        }

        private static void MonitorSelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true on a TreeView subscribes; other elements are ignored.
            if ((bool)e.NewValue == true)
            {
                TreeView tv = d as TreeView;
                if (tv != null)
                {
                    tv.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(tv_SelectedItemChanged);
                }
            }
        }

        private static void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DependencyObject dpSender = sender as DependencyObject;
            if (dpSender != null)
            {
                TreeView treeview = dpSender as TreeView;
                if (treeview != null)
                {
                    // Writes to the tree's own attached value, so the binding must be set on the
                    // TreeView itself.
                    SetSelectedItem(dpSender, treeview.SelectedItem);
                }
            }
        }
    }
}
