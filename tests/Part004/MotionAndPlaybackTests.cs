/*
 * Tests a hue-based motion detector and two frame players that walk folders of time-stamped JPEG
 * files. The motion test gives the detector a lookup table and two frames, then reads back the
 * marked mask, the difference image and the background. Each playback test writes small frames to
 * a fresh temporary folder and points a file image source at it. It then attaches per-frame and
 * all-finished callbacks, calls play and then startLoadingAndProcessing, and blocks on an event
 * for up to 20 s before asserting, because the callbacks run on the player's own thread. The last
 * test checks that the static directory listings sort file names by their full date stamp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using ImageProcessing;
using ImageProcessing.ColorFilter;
using Interfaces;
using Xunit;

namespace Enterprise.Tests.Part004
{
    /// <summary>
    /// Puts the class in the named xUnit collection, so its tests never run in parallel with other
    /// classes in that collection.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class MotionAndPlaybackTests
    {
        [Fact]
        public void MotionDetectionMarksWhatChangedAgainstTheBackground()
        {
            // The table reads the red channel (index red + green * 256 + blue * 65536).
            byte[] redLookup = new byte[256 * 256 * 256];
            // The low byte of an index is its red component, so each entry holds the red value of
            // the colour it indexes and ignores green and blue.
            for (int i = 0; i < redLookup.Length; i++) redLookup[i] = (byte)(i & 0xFF);
            MotionDetectionHue detection = new MotionDetectionHue(redLookup);

            // The frame is uniform red 100; processing it first gives no marked pixels, as the
            // next assertion shows.
            Bitmap background = TestImages.Rgb(20, 10, (x, y) => Color.FromArgb(100, 0, 0));
            // A 4 by 4 block (x 5 to 8, y 2 to 5) rises to red 160, a jump of 60, while the rest
            // drifts to 103, a jump of only 3.
            Bitmap moved = TestImages.Rgb(20, 10, (x, y) => x >= 5 && x < 9 && y >= 2 && y < 6 ? Color.FromArgb(160, 0, 0) : Color.FromArgb(103, 0, 0));
            Assert.Equal(0, TestImages.CountSet(detection.ProcessFrame(background)));

            Bitmap motion = detection.ProcessFrame(moved);
            // Only the 16 block pixels are marked; the whole-frame drift of 3 stays unmarked.
            Assert.Equal(16, TestImages.CountSet(motion));
            Assert.Equal(255, TestImages.Get(motion, 6, 3));
            // Inside the block the difference is 160 - 100 = 60.
            Assert.Equal(60, TestImages.Get(detection.GetDifferenceImage(), 6, 3));
            // Outside the block the difference is 103 - 100 = 3, which is too small to be marked.
            Assert.Equal(3, TestImages.Get(detection.GetDifferenceImage(), 15, 8));
            // After the moved frame, the background outside the block still reads the first
            // frame's 100.
            Assert.Equal(100, TestImages.Get(detection.GetBackGroundImage(), 15, 8));
        }

        [Fact]
        public void ImageProcessingThreadPlaysAFolderOfJpgsThroughAFilter()
        {
            // A unique folder per run keeps runs from seeing each other's frames.
            string folder = Path.Combine(Path.GetTempPath(), "ipt_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                // Camera-stamped names, written out of time order.
                int[] levels = { 250, 40, 180 };
                // The stamps sort as 00_500, 01_000, 02_000, so the frames play as grey 40, 180,
                // 250 and not in the order they were written.
                string[] stamps = { "10_00_02_000", "10_00_00_500", "10_00_01_000" };
                for (int i = 0; i < levels.Length; i++)
                {
                    int level = levels[i];
                    using (Bitmap frame = TestImages.Rgb(16, 16, (x, y) => Color.FromArgb(level, level, level)))
                        frame.Save(Path.Combine(folder, "cam_" + stamps[i] + ".jpg"), ImageFormat.Jpeg);
                }

                LordaTec.FileImageSource source = new LordaTec.FileImageSource();
                // No file is written at this path; the source takes the whole folder it names, as
                // the count of 3 shows.
                source.SetSourcePath(Path.Combine(folder, "any.jpg"));
                Assert.Equal(3, source.TotalFrameCount);

                // Grey 40 falls below the threshold of 100 and reads 0, while 180 and 250 read
                // 255; JPEG shifts these levels only slightly, far from 100.
                ThreshHoldFilter filter = new ThreshHoldFilter { ThreshHold = 100 };
                List<string> names = new List<string>();
                List<byte> results = new List<byte>();
                // A ManualResetEvent stays set once signalled, so the wait still succeeds if the
                // end is reported before WaitOne is reached.
                ManualResetEvent finished = new ManualResetEvent(false);

                ImageProcessingThread player = new ImageProcessingThread { ImageSource = source };
                // Runs on the player's thread once per frame, in playback order; the lists are
                // read only after the finished event.
                player.setProcessFrameDelegate((image, info) =>
                {
                    names.Add(info.FileName);
                    results.Add(TestImages.Get(filter.Apply(image), 8, 8));
                });
                player.setAllProcessingFinished((image, info) => finished.Set());
                // As in every test here, play comes before startLoadingAndProcessing.
                player.play();
                player.startLoadingAndProcessing();

                Assert.True(finished.WaitOne(20000), "playback did not finish");
                Assert.Equal(new[] { "cam_10_00_00_500.jpg", "cam_10_00_01_000.jpg", "cam_10_00_02_000.jpg" }, names.ToArray());
                Assert.Equal(new byte[] { 0, 255, 255 }, results.ToArray());
            }
            finally
            {
                // Sits in finally so the frames are removed even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        // A file source on a folder of grey frames named with the given camera time stamps.
        private static LordaTec.FileImageSource GreyFrameSource(string folder, params string[] stamps)
        {
            foreach (string stamp in stamps)
                using (Bitmap frame = TestImages.Rgb(16, 16, (x, y) => Color.Gray))
                    frame.Save(Path.Combine(folder, "cam_" + stamp + ".jpg"), ImageFormat.Jpeg);
            LordaTec.FileImageSource source = new LordaTec.FileImageSource();
            // As in the test above, the path names an unwritten file, and the source reads the
            // folder it sits in.
            source.SetSourcePath(Path.Combine(folder, "any.jpg"));
            return source;
        }

        [Fact]
        public void PlayersPlayAgainAfterAFinishedRun()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ipt_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                LordaTec.FileImageSource source = GreyFrameSource(folder, "10_00_00_500", "10_00_01_000");

                ImageProcessingThread player = new ImageProcessingThread { ImageSource = source };
                ImbadaImageProcessingThread imbada = new ImbadaImageProcessingThread { ImageSource = source };
                foreach (IImageProcessingThread p in new IImageProcessingThread[] { player, imbada })
                {
                    // Counted with Interlocked because the callback runs on the player's thread.
                    int frames = 0;
                    // An AutoResetEvent clears on each successful wait, so the second run's
                    // WaitOne needs a fresh signal; a ManualResetEvent would let it pass at once
                    // on the first run's signal.
                    AutoResetEvent finished = new AutoResetEvent(false);
                    p.setProcessFrameDelegate((image, info) => Interlocked.Increment(ref frames));
                    p.setAllProcessingFinished((image, info) => finished.Set());
                    for (int run = 1; run <= 2; run++)
                    {
                        p.play();
                        p.startLoadingAndProcessing();
                        Assert.True(finished.WaitOne(20000), "run " + run + " did not finish");
                        // The count carries over between runs: 2 frames after run 1 and 4 after
                        // run 2, so the second run plays both frames again.
                        Assert.Equal(2 * run, frames);
                        // The finished run's thread ends just after the callback.
                        Thread.Sleep(500);
                    }
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SlowPlaybackWaitsOnEachFrameAndFastDoesNot()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ipt_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                LordaTec.FileImageSource source = GreyFrameSource(folder, "10_00_00_500", "10_00_01_000", "10_00_01_500");

                // Fresh players are made for each mode, so neither speed nor finished state
                // carries over from the previous mode.
                foreach (bool slow in new[] { true, false })
                    foreach (IImageProcessingThread p in new IImageProcessingThread[] { new ImageProcessingThread { ImageSource = source }, new ImbadaImageProcessingThread { ImageSource = source } })
                    {
                        ManualResetEvent finished = new ManualResetEvent(false);
                        p.setAllProcessingFinished((image, info) => finished.Set());
                        // The speed is set before play is called.
                        if (slow) p.slow(); else p.fast();
                        // Three waits of 500 ms give at least 1500 ms when slow; the 1000 ms bound
                        // leaves room for that, while a fast run must stay under it, as the
                        // boolean equality in the assertion demands.
                        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
                        p.play();
                        p.startLoadingAndProcessing();
                        Assert.True(finished.WaitOne(20000), "playback did not finish");
                        // Slow waits 500 ms after each of the three frames.
                        Assert.True(slow == watch.ElapsedMilliseconds >= 1000, p.GetType().Name + (slow ? " slow" : " fast") + " took " + watch.ElapsedMilliseconds + " ms");
                    }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ImbadaPlayerHandsOnAndReportsTheFrameItIsOn()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ipt_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                LordaTec.FileImageSource source = GreyFrameSource(folder, "10_00_00_500", "10_00_01_000");

                ImbadaImageProcessingThread imbada = new ImbadaImageProcessingThread { ImageSource = source };
                List<string> names = new List<string>();
                ManualResetEvent finished = new ManualResetEvent(false);
                // Stores null when a frame comes without info, so a missing info shows up as a
                // null entry and not as an exception.
                imbada.setProcessFrameDelegate((image, info) => names.Add(info == null ? null : info.FileName));
                imbada.setAllProcessingFinished((image, info) => finished.Set());
                imbada.play();
                imbada.startLoadingAndProcessing();

                Assert.True(finished.WaitOne(20000), "playback did not finish");
                Assert.Equal(new[] { "cam_10_00_00_500.jpg", "cam_10_00_01_000.jpg" }, names.ToArray());
                // The last frame's stamp read as milliseconds of the day: 10 × 3,600,000 + 0 ×
                // 60,000 + 1 × 1000 + 0 = 36,001,000.
                Assert.Equal(36001000, imbada.getCurrentTimeNumber());
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AnalyseDirectoryListsCameraImagesFromSeveralDaysInDateOrder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ipt_" + Guid.NewGuid());
            Directory.CreateDirectory(folder);
            try
            {
                // Noon on two days, and the morning between them.
                foreach (string stamp in new[] { "2026_03_05_12_00_00_000", "2026_03_04_12_00_00_000", "2026_03_05_08_00_00_000" })
                    File.WriteAllBytes(Path.Combine(folder, "192.168.1.222_" + stamp + ".jpg"), new byte[0]);
                // The files hold no image data, so the order can only come from the names; sorting
                // by time of day alone would put the morning file first, so the expected order
                // needs the day and then the time.
                string[] inDateOrder = { "192.168.1.222_2026_03_04_12_00_00_000.jpg", "192.168.1.222_2026_03_05_08_00_00_000.jpg", "192.168.1.222_2026_03_05_12_00_00_000.jpg" };

                // The listing without a prefix, the one with it and the Imbada one must all give
                // this order; the values are read in the key order of each SortedList.
                foreach (SortedList list in new[] { ImageProcessingThread.AnalyseDirectory(folder), ImageProcessingThread.AnalyseDirectory(folder, "192.168.1.222"), ImbadaImageProcessingThread.analyseDirectory(folder, "192.168.1.222") })
                    Assert.Equal(inDateOrder, list.GetValueList().Cast<IjpgImage>().Select(i => i.FileName));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
