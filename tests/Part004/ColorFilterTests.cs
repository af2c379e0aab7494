/*
 * Feeds tiny hand-made colour and gray bitmaps through the hue, value, RGB-lookup, threshold,
 * gamma and brightness-contrast filters and through BitmapConverter, then reads back single pixels
 * to check the levels each produces. The lookup tables are built in the tests themselves, so each
 * expected 0 or 255 follows directly from which table entries were set.
 */
using System.Drawing;
using ImageProcessing.ColorFilter;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class ColorFilterTests
    {
        /// <summary>Left half pure red (hue 0), right half pure green (hue 120).</summary>
        private static Bitmap RedGreen()
        {
            return TestImages.Rgb(8, 4, (x, y) => x < 4 ? Color.FromArgb(200, 0, 0) : Color.FromArgb(0, 200, 0));
        }

        [Fact]
        public void HueFilterPassesTheHueRangeOfTheLookupTable()
        {
            LookUpTable greens = new LookUpTable(360);
            // Hue 0 in the red half falls outside 100..140 and stays 0, while hue 120 in the green
            // half falls inside and maps to 255.
            greens.setRange(100, 140, 255);
            Bitmap result = new HueFilter(greens).Apply(RedGreen());
            Assert.Equal(0, TestImages.Get(result, 1, 1));
            Assert.Equal(255, TestImages.Get(result, 6, 1));
        }

        [Fact]
        public void ValueAndRgbFiltersMapThroughTheirTables()
        {
            byte[] identity = new byte[256];
            for (int i = 0; i < 256; i++) identity[i] = (byte)i;
            Bitmap image = TestImages.Rgb(4, 4, (x, y) => x < 2 ? Color.FromArgb(10, 200, 50) : Color.FromArgb(90, 20, 30));
            Bitmap value = new ValueFilter(new LookUpTable(identity)).Apply(image);
            // With the identity table the result is the largest channel: 200 for (10, 200, 50) and
            // 90 for (90, 20, 30).
            Assert.Equal(200, TestImages.Get(value, 0, 0));
            Assert.Equal(90, TestImages.Get(value, 3, 3));

            // The RGB table is indexed red + green * 256 + blue * 65536; here: "red above 50".
            byte[] rgb = new byte[256 * 256 * 256];
            // i & 0xFF picks out the red part of the index, so the table is 255 wherever red
            // exceeds 50: red 10 gives 0 and red 90 gives 255. The table has 16,777,216 entries,
            // one per colour.
            for (int i = 0; i < rgb.Length; i++) rgb[i] = (i & 0xFF) > 50 ? (byte)255 : (byte)0;
            Bitmap reds = new RgbFilter(rgb).Apply(image);
            Assert.Equal(0, TestImages.Get(reds, 0, 0));
            Assert.Equal(255, TestImages.Get(reds, 3, 3));
        }

        [Fact]
        public void ThresholdBinarisesGrayAndColourImages()
        {
            ThreshHoldFilter filter = new ThreshHoldFilter { ThreshHold = 100 };
            Bitmap gray = TestImages.Gray(4, 1, (x, y) => (byte)(x * 60));
            Bitmap result = filter.Apply(gray);
            // Levels 0, 60, 120 and 180 compared with 100 give 0, 0, 255 and 255.
            Assert.Equal(new byte[] { 0, 0, 255, 255 }, new[] { TestImages.Get(result, 0, 0), TestImages.Get(result, 1, 0), TestImages.Get(result, 2, 0), TestImages.Get(result, 3, 0) });
            // Any channel above the threshold makes a colour pixel white.
            Bitmap colour = filter.Apply(TestImages.Rgb(2, 1, (x, y) => x == 0 ? Color.FromArgb(150, 0, 0) : Color.FromArgb(90, 90, 90)));
            Assert.Equal(255, TestImages.Get(colour, 0, 0));
            // No channel of (90, 90, 90) exceeds 100, so that pixel stays black.
            Assert.Equal(0, TestImages.Get(colour, 1, 0));
        }

        [Fact]
        public void GammaAndBrightnessContrastChangeTheLevels()
        {
            Bitmap gray = TestImages.Rgb(4, 4, (x, y) => Color.FromArgb(128, 128, 128));
            Assert.Equal(128, TestImages.GetRgb(new GammaFilter { Gamma = 1f }.Apply(gray), 1, 1).R);
            int darker = TestImages.GetRgb(new GammaFilter { Gamma = 2f }.Apply(gray), 1, 1).R;
            int brighter = TestImages.GetRgb(new GammaFilter { Gamma = 0.5f }.Apply(gray), 1, 1).R;
            // The check only requires the two gammas to move 128 in opposite directions, not which
            // one darkens.
            Assert.True(darker != brighter && (darker < 128) != (brighter < 128), darker + " / " + brighter);

            // Brightness 0.5 adds a quarter of the range.
            Color bright = TestImages.GetRgb(new BrightnessContrastGammaFilter { Brightness = 0.5f }.Apply(gray), 1, 1);
            Assert.InRange(bright.R, 190, 194);
            // Contrast 0.5 halves the level.
            Color low = TestImages.GetRgb(BrightnessContrastGammaFilter.ApplyStatic(gray, 1f, 0.5f, 1f), 1, 1);
            // 128 halved is 64, and the range allows for rounding.
            Assert.InRange(low.G, 62, 66);
        }

        [Fact]
        public void Convert32bppTo8bGivesTheGrayLevelOfEachColour()
        {
            Bitmap colour = new Bitmap(8, 4, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            for (int y = 0; y < 4; y++)
                for (int x = 0; x < 8; x++)
                    colour.SetPixel(x, y, x < 4 ? Color.FromArgb(255, 0, 0) : Color.FromArgb(0, 0, 255));
            Bitmap gray = BitmapConverter.Convert32bppTo8b(colour);
            Assert.Equal(System.Drawing.Imaging.PixelFormat.Format8bppIndexed, gray.PixelFormat);
            // Pure red gives 76 and pure blue 28, so the conversion weights red well above blue
            // rather than averaging the channels.
            Assert.Equal(76, TestImages.Get(gray, 1, 1));
            Assert.Equal(28, TestImages.Get(gray, 6, 1));
        }

        [Fact]
        public void GammaFilterWithItsDefaultGammaKeepsTheLevels()
        {
            Bitmap gray = TestImages.Rgb(4, 4, (x, y) => Color.FromArgb(128, 128, 128));
            // Left at its default, Gamma must act like 1 and leave 128 unchanged.
            Assert.Equal(128, TestImages.GetRgb(new GammaFilter().Apply(gray), 1, 1).R);
        }
    }
}
