/*
 * Simulates a camera as one shared view-model object. Callers get it through Instance, set
 * CassetteOffset and CameraOffset, and call CaptureImage to get the JPEG bytes of a frame chosen
 * by CassetteOffset. When Exposure is 9 and CassetteOffset is inside one of two disc windows, the
 * frame is a picture loaded from disk or from resources. Otherwise the frame is drawn: a white
 * circle, a black strip, or a disc sliding down. Every frame is also raised through
 * StreamImageCaptured, and EnableStreaming calls CaptureImage from a timer once a second.
 */
using LanviZa.Interfaces.Camera;
using LanviZa.Resources.Events;
using LanviZa.Resources.Status;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LanviZa.Simulator.ViewModels
{
    public class CameraViewModel : ViewModelBase, ICamera
    {
        private static CameraViewModel _Instance;
        public static CameraViewModel Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the object exists.
                // The inner test stops two threads that both passed the outer test from each
                // building an instance.
                if (_Instance == null)
                {
                    lock (instanceSyncLock)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new CameraViewModel();
                        }
                    }
                }

                return _Instance;
            }            
        }
        private static object instanceSyncLock = new object( );

        private double _Exposure;
        public double Exposure
        {
            get
            {
                return _Exposure;
            }
            set
            {
                // Change notification fires only on a real change, so setting the same value again
                // raises nothing.
                if (value != Exposure)
                {
                    _Exposure = value;
                    RaisePropertyChanged(() => Exposure);
                }
            }
        }

        /// <summary>
        /// Raised on the capture's worker thread with the same array that CaptureImage returns.
        /// </summary>
        public event EventHandler<CameraImageEventArgs> StreamImageCaptured;

        private bool _Connected;
        public bool Connected
        {
            get
            {
                return _Connected;
            }
            set
            {
                if (value != Connected)
                {
                    _Connected = value;
                    RaisePropertyChanged(() => Connected);
                }
            }
        }

        /// <summary>
        /// The constructor is private, so Instance is the only way to obtain an object.
        /// </summary>
        CameraViewModel( )
        {

        }
        /// <summary>
        /// Capture a JPeg image from the camera and return it as a byte array.
        /// </summary>
        public async Task<byte[]> CaptureImage(CancellationTokenSource cancelToken)
        {
            return await Task.Factory.StartNew(() =>
            {
                // Adds a 62 ms pause to every capture before the frame is built.
                Task.Delay(62).Wait();

                Bitmap bitmap = null;
                double pxPerInch = 69.93;
                // With pxPerInch at 69.93 the casts truncate to 559, 1748, 1398 and 209.
                int wheelHalfStarts = (int)(8 * pxPerInch);
                int wheelHalfEnds = (int)(25 * pxPerInch);
                int wheelSeparation = (int)(20 * pxPerInch);
                int wheelDiameterPicels = (int)(3 * pxPerInch);
                // Load in a sample image if were within the extents. Rember there is lots of junk situated around the well
                // at the quarter inch mark. So we wont start scanning until the disc half diameter.
                if (CassetteOffset >= (wheelHalfStarts + wheelHalfEnds)
                    && CassetteOffset < (wheelHalfStarts + wheelHalfEnds + wheelDiameterPicels)
                    || CassetteOffset >= (wheelHalfStarts + wheelHalfEnds + wheelSeparation)
                    && CassetteOffset < (wheelHalfStarts + wheelHalfEnds + wheelSeparation + wheelDiameterPicels))
                {
                    // Because && binds tighter than ||, the test above defines two windows: 2307
                    // up to 2516, and 3705 up to 3914. A picture is used only when Exposure is
                    // exactly 9. A missing file falls back to the embedded resource, so in that
                    // case bitmap is set.
                    if (Exposure == 9)
                    {
                        // The file name is the negated CameraOffset, so a CameraOffset of -12
                        // reads 12.jpg.
                        string absFilePath = String.Format(@"C:\local\2017-05-03 New api sample capture\Meldatro\ImageTest\2017.05.03 16-09-35\{0}.jpg", -CameraOffset);
                        if (File.Exists(absFilePath))
                        {
                            using (var image = System.Drawing.Image.FromFile(absFilePath))
                            {
                                // Cloning lets the loaded image be disposed, which releases the
                                // file, while the copy is kept.
                                bitmap = (Bitmap)image.Clone();
                            }
                        }
                        else
                        {
                            bitmap = Properties.Resources.sampleimage;
                        }
                    }
                }

                // Reached outside the two windows, or inside them when Exposure is not 9.
                if (bitmap == null)
                {
                    // Else we will need to do some image processing

                    bitmap = new Bitmap(480, 342);

                    // A 480x342 canvas gives a center of (240,171). Radius is the full height of
                    // 342, so every ellipse here is a 342-wide circle spanning top to bottom.
                    int centerX = bitmap.Width / 2;
                    int centerY = bitmap.Height / 2;
                    int radius = bitmap.Height;
                    int halfRadius = radius / 2;


                    using (Graphics gfx = Graphics.FromImage(bitmap))
                    {
                        // Once we cross the heads, we need to show a white image. This may be far too optimistic,
                        // as the queue might not be empty. But we should check this does not processes images by error.
                        if (CassetteOffset <= (wheelHalfStarts + wheelDiameterPicels))
                        {
                            // Covers every offset up to 768, including negative ones. Offsets 559
                            // to 767 also get the black strip drawn over the circle.
                            gfx.FillEllipse(Brushes.White, centerX - halfRadius, centerY - halfRadius, radius, radius);
                        }

                        if (CassetteOffset >= wheelHalfStarts && CassetteOffset < (wheelHalfStarts + wheelDiameterPicels))
                        {
                            // We are at the start of the cycle so show a small black halo

                            double val = (CassetteOffset - (wheelHalfStarts)) / (double)wheelDiameterPicels;

                            // The strip grows down from the top as the offset crosses the window.
                            // Offset 663 gives val 104/209, about 0.498, and a 170-pixel strip.
                            int blackLength = (int)(bitmap.Height * val);

                            gfx.FillRectangle(Brushes.Black, 0, 0, bitmap.Width, blackLength);

                        }
                        else if (CassetteOffset >= wheelHalfStarts + wheelHalfEnds && CassetteOffset < wheelHalfStarts + wheelHalfEnds + wheelDiameterPicels)
                        {
                            // We have the first disc so lets draw it

                            double val = (CassetteOffset - (wheelHalfStarts + wheelHalfEnds)) / (double)wheelDiameterPicels;

                            // The circle starts one full height above the frame and slides down.
                            // Offset 2411 gives val about 0.498 and a vertical offset of -342+170
                            // = -172, so the lower half shows.
                            int circleOffsetY = -radius + (int)(radius * val);

                            gfx.FillEllipse(Brushes.White, centerX - halfRadius, centerY - halfRadius + circleOffsetY, radius, radius);
                        }
                        else if (CassetteOffset >= wheelHalfStarts + wheelHalfEnds + wheelSeparation)
                        {
                            // We have the second disc so lets draw it

                            double val = (CassetteOffset - (wheelHalfStarts + wheelHalfEnds + wheelSeparation)) / (double)wheelDiameterPicels;

                            // This branch has no upper bound, so val passes 1 and the circle keeps
                            // moving down until it leaves the canvas. Offsets 769 to 2306 and 2516
                            // to 3704 draw nothing at all.
                            int circleOffsetY = -radius + (int)(radius * val);

                            gfx.FillEllipse(Brushes.White, centerX - halfRadius, centerY - halfRadius + circleOffsetY, radius, radius);
                        }
                    }
                }

                // The bitmap is disposed right after encoding, so only the encoded bytes remain.
                using (MemoryStream stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);

                    bitmap.Dispose();
                    bitmap = null;

                    byte[] imgData = stream.ToArray();

                    // Handlers receive the same array that is returned, so any change a handler
                    // makes is seen by the caller.
                    if (StreamImageCaptured != null)
                    {
                        StreamImageCaptured(this, new CameraImageEventArgs(imgData));
                    }

                    return imgData;
                }

            });
        }

        public async Task<bool> Connect()
        {
            // Connecting always succeeds and only flips the bound property.
            Connected = true;

            return true;
        }

        public async Task Disconnect()
        {
            Connected = false;
        }

        public async Task SetExposure(double exposure, CancellationTokenSource cancelToken)
        {
            // Only stores the value; CaptureImage uses it to decide whether a picture is loaded.
            Exposure = exposure;
        }

        /// <summary>
        /// CassetteOffset picks the frame on every capture; CameraOffset only names the file that
        /// is loaded.
        /// </summary>
        public int CassetteOffset { get; set; }
        public int CameraOffset { get; set; }

        Timer streamTimer;
        public async Task EnableStreaming(bool enable, CancellationTokenSource cancelToken)
        {
            if (enable)
            {
                // A second enable while streaming keeps the existing timer and the token it
                // captured.
                if (streamTimer == null)
                {

                    TimerCallback tcb = s =>
                        {
                            // Blocks the timer thread until the capture finishes.
                            // CaptureImage raises StreamImageCaptured itself.
                            CaptureImage(cancelToken).Wait();
                        };

                    // The first tick comes after one second, then one tick every second on
                    // thread-pool threads.
                    streamTimer = new Timer(tcb, null, (int)TimeSpan.FromSeconds(1).TotalMilliseconds,
                        (int)TimeSpan.FromSeconds(1).TotalMilliseconds);
                }
            }
            else
            {
                if (streamTimer != null)
                {
                    // Disposing stops further ticks, and clearing the field lets a later enable
                    // create a new timer.
                    streamTimer.Dispose();
                    streamTimer = null;
                }
            }
        }

        public async Task EnableLowResolution(CancellationTokenSource cancelToken)
        {

        }

        public async Task EnableMediumResolution(CancellationTokenSource cancelToken)
        {

        }

        public async Task EnableHighResolution(CancellationTokenSource cancelToken)
        {

        }

        /// <summary>
        /// Always reports 0, whatever bounding box is passed.
        /// </summary>
        public async Task<double> RunAutoExposure(Nullable<Rectangle> boundingBox, CancellationTokenSource cancelToken)
        {
            return 0;
        }

        public async Task<CameraStatus> GetStatus(CancellationTokenSource cancelToken)
        {
            // Builds a new status with the same fixed identity values on every call.
            return new CameraStatus("S1MULAT0R", "Simulator", "1.0",
                new DateTime(2017, 3, 1), "Example Instruments Ltd", 51371473);
        }
    }
}
