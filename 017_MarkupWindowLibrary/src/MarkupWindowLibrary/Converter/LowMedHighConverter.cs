/*
 * Turns an integer match strength into a display label for bindings: 0 gives None, 1 Low, 2 Med
 * and 3 High.
 */
using System;
using System.Windows.Data;

namespace MarkupWindowLibrary.Converter
{
    public class LowMedHighConverter : IValueConverter
    {
        public object Convert
            (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string[] matchStrengthNames = new string[] { "None", "Low", "Med", "High" };
            try
            {
                // A null, a non-int boxed value or an index outside 0..3 throws here and falls
                // back to None; 5 gives None.
                return matchStrengthNames[(int)value];
            }
            catch
            {
                return "None";
            }
        }

        public object ConvertBack
            (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
