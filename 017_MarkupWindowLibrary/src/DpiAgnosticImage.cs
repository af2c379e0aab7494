/*
 * Sizes an image by its bitmap's pixel count rather than the DPI stored in the file.
 * MeasureOverride takes the pixel size, divides it by the device scale from GetDpiScale, and
 * rounds when layout rounding is on; ArrangeOverride returns that measured size rounded.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

public class DpiAgnosticImage : Image
{
    protected override Size MeasureOverride(Size constraint)
    {
        var bitmap = Source as BitmapImage;
        // Sources that are not a BitmapImage fall back to Image's own measure and are left
        // unscaled.
        var size = bitmap == null ? base.MeasureOverride(constraint) : new Size(bitmap.PixelWidth, bitmap.PixelHeight);

        var scale = GetDpiScale(this);
        if (bitmap != null) {
            // Example: a 200x100 bitmap at scale 1.5 measures 133.33x66.67 units, which then fill
            // exactly 200x100 device pixels.
            size = new Size(size.Width / scale.Width, size.Height / scale.Height);
        }
        if (UseLayoutRounding) {
            size.Width = Math.Round(size.Width);
            size.Height = Math.Round(size.Height);
        }
        return size;
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        return new Size(Math.Round(DesiredSize.Width), Math.Round(DesiredSize.Height));
    }

    public static Size GetDpiScale(Visual visual)
    {
        // FromVisual returns null while the control is not in a shown window; a scale of 1 is
        // used until it is connected.
        var presentationSource = PresentationSource.FromVisual(visual);
        if (presentationSource == null || presentationSource.CompositionTarget == null) {
            return new Size(1.0, 1.0);
        }
        return new Size(
            presentationSource.CompositionTarget.TransformToDevice.M11,
            presentationSource.CompositionTarget.TransformToDevice.M22
        );
    }

}
