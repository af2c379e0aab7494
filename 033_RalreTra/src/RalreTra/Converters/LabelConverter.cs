using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using FecpakG2DataSync.Entities;

namespace RalreTra.Converters
{
	/// <summary>
	/// A client's own name for a label: value is the client's labels, parameter the label's
	/// original name (e.g. "Breed"). The alternative name is given where one is set, otherwise
	/// the original name.
	/// </summary>
	public class LabelConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string original = parameter as string;
			var labels = value as IEnumerable<LabelLookup>;
			var label = labels?.FirstOrDefault(l => string.Equals(l.OriginalLabelName, original, StringComparison.OrdinalIgnoreCase));
			return label != null && !string.IsNullOrWhiteSpace(label.AlternativeLabelName) ? label.AlternativeLabelName : original;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
