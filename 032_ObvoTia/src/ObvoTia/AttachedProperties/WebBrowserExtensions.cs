/*
 * Lets a WebBrowser show an HTML string through the attached Source property. Each non-null new
 * value is rendered with NavigateToString; other element types and null values are ignored, so
 * setting Source back to null leaves the last page showing.
 */
using System.Windows;
using System.Windows.Controls;

namespace ObvoTia.AttachedProperties
{
    public static class WebBrowserExtensions
    {
        public static string GetSource(DependencyObject obj)
        {
            return (string)obj.GetValue(SourceProperty);
        }

        public static void SetSource(DependencyObject obj, string value)
        {
            obj.SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Add Data Source to WebView
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.RegisterAttached("Source", typeof(string), typeof(WebBrowserExtensions),
                new PropertyMetadata(null, new PropertyChangedCallback(Source_Updated)));
        private static void Source_Updated(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as WebBrowser;
            if (view != null && e.NewValue != null)
            {
                // Renders the string as document markup rather than loading it as an address.
                view.NavigateToString(e.NewValue as string);
                view.UpdateLayout();
            }
        }
    }
}
