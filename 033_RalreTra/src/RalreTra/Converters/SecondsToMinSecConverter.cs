/*
 * Turns a bound number of seconds into m:ss text, one way only; the binding overload turns the
 * value into an int, and the int overload builds the text.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RalreTra.Converters
{
	/// <summary>
	/// Shows a number of seconds as minutes and seconds: 125 gives "2:05", 3600 gives "60:00".
	/// </summary>
	public class SecondsToMinSecConverter : IValueConverter
	{
		public object Convert(int seconds)
		{
			// The sign is split off so that minutes and seconds come out positive: -65 gives
			// "-1:05", where -65 / 60 and -65 % 60 would give "-1:-05".
			string sign = seconds < 0 ? "-" : "";
			int total = Math.Abs(seconds);
			return string.Format(CultureInfo.InvariantCulture, "{0}{1}:{2:00}", sign, total / 60, total % 60);
		}

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}
			return Convert(System.Convert.ToInt32(value, CultureInfo.InvariantCulture));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
