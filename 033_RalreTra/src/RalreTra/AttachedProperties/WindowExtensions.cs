/*
 * Attached property that makes any UIElement close a given window when the left mouse button is
 * released over it. Each change of the property adds a new MouseLeftButtonUp handler that captures
 * the window from that change.
 */
using System.Windows;

namespace RalreTra.AttachedProperties
{
    public static  class WindowExtensions
    {
        public static readonly DependencyProperty CloseButtonWindowProperty =
         DependencyProperty.RegisterAttached("CloseButtonWindow",
                                              typeof(System.Windows.Window),
                                              typeof(WindowExtensions),
                                              new FrameworkPropertyMetadata(null,
                                                                            new PropertyChangedCallback(CloseButtonWindowChanged)));

        public static Window GetCloseButtonWindow(DependencyObject dp)
        {
            return (Window)dp.GetValue(CloseButtonWindowProperty);
        }

        public static void SetCloseButtonWindow(DependencyObject dp, Window value)
        {
            dp.SetValue(CloseButtonWindowProperty, value);
        }

        private static void CloseButtonWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The cast throws if the property is attached to something that is not a UIElement.
            UIElement controlButton = (UIElement)d;
            Window closeWindow = (Window)e.NewValue;

            // The lambda keeps the window captured here, so a later change adds another handler
            // rather than replacing this one; a handler captured with null does nothing.
            controlButton.MouseLeftButtonUp += (s, ea) =>
                                             {
                                                 if (closeWindow != null)
                                                     closeWindow.Close();
                                             };
        }

    }
}
