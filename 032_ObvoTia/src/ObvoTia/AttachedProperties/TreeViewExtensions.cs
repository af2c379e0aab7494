using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ObvoTia.AttachedProperties
{
    /// <summary>
    /// Exposes TreeView's read-only SelectedItem as a bindable attached property. It updates only
    /// after MonitorSelectedItem has been set to true.
    /// </summary>
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Add the Attached Property of Selected item to TreeView
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(TreeViewExtensions),
                new FrameworkPropertyMetadata(null,
                        FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                        new PropertyChangedCallback(SelectedItem_Changed)));

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Add a propertyChangedCalback that the Property Change which be invoked
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void SelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Add the Attached Property of Selected item to TreeView
        /// </summary>
        public static readonly DependencyProperty MonitorSelectedItemProperty =
              DependencyProperty.RegisterAttached("MonitorSelectedItem", typeof(bool), typeof(TreeViewExtensions),
                  new PropertyMetadata(false,
                          new PropertyChangedCallback(MonitorSelectedItem_Changed)));

        public static bool GetMonitorSelectedItem(DependencyObject obj)
        {
            return (bool)obj.GetValue(MonitorSelectedItemProperty);
        }

        public static void SetMonitorSelectedItem(DependencyObject obj, bool value)
        {
            obj.SetValue(MonitorSelectedItemProperty, value);
        }

        /// <summary>
        ///(Active the TreeViewItem)Add a propertyChangedCalback that the Property Change which be invoked
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void MonitorSelectedItem_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true on a TreeView attaches the handler; a change to false detaches
            // nothing.
            var monitor = (bool)e.NewValue;
            if (monitor)
            {
                if (d is TreeView treeView)
                {
                    treeView.SelectedItemChanged += tv_SelectedItemChanged;
                }
            }
        }

        /// <summary>
        /// Add a event handler that set the Attached Property when selected item be changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            DependencyObject d = sender as DependencyObject;
            if (d != null)
            {
                if (d is TreeView treeView)
                {
                    // Copies the tree's selection into the attached property, which is null when
                    // nothing is selected. It binds two-way by default, so a binding pushes the
                    // item to its source without Mode=TwoWay.
                    SetSelectedItem(d, treeView.SelectedItem);
                }
            }
        }
    }
}
