using System.Globalization;

namespace RalreTra.Helpers
{
	public static class ImageHelper
	{
		private static readonly string[] Units = { "B", "KB", "MB", "GB", "TB" };

		/// <summary>
		/// A byte count for display in upload and download progress, in steps of 1024:
		/// 512 gives "512 B", 1536 gives "1.5 KB", 5242880 gives "5 MB".
		/// </summary>
		public static string BytesValueToString(long numBytes)
		{
			double value = numBytes;
			int unit = 0;
			while (System.Math.Abs(value) >= 1024 && unit < Units.Length - 1)
			{
				value /= 1024;
				unit++;
			}
			return value.ToString("0.##", CultureInfo.CurrentCulture) + " " + Units[unit];
		}
	}
}
