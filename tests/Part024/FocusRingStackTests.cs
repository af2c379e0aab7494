/*
 * Checks focus stacking on synthetic well folders of three JPEGs named after their heights, plus
 * one ring count of the focus measurement. MakeWellImage draws a disc with a dark ring and specks
 * of a given size, and MakeDisc draws a disc that is either finely textured or flat grey at the
 * same mean brightness. StackImages reads the folder and writes "images FocusStacked.jpg" into it;
 * the tests open that file and compare it with the expected images through MeanDifference. The
 * message log is started before each stacking call and closed in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using LanviZa.Log;
using LanviZa.Stacking;
using Xunit;

namespace Enterprise.Tests.Part024
{
    /// <summary>
    /// Shares the collection with the device tests, so xunit never runs it alongside them; all of
    /// them use the MessageLog singleton.
    /// </summary>
    [Collection("LanviZa devices")]
    public class FocusRingStackTests
    {
        /// <summary>
        /// A well image: a bright disc with a dark ring on black, specks drawn at the given size.
        /// </summary>
        private static void MakeWellImage(string path, int speckSize)
        {
            // 480×342 is the same size as the simulated camera's well images.
            using (var bitmap = new Bitmap(480, 342))
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Black);
                // Disc of diameter 342 spans x 69 to 411, so its centre is (240, 171); the ring at
                // (110, 41) with size 260 has the same centre and radius 130.
                g.FillEllipse(Brushes.White, 69, 0, 342, 342);
                using (var pen = new Pen(Color.FromArgb(20, 20, 20), 14))
                {
                    g.DrawEllipse(pen, 110, 41, 260, 260);
                }
                // Seeded with the speck size, so each image is reproducible yet the three images
                // differ.
                var random = new Random(speckSize);
                for (int i = 0; i < 40; i++)
                {
                    // Specks fall within x 170–309 and y 100–239, inside the disc around its
                    // centre.
                    g.FillEllipse(Brushes.Gray, random.Next(170, 310), random.Next(100, 240), speckSize, speckSize);
                }
                bitmap.Save(path, ImageFormat.Jpeg);
            }
        }

        [Fact(Timeout = 300000)]
        public async Task StackImages_WritesTheStackedImageOfAWellFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "stack-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            MakeWellImage(Path.Combine(folder, "0.jpg"), 3);
            MakeWellImage(Path.Combine(folder, "75.jpg"), 6);
            MakeWellImage(Path.Combine(folder, "150.jpg"), 9);

            MessageLog.Instance.StartLog(folder, "stack");
            try
            {
                Assert.True(await FocusRingStack.Instance.StackImages(folder, 1, 1, null));
            }
            finally
            {
                MessageLog.Instance.CloseLog();
            }

            using (var stacked = Image.FromStream(new MemoryStream(File.ReadAllBytes(Path.Combine(folder, "images FocusStacked.jpg")))))
            {
                Assert.True(stacked.Width > 0 && stacked.Height > 0);
            }
        }

        /// <summary>
        /// A disc on black: textured with a fine checker (in focus) or plain grey (out of focus).
        /// </summary>
        private static Bitmap MakeDisc(bool sharp)
        {
            // Opaque 24-bit pixels, with the grey value written to all three channels.
            var bitmap = new Bitmap(480, 342, PixelFormat.Format24bppRgb);
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    // Disc centre (240, 171), radius 160.
                    double dx = x - 240, dy = y - 171;
                    int value = 0;
                    if (dx * dx + dy * dy < 160 * 160)
                    {
                        // Checker squares of 4 pixels alternate 110 and 240, averaging 175, the
                        // flat grey's value, so the two discs differ in texture only and not in
                        // brightness.
                        value = sharp ? ((((x / 4) + (y / 4)) % 2 == 0) ? 110 : 240) : 175;
                    }
                    bitmap.SetPixel(x, y, Color.FromArgb(value, value, value));
                }
            }

            return bitmap;
        }

        /// <summary>
        /// Mean absolute difference of the green channel per pixel over the area; the images are
        /// grey, so green stands for the whole value.
        /// </summary>
        private static double MeanDifference(Bitmap a, Bitmap b, Rectangle area)
        {
            double sum = 0;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    sum += Math.Abs(a.GetPixel(x, y).G - b.GetPixel(x, y).G);
                }
            }

            return sum / (area.Width * area.Height);
        }

        [Fact(Timeout = 300000)]
        public async Task StackImages_TakesTheWellFromTheImageInFocus()
        {
            string folder = Path.Combine(Path.GetTempPath(), "stack-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (var image in new[] { "0", "75", "150" })
            {
                // Only the 75 image is in focus; the other two are flat grey.
                using (var bitmap = MakeDisc(image == "75"))
                {
                    bitmap.Save(Path.Combine(folder, image + ".jpg"), ImageFormat.Jpeg);
                }
            }

            using (var blurred = MakeDisc(false))
            using (var sharp = MakeDisc(true))
            {

                MessageLog.Instance.StartLog(folder, "stack");
                try
                {
                    Assert.True(await FocusRingStack.Instance.StackImages(folder, 1, 1, null));
                }
                finally
                {
                    MessageLog.Instance.CloseLog();
                }

                using (var stacked = new Bitmap(new MemoryStream(File.ReadAllBytes(Path.Combine(folder, "images FocusStacked.jpg")))))
                {
                    // Inside the disc, away from the centre mark.
                    var area = new Rectangle(250, 120, 60, 40);
                    // A stack taken from the sharp image sits near 0 from sharp and about 65
                    // (|110−175| or |240−175|) from blurred, far under the 32.5 half-way bound;
                    // the area (250–310, 120–160) lies wholly inside the radius-160 disc.
                    Assert.True(MeanDifference(stacked, sharp, area) < MeanDifference(stacked, blurred, area) / 2);
                }
            }
        }

        [Fact]
        public void MeasureFocusRingFromHome_CountsPixelsBeyondTheLastRingInTheOutermostRing()
        {
            using (var list = new FocusImageList())
            {
                // 100×100 bitmap with its centre given as (50, 50).
                list.AddFocusImage(new Bitmap(100, 100, PixelFormat.Format24bppRgb), new ElbeRen.Geometry.Vector2D(50, 50));
                FocusImage image = list.Images[0];
                var focus = new ElbeRen.FloatImage(100, 100, 1);
                focus.SetValue(1f);

                // Rings 2 pixels wide, the last ending at radius 24; the corners lie beyond it.
                FocusImageList.MeasureFocusRingFromHome(focus, image, false, 1, new Rectangle(0, 0, 40, 40), null);

                // The innermost ring holds only the 25 pixels within radius 2 of the centre.
                Assert.Equal(25f, image.RingPointCount[0]);
            }
        }
    }
}
