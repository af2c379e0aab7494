/*
 * Multi-value converter that finds the ParticleType in values[1] whose ID matches values[0] and
 * returns its MarkSize as a double stroke size. Too few values, a non-collection, no match or any
 * exception gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using NorvoVio.Models;

namespace MarkupWindowLibrary.Converter
{
    public class MarkupStrokeSizeConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Length < 2)
                    return null;

                // This is an unboxing cast, so a null or non-int value throws, and the catch turns
                // that into null.
                var particleTypeId = (int)values[0];

                var types = values[1] as IEnumerable<ParticleType>;
                if (types == null)
                    return null;

                var typeCol = types.Where(v => v.ParticleTypeID == particleTypeId);
                if (!typeCol.Any())
                    return null;

                var type = typeCol.First();

                return (double)type.MarkSize;
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way, so ConvertBack always throws.
            throw new NotImplementedException();
        }
    }
}
