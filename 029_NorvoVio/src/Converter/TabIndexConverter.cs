using System;
using System.Globalization;
using System.Windows.Data;

namespace NorvoVio.Converter
{
    /// <summary>
    /// MainWindowViewModel.SelectedTabIndex numbers the tabs of an older main menu (0 tests, 2
    /// clients, 3 markup, 4 markup controller, 5 staff, 6 table maintenance); the parameter lists
    /// the main window's tab for each of those numbers, e.g. "0,0,1,2,2,3,4".
    /// </summary>
    public class TabIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var tabs = ((string)parameter).Split(',');
            return int.Parse(tabs[(int)value]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
