/*
 * Lets any UIElement close a chosen Window: assigning the attached CloseButtonWindow hooks the
 * element's MouseLeftButtonUp, so releasing the left button over it calls Close on that window.
 */
using System.Windows;

namespace ObvoTia.AttachedProperties
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Use the CloseButtonWindow of Attached property to define the object be subcribed close button mouse left button up event. 
        /// </summary>
        public static readonly DependencyProperty CloseButtonWindowProperty =
            DependencyProperty.RegisterAttached("CloseButtonWindow", typeof(Window), typeof(WindowExtensions), new FrameworkPropertyMetadata(null, CloseButtonWindowChanged));

        static void CloseButtonWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The direct cast throws InvalidCastException when the property is set on an object
            // that is not a UIElement.
            var element = (UIElement)d;
            var window = (Window)e.NewValue;
            // The lambda captures the window from this change; a null value adds a handler that
            // does nothing.
            element.MouseLeftButtonUp += (s, ea) => { if (window != null) window.Close(); };
        }
        public static Window GetCloseButtonWindow(DependencyObject dp)
        {
            return (Window)dp.GetValue(CloseButtonWindowProperty);
        }
        public static void SetCloseButtonWindow(DependencyObject dp, Window value)
        {
            dp.SetValue(CloseButtonWindowProperty, value);
        }


    }
}
