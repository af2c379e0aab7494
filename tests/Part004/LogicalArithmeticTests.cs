/*
 * Exercises the pixel-wise logical and arithmetic filters on two 10x6 gray images. A is split into
 * 200 and 50 by column and B into 100 and 0 by row, so each expected value is a min, max,
 * difference or copy of known levels. Separate tests cover overlay placement, masks built from
 * rectangles, gray mixed with colour, and wider second images. Masked variants take a flat pixel
 * index from MaskHelper.GetMaskIndex for the relevant pixel format. The last test checks that gray
 * outputs carry a gray palette.
 */
using System.Drawing;
using ImageProcessing.Logical;
using ImageProcessing.Mathematical;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class LogicalArithmeticTests
    {
        // A: 200 left of column 5, 50 right of it. B: 100 in the top 3 rows, 0 below.
        private static Bitmap A() { return TestImages.Gray(10, 6, (x, y) => x < 5 ? (byte)200 : (byte)50); }
        private static Bitmap B() { return TestImages.Gray(10, 6, (x, y) => y < 3 ? (byte)100 : (byte)0); }

        [Fact]
        public void AndOrTakeMinimumAndMaximum()
        {
            Bitmap and = new FastAnd(B()).Apply(A());
            // FastAnd takes the per-pixel minimum: min(200, 100) = 100, min(200, 0) = 0 and
            // min(50, 100) = 50.
            Assert.Equal(100, TestImages.Get(and, 1, 1));
            Assert.Equal(0, TestImages.Get(and, 1, 4));
            Assert.Equal(50, TestImages.Get(and, 8, 1));
            Bitmap or = new FastOr(B()).Apply(A());
            // FastOr takes the maximum: max(200, 100) = 200, max(50, 100) = 100 and max(50, 0) =
            // 50.
            Assert.Equal(200, TestImages.Get(or, 1, 1));
            Assert.Equal(100, TestImages.Get(or, 8, 1));
            Assert.Equal(50, TestImages.Get(or, 8, 4));
        }

        [Fact]
        public void MergeAndIntersectPlaceASmallOverlay()
        {
            // A 3x2 overlay of 120 at (6, 2): rows outside it are copied from the source.
            Bitmap overlay = TestImages.Gray(3, 2, (x, y) => 120);
            Bitmap merged = new Merge(overlay) { OverlayPos = new Point(6, 2) }.Apply(A());
            // The overlay covers x 6..8 and y 2..3, so (7, 3) is inside it and (7, 4) just below.
            Assert.Equal(120, TestImages.Get(merged, 7, 3));
            Assert.Equal(50, TestImages.Get(merged, 7, 4));
            Assert.Equal(200, TestImages.Get(merged, 0, 0));
            Assert.Equal(50, TestImages.Get(merged, 9, 5));
            Bitmap intersected = new Intersect(overlay) { OverlayPos = new Point(2, 2) }.Apply(A());
            // Here the overlay covers x 2..4 and y 2..3, so (3, 3) gets 120, while rows 0 and 5
            // keep A's levels.
            Assert.Equal(120, TestImages.Get(intersected, 3, 3));
            Assert.Equal(200, TestImages.Get(intersected, 3, 0));
            Assert.Equal(50, TestImages.Get(intersected, 8, 5));
        }

        [Fact]
        public void MaskReplaceRemoveAndInvert()
        {
            Bitmap mask = TestImages.Square(10, 6, new Rectangle(0, 0, 10, 3));
            // The mask is white in rows 0..2, so A is kept there and zeroed below.
            Bitmap masked = new Mask(mask).Apply(A());
            Assert.Equal(200, TestImages.Get(masked, 1, 1));
            Assert.Equal(0, TestImages.Get(masked, 1, 4));

            Bitmap colour = TestImages.Rgb(10, 6, (x, y) => Color.FromArgb(10, 20, 30));
            // Pixels under the mask get the given red, and the rest keep (10, 20, 30).
            Bitmap replaced = new Replace(mask, Color.FromArgb(255, 0, 0)).Apply(colour);
            Assert.Equal(Color.FromArgb(255, 0, 0), TestImages.GetRgb(replaced, 4, 1));
            Assert.Equal(Color.FromArgb(10, 20, 30), TestImages.GetRgb(replaced, 4, 4));

            // The 2x2 overlay placed at (1, 1) zeroes those source pixels.
            Bitmap removed = new Remove(TestImages.Gray(2, 2, (x, y) => 255), new Point(1, 1)).Apply(A());
            Assert.Equal(0, TestImages.Get(removed, 2, 2));
            // (2, 2) lies inside x 1..2, y 1..2 and is zeroed; (3, 3) lies outside and keeps 200.
            Assert.Equal(200, TestImages.Get(removed, 3, 3));

            Bitmap inverted = new Invert().Apply(A());
            // Inversion gives 255 - 200 = 55 and 255 - 50 = 205.
            Assert.Equal(55, TestImages.Get(inverted, 0, 0));
            Assert.Equal(205, TestImages.Get(inverted, 9, 0));
        }

        [Fact]
        public void DifferenceMinAndMax()
        {
            Bitmap diff = new Difference(B()).Apply(A());
            // Absolute differences: |200 - 100| = 100, |50 - 100| = 50 and |200 - 0| = 200.
            Assert.Equal(100, TestImages.Get(diff, 0, 0));
            Assert.Equal(50, TestImages.Get(diff, 9, 0));
            Assert.Equal(200, TestImages.Get(diff, 0, 5));

            Bitmap min = new Min(120).Apply(A());
            // Min with a constant clips A at 120, so 200 becomes 120 and 50 stays.
            Assert.Equal(120, TestImages.Get(min, 0, 0));
            Assert.Equal(50, TestImages.Get(min, 9, 0));
            Bitmap max = new Max(B()).Apply(A());
            Assert.Equal(200, TestImages.Get(max, 0, 0));
            Assert.Equal(100, TestImages.Get(max, 9, 0));
        }

        [Fact]
        public void AndOfAGraySourceAndAColourOverlayIsInColour()
        {
            Bitmap and = new FastAnd(TestImages.Rgb(10, 6, (x, y) => Color.FromArgb(100, 150, 30))).Apply(A());
            // The gray level stands for every channel and the minimum is taken per channel: 200
            // against (100, 150, 30) keeps the colour, and 50 gives (50, 50, 30).
            Assert.Equal(Color.FromArgb(100, 150, 30), TestImages.GetRgb(and, 1, 1));
            Assert.Equal(Color.FromArgb(50, 50, 30), TestImages.GetRgb(and, 8, 1));
        }

        [Fact]
        public void MaxOfAGraySourceAndAColourImageIsInColour()
        {
            Bitmap max = new Max(TestImages.Rgb(10, 6, (x, y) => Color.FromArgb(100, 150, 30))).Apply(A());
            // Per-channel maximum: 200 lifts every channel to 200, while 50 only raises blue,
            // giving (100, 150, 50).
            Assert.Equal(Color.FromArgb(200, 200, 200), TestImages.GetRgb(max, 1, 1));
            Assert.Equal(Color.FromArgb(100, 150, 50), TestImages.GetRgb(max, 8, 1));

            // Masked, with a wider other image: only (1, 3) is written, from the other's (1, 3).
            Bitmap mask = TestImages.Square(10, 6, new Rectangle(1, 3, 1, 1));
            Bitmap wide = TestImages.Rgb(20, 6, (x, y) => Color.FromArgb(y == 3 ? 250 : 0, x * 10, 10));
            Bitmap masked = new Max(wide)
            {
                MaskIndexRGB = ImageProcessing.MaskHelper.GetMaskIndex(mask, System.Drawing.Imaging.PixelFormat.Format24bppRgb),
                MaskIndex = ImageProcessing.MaskHelper.GetMaskIndex(mask, System.Drawing.Imaging.PixelFormat.Format8bppIndexed),
            }.Apply(A());
            // The wide image at (1, 3) is (250, 10, 10), so its max with 200 is (250, 200, 200).
            // Unlisted pixels such as (1, 2) come out black.
            Assert.Equal(Color.FromArgb(250, 200, 200), TestImages.GetRgb(masked, 1, 3));
            Assert.Equal(Color.FromArgb(0, 0, 0), TestImages.GetRgb(masked, 1, 2));
        }

        [Fact]
        public void MaskTakesAColourMask()
        {
            Bitmap mask = TestImages.Rgb(10, 6, (x, y) => y < 3 ? Color.White : Color.Black);
            Bitmap masked = new Mask(mask).Apply(A());
            // White rows of a colour mask keep the pixel and black rows clear it, for gray and
            // colour sources alike.
            Assert.Equal(200, TestImages.Get(masked, 1, 1));
            Assert.Equal(0, TestImages.Get(masked, 1, 4));
            Bitmap colour = new Mask(mask).Apply(TestImages.Rgb(10, 6, (x, y) => Color.FromArgb(10, 20, 30)));
            Assert.Equal(Color.FromArgb(10, 20, 30), TestImages.GetRgb(colour, 4, 1));
            Assert.Equal(Color.FromArgb(0, 0, 0), TestImages.GetRgb(colour, 4, 4));
        }

        [Fact]
        public void MaskedFiltersReadAWiderOtherImageAtTheSamePixel()
        {
            // Only pixel (1, 3) is listed; the other image is 20 wide, so its rows are longer.
            int[] index = ImageProcessing.MaskHelper.GetMaskIndex(TestImages.Square(10, 6, new Rectangle(1, 3, 1, 1)), System.Drawing.Imaging.PixelFormat.Format8bppIndexed);
            Bitmap wide = TestImages.Gray(20, 6, (x, y) => y < 3 ? (byte)100 : (byte)0);
            // Reading at the source's shorter row length would land in row 1 of the wide image,
            // where the level is 100. The wide image's (1, 3) is 0, so the difference is |200 - 0|
            // = 200 and And and Min both give 0.
            Bitmap diff = new Difference(wide) { MaskIndex = index }.Apply(A());
            Assert.Equal(200, TestImages.Get(diff, 1, 3));
            Assert.Equal(0, TestImages.Get(new FastAnd(wide) { MaskIndex = index }.Apply(A()), 1, 3));
            Assert.Equal(0, TestImages.Get(new Min(wide) { MaskIndex = index }.Apply(A()), 1, 3));
        }

        [Fact]
        public void GrayResultsGetAGrayPalette()
        {
            Bitmap[] results =
            {
                new FastAnd(B()).Apply(A()), new FastOr(B()).Apply(A()), new Invert().Apply(A()),
                new Replace(B(), Color.White).Apply(A()), new Min(120).Apply(A()),
                new Max(B()).Apply(A()), new Difference(B()).Apply(A()),
            };
            foreach (Bitmap result in results)
                Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), result.Palette.Entries[100].ToArgb());
        }
    }
}
