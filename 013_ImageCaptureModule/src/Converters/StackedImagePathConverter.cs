/*
 * Turns a folder path bound from the view into a frozen bitmap of the stacked JPEG inside that
 * folder; a null or empty path gives null, and converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace ImageCaptureModule.Converters
{
    public class StackedImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string imgPath = value as string;
            if (string.IsNullOrEmpty(imgPath))
                return null;
            string imgName = string.Format(@"{0}\images FocusStacked.jpg", value);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
            // OnLoad reads the whole image during EndInit, so the file is not held open after
            // conversion.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.UriSource = new Uri(imgName, UriKind.RelativeOrAbsolute);
            bi.EndInit();
            // Freezing makes the bitmap read-only and usable from threads other than the one that
            // created it.
            bi.Freeze();

            return bi;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
