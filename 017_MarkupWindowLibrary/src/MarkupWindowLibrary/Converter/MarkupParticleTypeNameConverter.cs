/*
 * A multi-binding converter that looks up a particle type's full name. The first bound value is
 * the particle type ID and the second is the collection of particle types to search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using NorvoVio.Models;

namespace MarkupWindowLibrary.Converter
{
    public class MarkupParticleTypeNameConverter : IMultiValueConverter
    {
        public object Convert
            (object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A missing input, a wrong type in either slot or an ID with no match all yield
                // null, so the bound text stays empty rather than the binding failing.
                if (values.Length < 2)
                    return null;

                int particleTypeId = (int)values[0];

                IEnumerable<ParticleType> ptsActive = values[1] as IEnumerable<ParticleType>;
                if (ptsActive == null)
                    return null;

                // If several entries share the ID, the first one in collection order supplies the
                // name.
                var matches = ptsActive.Where(v => v.ParticleTypeID == particleTypeId);
                if (!matches.Any())
                    return null;
                else
                    return matches.First().FullName;
            }
            catch
            {
                return null;
            }
        }

        public object[] ConvertBack
            (object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
