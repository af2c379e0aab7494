/*
 * Checks how FileImageSource lists a folder of images and hands them out by index. Each test
 * writes bitmaps into its own temp folder, which the constructor creates and Dispose deletes with
 * its contents. Every bitmap gets a distinct width, so the width read back shows which file came
 * out. SetSourcePath is given a path inside the folder, then setIndex selects a frame and getImage
 * returns it, or null past the end. Padding settings are applied before the image is fetched.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using LordaTec;
using Xunit;

namespace Enterprise.Tests.Part016
{
    [Collection("ElbeRen singletons")]
    public class FileImageSourceTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "Part016_" + Guid.NewGuid().ToString("N"));

        public FileImageSourceTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Height is always 8; the width is the marker that identifies the file.
        /// </summary>
        private void Write(string name, int width, ImageFormat format)
        {
            using (Bitmap b = new Bitmap(width, 8, PixelFormat.Format24bppRgb))
                b.Save(Path.Combine(folder, name), format);
        }

        [Fact]
        public void CameraStampedJpgsAreHandedOutInTimeOrder()
        {
            // Files are written out of time order; the trailing part of each name is hours,
            // minutes, seconds and milliseconds, and the source must sort by it so that widths 10,
            // 20 and 30 come out in that order.
            Write("192.168.1.222_12_00_01_000.jpg", 30, ImageFormat.Jpeg);
            Write("192.168.1.222_12_00_00_250.jpg", 10, ImageFormat.Jpeg);
            Write("192.168.1.222_12_00_00_500.jpg", 20, ImageFormat.Jpeg);
            // A png among the jpgs is left out, which gives three frames.
            Write("other.png", 40, ImageFormat.Png);

            FileImageSource source = new FileImageSource();
            // The file named here need not exist; the folder of the path is what gets listed.
            source.SetSourcePath(Path.Combine(folder, "x.jpg"));
            Assert.Equal(3, source.TotalFrameCount);
            Assert.True(source.IsImageSourceIndexed);

            int[] widths = new int[3];
            for (int i = 0; i < 3; i++)
            {
                source.setIndex(i);
                widths[i] = source.getImage().Width;
            }
            Assert.Equal(new[] { 10, 20, 30 }, widths);
            // Keyed by time of day: 12:00:00.250 is 43200250 ms.
            Assert.Equal(43200250, ((jpgImage)source.ImageFileList.GetByIndex(0)).TimeMilli);
            // After the loop the index is 2, so the current image is the one with the latest
            // stamp, 12:00:01.000.
            Assert.Equal("192.168.1.222_12_00_01_000.jpg", source.CurrentJpgImage.FileName);

            // Past the end there is no image.
            source.setIndex(3);
            Assert.Null(source.getImage());
        }

        [Fact]
        public void CameraStampedJpgsFromSeveralDaysAreHandedOutInDateOrder()
        {
            // These stamps carry a date before the time, so the earlier day sorts first even
            // though its time equals the time of the latest file.
            Write("192.168.1.222_2026_03_05_12_00_00_000.jpg", 30, ImageFormat.Jpeg);
            Write("192.168.1.222_2026_03_04_12_00_00_000.jpg", 10, ImageFormat.Jpeg);
            Write("192.168.1.222_2026_03_05_08_00_00_000.jpg", 20, ImageFormat.Jpeg);

            FileImageSource source = new FileImageSource();
            source.SetSourcePath(Path.Combine(folder, "x.jpg"));
            Assert.Equal(3, source.TotalFrameCount);

            int[] widths = new int[3];
            for (int i = 0; i < 3; i++)
            {
                source.setIndex(i);
                widths[i] = source.getImage().Width;
            }
            Assert.Equal(new[] { 10, 20, 30 }, widths);
        }

        [Fact]
        public void PngFolderWithoutStampsIsListedAndPadded()
        {
            Write("b.png", 11, ImageFormat.Png);
            Write("a.png", 11, ImageFormat.Png);
            FileImageSource source = new FileImageSource { UseCameraFormatedFileNames = false, ImageFileExtension = FileImageSource.imageFileExtensionPng };
            source.SetSourcePath(Path.Combine(folder, "a.png"));
            Assert.Equal(2, source.TotalFrameCount);

            source.Padding = true;
            // The first two values widen the image and the last two heighten it: 11 + 1 + 2 = 14
            // wide by 8 + 3 + 4 = 15 high.
            source.setPadding(1, 2, 3, 4);
            source.setIndex(0);
            Bitmap first = source.getImage();
            Assert.Equal(new Size(11 + 1 + 2, 8 + 3 + 4), first.Size);
        }

        [Fact]
        public void IndexedPngIsPadded()
        {
            // An 8-bit indexed bitmap must be padded to the same 14 by 15 size as a 24-bit one.
            using (Bitmap b = new Bitmap(11, 8, PixelFormat.Format8bppIndexed))
                b.Save(Path.Combine(folder, "a.png"), ImageFormat.Png);
            FileImageSource source = new FileImageSource { UseCameraFormatedFileNames = false, ImageFileExtension = FileImageSource.imageFileExtensionPng, Padding = true };
            source.SetSourcePath(Path.Combine(folder, "a.png"));
            source.setPadding(1, 2, 3, 4);
            source.setIndex(0);

            Assert.Equal(new Size(11 + 1 + 2, 8 + 3 + 4), source.getImage().Size);
        }

        [Fact]
        public void JpgsWithAnUnderscoreButNoTimeStampGiveAnEmptyList()
        {
            // An underscore alone does not make a camera stamp, so the folder yields no frames
            // rather than a failure.
            Write("my_photo.jpg", 10, ImageFormat.Jpeg);

            FileImageSource source = new FileImageSource();
            source.SetSourcePath(Path.Combine(folder, "my_photo.jpg"));

            Assert.Equal(0, source.TotalFrameCount);
        }
    }
}
