/*
 * A two-way converter that reports true when the bound value's text equals the converter parameter
 * and, on the way back, writes the parameter to the source.
 */
using System;
using System.Windows.Data;

namespace MarkupWindowLibrary.Converter
{
    public class NumberParameterBindConverter : IValueConverter
    {
        public object Convert
            (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool isVisible = false;

            if (value == null)
            {
                if (parameter == null)
                    isVisible = true;
            }
            else
                isVisible = value.ToString().Equals(parameter);

            return isVisible;
        }

        public object ConvertBack
            (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False returns Binding.DoNothing, which leaves the source value unchanged.
            if ((bool)value)
                return parameter;
            else
                return Binding.DoNothing;
        }
    }
}
