using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace NorvoVio
{
    /// <summary>
    /// Writes a list as CSV: a header row with the public property names of the item type, then
    /// one row per item with those properties' values. Every field is quoted and quotes inside a
    /// value are doubled, so commas and line breaks in values stay inside their field.
    /// </summary>
    public static class ExportCollectionAsCSV
    {
        public static void WriteToFile<T>(StreamWriter writer, IEnumerable<T> items)
        {
            PropertyInfo[] properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(v => v.CanRead && v.GetIndexParameters().Length == 0)
                .ToArray();

            writer.WriteLine(string.Join(",", properties.Select(v => Quote(v.Name))));

            foreach (T item in items)
            {
                writer.WriteLine(string.Join(",", properties.Select(v => Quote(item == null ? null : v.GetValue(item, null)))));
            }

            writer.Flush();
        }

        private static string Quote(object value)
        {
            string text = value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture);
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }
    }
}
