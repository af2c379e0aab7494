using System.Windows;

namespace ObvoTia.AttachedProperties
{
    /// <summary>
    /// IsFocused mirrors focus for bindings, and Focus moves focus when set to true. HookIsFocused
    /// turns the mirroring on.
    /// </summary>
    public static class FocusExtensions
    {
        public static bool GetIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsFocusedProperty);
        }

        /// <summary>
        /// Use the IsFocused property to determine which behind you that it has focus 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(IsFocusedProperty, value);
        }

        // Using a DependencyProperty as the backing store for IsFocused. This enables animation, styling, binding, etc...
        /// <summary>
        /// Use the IsFocused property to determine which behind you that it has focus 
        /// </summary>
        public static readonly DependencyProperty IsFocusedProperty =
            DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusExtensions), new PropertyMetadata(false));

        public static bool GetHookIsFocused(DependencyObject obj)
        {
            return (bool)obj.GetValue(HookIsFocusedProperty);
        }
        /// <summary>
        /// Subscribe the event that let it add the Focus of the control
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetHookIsFocused(DependencyObject obj, bool value)
        {
            obj.SetValue(HookIsFocusedProperty, value);
        }

        public static readonly DependencyProperty HookIsFocusedProperty =
            DependencyProperty.RegisterAttached("HookIsFocused", typeof(bool), typeof(FocusExtensions), new PropertyMetadata(false, (s, e) =>
            {
                UIElement ui = s as UIElement;
                if (ui != null)
                {
                    // The callback runs only on a real change, so handlers are added once for each
                    // false-to-true change, not for every true assignment.
                    if ((bool)e.NewValue)
                    {
                        ui.GotFocus += new RoutedEventHandler(Ui_GotFocus);
                        ui.LostFocus += new RoutedEventHandler(Ui_LostFocus);
                    }
                    else
                    {
                        ui.GotFocus -= Ui_GotFocus;
                        ui.LostFocus -= Ui_LostFocus;
                    }
                }
            }));


        /// <summary>
        /// LostFocus and GotFocus bubble, so a handler on a container also runs when a descendant
        /// loses or gains focus; sender is still the container.
        /// </summary>
        private static void Ui_LostFocus(object sender, RoutedEventArgs e)
        {
            FocusExtensions.SetIsFocused(sender as DependencyObject, false);

            // Resetting Focus to false lets a later true assignment count as a change and move
            // focus again.
            FocusExtensions.SetFocus(sender as DependencyObject, false);
        }

        private static void Ui_GotFocus(object sender, RoutedEventArgs e)
        {
            FocusExtensions.SetIsFocused(sender as DependencyObject, true);

            FocusExtensions.SetFocus(sender as DependencyObject, true);
        }

        /// <summary>
        /// Use the Focus property to give it focus 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns>If it is true, the UIElement will be focused.</returns>
        public static bool GetFocus(DependencyObject obj)
        {
            return (bool)obj.GetValue(FocusProperty);
        }


        /// <summary>
        /// Use the Focus property to give it focus 
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value">If it is true, the UIElement will be focused.</param>
        public static void SetFocus(DependencyObject obj, bool value)
        {
            obj.SetValue(FocusProperty, value);
        }

        public static readonly DependencyProperty FocusProperty =
            DependencyProperty.RegisterAttached("Focus", typeof(bool), typeof(FocusExtensions), new PropertyMetadata(false, (s, e) =>
            {
                UIElement ui = s as UIElement;
                bool newV = (bool)e.NewValue;
                bool oldV = (bool)e.OldValue;
                // Acts only on a false-to-true change and skips an element that already has focus.
                // The target is cast without a check, so it must be a UIElement.
                if (newV && !oldV && !ui.IsFocused)
                {
                    ui.Focus();
                }
            }));



    }
}
