/*
 * Runs the ImageProcessing histogram, resampling, distance-transform, contour and mask helpers on
 * tiny images built by TestImages. The expected values are worked out by hand from the pixel
 * layout, and each test builds its own bitmaps, so the tests share no state.
 */
using System;
using System.Drawing;
using ImageProcessing;
using ImageProcessing.Other;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class HistogramAndShapeTests
    {
        [Fact]
        public void HistogramsCountIntensityHueAndSaturation()
        {
            // 6 pure red pixels (value 200, hue 0, saturation 1) and 10 grey ones (value 50).
            Bitmap image = TestImages.Rgb(4, 4, (x, y) => y * 4 + x < 6 ? Color.FromArgb(200, 0, 0) : Color.FromArgb(50, 50, 50));
            Histogram intensity = Histogram.IntensityHistogramFromBitmap(image, null);
            Assert.Equal(6, intensity.HistogramBins[200]);
            Assert.Equal(10, intensity.HistogramBins[50]);
            // FindMaxBin gives the index of the fullest bin: 10 grey pixels at 50 outnumber 6 red
            // ones at 200.
            Assert.Equal(50, intensity.FindMaxBin());

            Histogram saturation = Histogram.SatHistogramFromBitmap(image, null);
            // The red pixels, saturation 1, land in the last bin, and the grey ones, saturation 0,
            // land in bin 0.
            Assert.Equal(6, saturation.HistogramBins[saturation.NumberOfBins - 1]);
            Assert.Equal(10, saturation.HistogramBins[0]);

            // Only the masked (left) column counts: 3 red, 1 grey.
            Bitmap mask = TestImages.Square(4, 4, new Rectangle(0, 0, 1, 4));
            Histogram hue = Histogram.HueHistogramFromBitmap(image, mask);
            // Bin 0 holds all 4 masked pixels, so the grey pixel, whose hue is undefined, is
            // counted at hue 0 together with the three red ones.
            Assert.Equal(4, hue.HistogramBins[0]);

            NPlot.HistogramPlot plot = intensity.GetHistogramPlot();
            Assert.Same(intensity.HistogramBins, plot.OrdinateData);
        }

        [Fact]
        public void SubSampleAndPixellateHalveTheImage()
        {
            Bitmap image = TestImages.Gray(8, 6, (x, y) => (byte)(x < 4 ? 40 : 240));
            Bitmap sub = new SubSample().Apply(image);
            Assert.Equal(new Size(4, 3), sub.Size);
            // SubSample halves each side, 8x6 to 4x3. Output column 1 comes from input columns 2
            // and 3, which are both 40, and output column 2 comes from columns 4 and 5, which are
            // both 240.
            Assert.Equal(40, TestImages.Get(sub, 1, 1));
            Assert.Equal(240, TestImages.Get(sub, 2, 1));

            // A 2x2 block straddling the 40/240 edge averages to 140.
            Bitmap shifted = TestImages.Gray(8, 6, (x, y) => (byte)(x < 3 ? 40 : 240));
            Bitmap pix = new PixellateDown(2).Apply(shifted);
            Assert.Equal(new Size(4, 3), pix.Size);
            Assert.Equal(40, TestImages.Get(pix, 0, 0));
            // Block column 1 covers input columns 2 and 3, so (2*40 + 2*240) / 4 = 140.
            Assert.Equal(140, TestImages.Get(pix, 1, 0));
            Assert.Equal(240, TestImages.Get(pix, 3, 2));
        }

        [Fact]
        public void DistanceTransformCountsRingsFromTheEdge()
        {
            Bitmap square = TestImages.Square(15, 15, new Rectangle(3, 3, 9, 9));
            Bitmap distance = new DistanceTransformSlow().Apply(square);
            Assert.Equal(0, TestImages.Get(distance, 1, 1));
            Assert.Equal(1, TestImages.Get(distance, 3, 3));
            Assert.Equal(2, TestImages.Get(distance, 4, 7));
            // The square spans columns and rows 3 to 11, and each step inward adds one: the edge
            // reads 1, column 4 reads 2, and the centre 7,7, five steps from the outside at column
            // 2, reads 5.
            Assert.Equal(5, TestImages.Get(distance, 7, 7));
        }

        [Fact]
        public void ContourLinesCloseAroundABrightDisk()
        {
            Bitmap disk = TestImages.Gray(30, 30, (x, y) => (x - 15) * (x - 15) + (y - 15) * (y - 15) <= 64 ? (byte)200 : (byte)0);
            ContourLines lines = new ContourLines(disk, 100);
            // The disk has radius 8 (squared distance up to 64), so level 100 gives one closed
            // contour whose points all lie within 7 to 9.5 of the centre.
            Assert.Single(lines.contours);
            Assert.True(lines.contours[0].Length > 30);
            foreach (var p in lines.contours[0])
            {
                double r = Math.Sqrt((p.X - 15) * (p.X - 15) + (p.Y - 15) * (p.Y - 15));
                Assert.InRange(r, 7.0, 9.5);
            }
        }

        [Fact]
        public void DistanceTransformCapsTheInsideAtMaxDistance()
        {
            Bitmap square = TestImages.Square(15, 15, new Rectangle(3, 3, 9, 9));
            Bitmap distance = new DistanceTransformSlow { MaxDistance = 3 }.Apply(square);
            Assert.Equal(1, TestImages.Get(distance, 3, 3));
            Assert.Equal(3, TestImages.Get(distance, 7, 7));
        }

        [Fact]
        public void HistogramNDWithUnequalBinCounts()
        {
            // 4 bins on the first axis, 2 on the second; one sample in bin (3, 0).
            HistogramND hist = new HistogramND(new double[] { 0, 0 }, new double[] { 4, 2 }, new[] { 4, 2 });
            hist.addValue(new double[] { 3.5, 0.5 });
            Bitmap map = HistogramND.hist2DtoBitamp(hist);
            // Each bin is 1 wide on both axes ((4-0)/4 and (2-0)/2), so 3.5, 0.5 falls in bin (3,
            // 0), which shows as pixel 3,0 of the 4x2 bitmap.
            Assert.Equal(1, map.GetPixel(3, 0).R);
            Assert.Equal(0, map.GetPixel(0, 1).R);

            hist.smoothHistogram();
            // HistogramBins is flat, with the first axis varying fastest: bin (3, 0) is index 3 +
            // 0*4 = 3, and it still holds 1 after smoothing.
            Assert.Equal(1, hist.HistogramBins[3]);

            hist.reset();
            Assert.Equal(0, hist.NumberOfSamples);
            HistogramND other = new HistogramND(new double[] { 0, 0 }, new double[] { 4, 2 }, new[] { 4, 2 });
            other.addValue(new double[] { 0.5, 1.5 });
            other.addValue(new double[] { 0.5, 1.5 });
            hist.addNormalisedHistogram(other);
            // Both samples at 0.5, 1.5 fall in bin (0, 1), flat index 0 + 1*4 = 4, so the reset
            // histogram takes their 2 counts and 2 samples.
            Assert.Equal(2, hist.HistogramBins[4]);
            Assert.Equal(2, hist.NumberOfSamples);
        }

        [Fact]
        public void MinSupportOfAMaskCoversItsLastColumnAndRow()
        {
            // The support is exactly the set rectangle, counting its first and last column and
            // row, and an all-black mask gives Rectangle.Empty.
            Assert.Equal(new Rectangle(2, 1, 3, 2), MaskHelper.GetMinsupport(TestImages.Square(8, 6, new Rectangle(2, 1, 3, 2))));
            Assert.Equal(Rectangle.Empty, MaskHelper.GetMinsupport(TestImages.Gray(8, 6, (x, y) => 0)));
        }
    }
}
