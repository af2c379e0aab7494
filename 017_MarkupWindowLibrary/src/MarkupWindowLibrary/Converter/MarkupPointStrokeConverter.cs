/*
 * WPF multi-value converter that turns a particle type ID plus a collection of ParticleType
 * records into a solid brush of that type's RGB colour. It expects values[0] to be a boxed int ID
 * and values[1] to be an IEnumerable<ParticleType>. Too few values, a missing type or any
 * exception yields null rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using NorvoVio.Models;

namespace MarkupWindowLibrary.Converter
{
    public class MarkupPointStrokeConverter : IMultiValueConverter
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

                // If several types share the ID, the first one in collection order is used.
                var typeCol = types.Where(v => v.ParticleTypeID == particleTypeId);
                if (!typeCol.Any())
                    return null;

                var type = typeCol.First();

                return new SolidColorBrush(Color.FromRgb((byte)type.R, (byte)type.G, (byte)type.B));
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only, so converting back always throws.
            throw new NotImplementedException();
        }
    }
}
