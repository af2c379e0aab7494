/*
 * Checks the binary and grey-level morphology filters on small masks from TestImages. A 5x5 square
 * is grown or shrunk by one ring, and images are dilated and eroded with a 5-wide disk kernel
 * taken from KernelDisk.
 */
using System.Drawing;
using ImageProcessing;
using Xunit;

namespace Enterprise.Tests.Part004
{
    public class MorphologyTests
    {
        private static Bitmap FiveByFive()
        {
            return TestImages.Square(20, 20, new Rectangle(8, 8, 5, 5));
        }

        [Fact]
        public void BinaryGrowAndShrinkAddAndRemoveOneRing()
        {
            // One ring added around 5x5 gives 7x7 = 49 set pixels, and one removed gives 3x3 = 9.
            // The plain and MainlyBlackFast variants must agree.
            Assert.Equal(49, TestImages.CountSet(new BinaryGrow().Apply(FiveByFive())));
            Assert.Equal(9, TestImages.CountSet(new BinaryShrink().Apply(FiveByFive())));
            Assert.Equal(49, TestImages.CountSet(new BinaryGrowMainlyBlackFast().Apply(FiveByFive())));
            Assert.Equal(9, TestImages.CountSet(new BinaryShrinkMainlyBlackFast().Apply(FiveByFive())));
        }

        [Fact]
        public void DilationAndErosionWithDiskKernel()
        {
            Bitmap disk = KernelDisk.GetDisk(5);
            short[,] kernel = new short[5, 5];
            int diskPixels = 0;
            // Copies the disk bitmap into a 0/1 kernel indexed row first, and counts its pixels so
            // the dilated blob can be compared with it.
            for (int r = 0; r < 5; r++)
                for (int c = 0; c < 5; c++)
                    if (TestImages.Get(disk, c, r) != 0) { kernel[r, c] = 1; diskPixels++; }

            // A single bright pixel dilated by the disk becomes the disk.
            Bitmap dot = TestImages.Gray(15, 15, (x, y) => (x == 7 && y == 7) ? (byte)200 : (byte)10);
            Bitmap dilated = new Dilation(kernel).Apply(dot);
            Assert.Equal(diskPixels, TestImages.CountSet(new ImageProcessing.ColorFilter.ThreshHoldFilter { ThreshHold = 100 }.Apply(dilated)));
            // Column 9 lies 2 right of the dot and column 10 lies 3 right, so the disk reaches the
            // first but not the second.
            Assert.Equal(200, TestImages.Get(dilated, 9, 7));
            Assert.Equal(10, TestImages.Get(dilated, 10, 7));

            // Eroding a 9x9 square by the disk leaves its 5x5 middle.
            Bitmap square = TestImages.Square(15, 15, new Rectangle(3, 3, 9, 9));
            Bitmap eroded = new Erosion(kernel).Apply(square);
            Assert.Equal(25, TestImages.CountSet(eroded));
            Assert.Equal(255, TestImages.Get(eroded, 7, 7));
        }
    }
}
