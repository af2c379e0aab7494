/*
 * Multi-value converter that looks up a ParticleType by the int ID in values[0] among values[1]
 * and returns its FullName. The class is internal, unlike the other two converters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using NorvoVio.Models;

namespace MarkupWindowLibrary.Converter
{
    class ParticleTypeNameConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (values.Length < 2)
                    return null;

                var particleTypeId = (int)values[0];

                var types = values[1] as IEnumerable<ParticleType>;
                if (types == null)
                    return null;

                // Duplicate IDs resolve to the first match, and no match returns null, so the
                // bound target receives a null name.
                var typeCol = types.Where(v => v.ParticleTypeID == particleTypeId);
                if (!typeCol.Any())
                    return null;

                var type = typeCol.First();

                return type.FullName;
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way, so converting back always throws.
            throw new NotImplementedException();
        }
    }
}
