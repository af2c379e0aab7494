// Stand-in for the uEye camera .NET SDK: uEye.Camera, a plain simulated camera.
// There is no device here. The camera draws each frame itself: its size follows the sensor
// size, binning and sensor scaler; its grey levels follow exposure time and master gain, and the
// pattern moves by one step per frame. While the Arduino stand-in (stubs/ArduinoSerialSimulator)
// runs, the camera looks through the microscope's light path: the frame follows the illumination
// LED, and the cassette, where it stands in the path, blocks the light but for its two round
// wells. Only the members the project's code calls are present.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using uEye.Defines;
using uEye.Types;
using ColorMode = uEye.Defines.ColorMode;

namespace uEye
{
    public class Camera
    {
        // Exposure in ms at which a frame at gain 0 reaches full white.
        private const double FullWhiteExposureMs = 20.0;
        private static readonly Range<double> ExposureRange = new Range<double>(0.05, 1000.0, 0.05);
        private static readonly Range<double> ScalerRange = new Range<double>(1.0, 8.0, 0.5);
        private const int PixelClockMin = 5, PixelClockMax = 40, PixelClockInc = 1;

        // The light path is published by the Arduino stand-in in this file (the variable, where set,
        // names another): "process illumination travel", the travel being how far the cassette
        // stepper has taken the cassette in since it was inserted, or "-" while there is none.
        private const string LightPathVariable = "STANDIN_LIGHT_PATH";
        // The field of view's height along the cassette's travel, in cassette stepper steps.
        private const double FieldOfViewSteps = 210.0;
        // The travel at which the cassette's front edge reaches the middle of the field of view.
        private const int LightPathTravel = 600;
        // The cassette behind its front edge: opaque over its length but for two round wells.
        private const int CassetteLength = 3300;
        private static readonly int[] WellCentres = { 1770, 3050 };
        private const int WellRadius = 70;

        private readonly object sync = new object();
        private CameraInformation device;

        private double exposureMs = 10.0;
        private int pixelClockMHz = 30;
        private int masterGain;
        private BinningMode binning = BinningMode.Disable;
        private SensorScalerMode scalerMode = SensorScalerMode.Enable;
        private double scalerFactor = 1.0;
        private ColorMode colorMode = ColorMode.BGRA8Packed;
        private TriggerMode triggerMode;
        private DisplayMode displayMode;
        private Rectangle autoBrightnessArea = Rectangle.Empty;
        private readonly Dictionary<int, Rectangle> measureAreas = new Dictionary<int, Rectangle>();

        private readonly Dictionary<int, ImageMemory> memories = new Dictionary<int, ImageMemory>();
        private int activeMemoryId;
        private int frameNumber;
        private CaptureStatus captureStatus;
        private Thread liveThread;
        private volatile bool live;

        private Status lastError = Status.Success;
        private string lastErrorText = "";

        public Camera()
        {
            Memory = new MemoryAccess(this);
            Trigger = new TriggerAccess(this);
            Information = new InformationAccess(this);
            Acquisition = new AcquisitionAccess(this);
            Timing = new TimingAccess(this);
            Gain = new GainAccess(this);
            Size = new SizeAccess(this);
            AutoFeatures = new AutoFeaturesAccess(this);
            Parameter = new ParameterAccess(this);
            Display = new DisplayAccess(this);
            PixelFormat = new PixelFormatAccess(this);
            Messaging = new MessagingAccess();
            Image = new ImageAccess(this);
        }

        /// <summary>Creates the camera object and opens the camera with this id.</summary>
        public Camera(int aCameraId) : this()
        {
            Open(aCameraId);
        }

        public bool IsOpened { get; private set; }

        public MemoryAccess Memory { get; private set; }
        public TriggerAccess Trigger { get; private set; }
        public InformationAccess Information { get; private set; }
        public AcquisitionAccess Acquisition { get; private set; }
        public TimingAccess Timing { get; private set; }
        public GainAccess Gain { get; private set; }
        public SizeAccess Size { get; private set; }
        public AutoFeaturesAccess AutoFeatures { get; private set; }
        public ParameterAccess Parameter { get; private set; }
        public DisplayAccess Display { get; private set; }
        public PixelFormatAccess PixelFormat { get; private set; }
        public MessagingAccess Messaging { get; private set; }
        public ImageAccess Image { get; private set; }

#pragma warning disable CS0067 // the stand-in has no autofocus, memory mode, sequence, device or network events
        /// <summary>
        /// Only EventFrame and EventAutoBrightnessFinished are ever raised by this stub. The SDK
        /// raises the others when the matching device or acquisition event happens.
        /// </summary>
        public event EventHandler EventAutoBrightnessFinished;
        public event EventHandler EventAutoFocusFinished;
        public event EventHandler EventCameraMemory;
        public event EventHandler EventCaptureStatus;
        public event EventHandler EventConectionSpeedChanged;
        public event EventHandler EventDeviceReconnect;
        public event EventHandler EventDeviceRemove;
        public event EventHandler EventExtTrigger;
        public event EventHandler EventFirstPacket;
        public event EventHandler EventFrame;
        public event EventHandler EventMemoryModeFinished;
        public event EventHandler EventSequence;
        public event EventHandler EventSteal;
        public event EventHandler EventWhitebalanceFinished;
#pragma warning restore CS0067

        /// <summary>Opens the first free camera.</summary>
        public Status Init()
        {
            return Open(0);
        }

        public Status Exit()
        {
            StopLive();
            lock (sync)
            {
                memories.Clear();
                activeMemoryId = 0;
                if (IsOpened)
                {
                    AttachedCameras.Close(device.CameraID);
                    IsOpened = false;
                }
            }
            return Status.Success;
        }

        private Status Open(int aCameraId)
        {
            if (IsOpened)
            {
                return Fail(Status.NoSuccess, "Camera is already opened.");
            }
            CameraInformation? info = AttachedCameras.Open(aCameraId);
            if (info == null)
            {
                return Fail(Status.NoSuccess, "No free camera with id " + aCameraId + ".");
            }
            device = info.Value;
            IsOpened = true;
            return Status.Success;
        }

        private Status Fail(Status aStatus, string aText)
        {
            lastError = aStatus;
            lastErrorText = aText;
            return aStatus;
        }

        private bool NotOpened(out Status aStatus)
        {
            aStatus = IsOpened ? Status.Success : Fail(Status.NoSuccess, "Camera is not opened.");
            return !IsOpened;
        }

        #region image format and frames

        private System.Drawing.Size ImageSize()
        {
            int hBin = (binning & BinningMode.Horizontal4X) != 0 ? 4 : 1;
            int vBin = (binning & BinningMode.Vertical4X) != 0 ? 4 : 1;
            return new System.Drawing.Size((int)(AttachedCameras.SensorWidth / (hBin * scalerFactor)),
                                           (int)(AttachedCameras.SensorHeight / (vBin * scalerFactor)));
        }

        private static int BytesPerPixel(ColorMode aMode)
        {
            return aMode == ColorMode.Mono8 ? 1 : 4;
        }

        /// <summary>Grey level scale from exposure and gain: 1.0 makes the brightest pattern step white.</summary>
        private double Brightness()
        {
            return exposureMs / FullWhiteExposureMs * (1.0 + 3.0 * masterGain / 100.0);
        }

        /// <summary>
        /// Reads the light path the Arduino stand-in publishes: false while none is published or its
        /// publisher has ended. The travel is null while no cassette is in the device.
        /// </summary>
        private static bool ReadLightPath(out int anIllumination, out int? aTravel)
        {
            anIllumination = 0;
            aTravel = null;
            string file = Environment.GetEnvironmentVariable(LightPathVariable) ?? Path.Combine(Path.GetTempPath(), "standin-light-path");
            string[] fields;
            try
            {
                fields = File.ReadAllText(file).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            }
            catch (IOException)
            {
                return false;
            }
            int process, travel;
            if (fields.Length != 3 || !int.TryParse(fields[0], out process) || !int.TryParse(fields[1], out anIllumination))
            {
                return false;
            }
            try
            {
                Process.GetProcessById(process).Dispose();
            }
            catch (ArgumentException)
            {
                return false;
            }
            if (int.TryParse(fields[2], out travel))
            {
                aTravel = travel;
            }
            return true;
        }

        /// <summary>
        /// The part of image row y that the light passes on the light path, as the pixels from
        /// aLeft up to aRight: the whole row, none of it (aLeft == aRight) or a well's chord.
        /// </summary>
        private static void OpenSpan(int? aTravel, int y, int aWidth, int aHeight, out int aLeft, out int aRight)
        {
            aLeft = 0;
            aRight = aWidth;
            // Sensor rows above the middle see the cassette further behind its front edge (the
            // camera sits upside down: the device turns its frames over).
            double u = aTravel.GetValueOrDefault() - LightPathTravel + (aHeight / 2.0 - y - 0.5) * FieldOfViewSteps / aHeight;
            if (!aTravel.HasValue || u < 0 || u > CassetteLength)
            {
                return;
            }
            aRight = 0;
            foreach (int centre in WellCentres)
            {
                double d = u - centre;
                if (Math.Abs(d) < WellRadius)
                {
                    double halfChord = Math.Sqrt(WellRadius * WellRadius - d * d) * aHeight / FieldOfViewSteps;
                    aLeft = Math.Max(0, (int)Math.Round(aWidth / 2.0 - halfChord));
                    aRight = Math.Min(aWidth, (int)Math.Round(aWidth / 2.0 + halfChord));
                }
            }
        }

        /// <summary>Draws one frame into the active memory and raises EventFrame.</summary>
        private Status CaptureFrame()
        {
            lock (sync)
            {
                Status status;
                if (NotOpened(out status))
                {
                    return status;
                }
                ImageMemory mem;
                if (!memories.TryGetValue(activeMemoryId, out mem))
                {
                    captureStatus.Api.NoDestMem++;
                    captureStatus.Total++;
                    return Fail(Status.NoSuccess, "No active image memory.");
                }
                System.Drawing.Size size = ImageSize();
                if (mem.Width != size.Width || mem.Height != size.Height || mem.Mode != colorMode)
                {
                    captureStatus.Api.ConversionFailed++;
                    captureStatus.Total++;
                    return Fail(Status.NoSuccess, "Image memory " + mem.Width + "x" + mem.Height + " " + mem.Mode +
                                " does not fit the image format " + size.Width + "x" + size.Height + " " + colorMode + ".");
                }

                // A diagonal grey ramp that moves by 16 levels per frame, scaled by the brightness.
                // Through the light path it is the lit sample, at half contrast and scaled by the
                // illumination, and black where the cassette blocks the light.
                int illumination;
                int? travel;
                bool lightPath = ReadLightPath(out illumination, out travel);
                double brightness = Brightness() * (lightPath ? illumination / 255.0 : 1.0);
                byte[] lut = new byte[256];
                for (int v = 0; v < 256; v++)
                {
                    lut[v] = (byte)Math.Min(255.0, (lightPath ? (255 + v) / 2.0 : v) * brightness);
                }
                int bpp = mem.BytesPerPixel;
                int shift = frameNumber * 16;
                int span = mem.Width + mem.Height;
                byte[] data = mem.Data;
                for (int y = 0; y < mem.Height; y++)
                {
                    int row = y * mem.Width * bpp;
                    int left = 0, right = mem.Width;
                    if (lightPath)
                    {
                        OpenSpan(travel, y, mem.Width, mem.Height, out left, out right);
                    }
                    for (int x = 0; x < mem.Width; x++)
                    {
                        byte value = x >= left && x < right ? lut[((x + y) * 255 / span + shift) & 0xFF] : (byte)0;
                        int i = row + x * bpp;
                        if (bpp == 1)
                        {
                            data[i] = value;
                        }
                        else
                        {
                            data[i] = value;
                            data[i + 1] = value;
                            data[i + 2] = value;
                            data[i + 3] = 255;
                        }
                    }
                }
                mem.HasFrame = true;
                frameNumber++;
            }
            EventFrame?.Invoke(this, EventArgs.Empty);
            return Status.Success;
        }

        private void StartLive()
        {
            if (live)
            {
                return;
            }
            live = true;
            liveThread = new Thread(() =>
            {
                while (live)
                {
                    CaptureFrame();
                    Thread.Sleep(FrameTimeMs());
                }
            }) { IsBackground = true, Name = "uEye stand-in live capture" };
            liveThread.Start();
        }

        private void StopLive()
        {
            live = false;
            Thread thread = liveThread;
            liveThread = null;
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join(5000);
            }
        }

        /// <summary>Frame time: exposure plus read-out of the image's pixels at the pixel clock.</summary>
        private int FrameTimeMs()
        {
            System.Drawing.Size size = ImageSize();
            double readoutMs = (double)size.Width * size.Height / (pixelClockMHz * 1000.0);
            return Math.Max(1, (int)(exposureMs + readoutMs));
        }

        /// <summary>Mean grey level of the active memory's frame inside the area (whole image if empty).</summary>
        private int MeanLevel(Rectangle aArea)
        {
            ImageMemory mem;
            if (!memories.TryGetValue(activeMemoryId, out mem) || !mem.HasFrame)
            {
                return 0;
            }
            Rectangle area = aArea.IsEmpty ? new Rectangle(0, 0, mem.Width, mem.Height)
                                           : Rectangle.Intersect(aArea, new Rectangle(0, 0, mem.Width, mem.Height));
            if (area.Width <= 0 || area.Height <= 0)
            {
                return 0;
            }
            long sum = 0;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left; x < area.Right; x++)
                {
                    sum += mem.Data[(y * mem.Width + x) * mem.BytesPerPixel];
                }
            }
            return (int)(sum / ((long)area.Width * area.Height));
        }

        /// <summary>Mean absolute difference of neighbouring pixels inside the area: higher is sharper.</summary>
        private uint Sharpness(Rectangle aArea)
        {
            ImageMemory mem;
            if (!memories.TryGetValue(activeMemoryId, out mem) || !mem.HasFrame)
            {
                return 0;
            }
            Rectangle area = Rectangle.Intersect(aArea, new Rectangle(0, 0, mem.Width, mem.Height));
            if (area.Width < 2 || area.Height <= 0)
            {
                return 0;
            }
            long sum = 0;
            for (int y = area.Top; y < area.Bottom; y++)
            {
                for (int x = area.Left + 1; x < area.Right; x++)
                {
                    int i = (y * mem.Width + x) * mem.BytesPerPixel;
                    sum += Math.Abs(mem.Data[i] - mem.Data[i - mem.BytesPerPixel]);
                }
            }
            return (uint)(sum * 100 / ((long)(area.Width - 1) * area.Height));
        }

        #endregion

        private class ImageMemory
        {
            public int Width;
            public int Height;
            public ColorMode Mode;
            public int BytesPerPixel;
            public byte[] Data;
            public bool HasFrame;
        }

        #region Memory

        public class MemoryAccess
        {
            private readonly Camera cam;

            internal MemoryAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>Allocates an image memory of the current image format and makes it active.</summary>
            public Status Allocate()
            {
                int id;
                return Allocate(out id, true);
            }

            public Status Allocate(out int aMemoryId, bool aSetAsActive)
            {
                lock (cam.sync)
                {
                    aMemoryId = 0;
                    Status status;
                    if (cam.NotOpened(out status))
                    {
                        return status;
                    }
                    // The lowest free id is given out, so a freed id is used again.
                    int id = 1;
                    while (cam.memories.ContainsKey(id))
                    {
                        id++;
                    }
                    System.Drawing.Size size = cam.ImageSize();
                    int bpp = BytesPerPixel(cam.colorMode);
                    cam.memories[id] = new ImageMemory
                    {
                        Width = size.Width, Height = size.Height, Mode = cam.colorMode, BytesPerPixel = bpp,
                        Data = new byte[size.Width * size.Height * bpp]
                    };
                    if (aSetAsActive)
                    {
                        cam.activeMemoryId = id;
                    }
                    aMemoryId = id;
                    return Status.Success;
                }
            }

            public Status Free(int aMemoryId)
            {
                lock (cam.sync)
                {
                    if (!cam.memories.Remove(aMemoryId))
                    {
                        return cam.Fail(Status.InvalidParameter, "Unknown image memory id " + aMemoryId + ".");
                    }
                    if (cam.activeMemoryId == aMemoryId)
                    {
                        cam.activeMemoryId = 0;
                    }
                    return Status.Success;
                }
            }

            public Status GetActive(out int aMemoryId)
            {
                lock (cam.sync)
                {
                    aMemoryId = cam.activeMemoryId;
                    if (!cam.memories.ContainsKey(aMemoryId))
                    {
                        return cam.Fail(Status.NoSuccess, "No active image memory.");
                    }
                    return Status.Success;
                }
            }

            public Status GetSize(int aMemoryId, out int aWidth, out int aHeight)
            {
                lock (cam.sync)
                {
                    ImageMemory mem;
                    if (!cam.memories.TryGetValue(aMemoryId, out mem))
                    {
                        aWidth = 0;
                        aHeight = 0;
                        return cam.Fail(Status.InvalidParameter, "Unknown image memory id " + aMemoryId + ".");
                    }
                    aWidth = mem.Width;
                    aHeight = mem.Height;
                    return Status.Success;
                }
            }

            /// <summary>Copies the memory's frame into a new bitmap (8 bit grey or 32 bit BGRA).</summary>
            public Status CopyToBitmap(int aMemoryId, out Bitmap aBitmap)
            {
                lock (cam.sync)
                {
                    aBitmap = null;
                    ImageMemory mem;
                    if (!cam.memories.TryGetValue(aMemoryId, out mem))
                    {
                        return cam.Fail(Status.InvalidParameter, "Unknown image memory id " + aMemoryId + ".");
                    }
                    System.Drawing.Imaging.PixelFormat format = mem.BytesPerPixel == 1
                        ? System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                        : System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                    Bitmap bitmap = new Bitmap(mem.Width, mem.Height, format);
                    if (mem.BytesPerPixel == 1)
                    {
                        ColorPalette palette = bitmap.Palette;
                        for (int i = 0; i < 256; i++)
                        {
                            palette.Entries[i] = Color.FromArgb(i, i, i);
                        }
                        bitmap.Palette = palette;
                    }
                    BitmapData bits = bitmap.LockBits(new Rectangle(0, 0, mem.Width, mem.Height), ImageLockMode.WriteOnly, format);
                    int rowBytes = mem.Width * mem.BytesPerPixel;
                    for (int y = 0; y < mem.Height; y++)
                    {
                        Marshal.Copy(mem.Data, y * rowBytes, bits.Scan0 + y * bits.Stride, rowBytes);
                    }
                    bitmap.UnlockBits(bits);
                    aBitmap = bitmap;
                    return Status.Success;
                }
            }
        }

        #endregion

        #region Acquisition, Trigger, Display, PixelFormat, Messaging

        public class AcquisitionAccess
        {
            private readonly Camera cam;

            internal AcquisitionAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>Takes one frame; it is in the active memory when this returns.</summary>
            public Status Freeze(int aWait)
            {
                // The wait argument is ignored, and the frame is always drawn synchronously before
                // this returns. In the SDK, the argument decides whether Freeze waits for the
                // frame to arrive, and for how long.
                return cam.CaptureFrame();
            }

            public Status Freeze(DeviceParameter aWait)
            {
                // The wait parameter is ignored here too, so the call always returns after the
                // frame has been drawn.
                return cam.CaptureFrame();
            }

            /// <summary>Starts live capture: frames follow one another at the frame time.</summary>
            public Status Capture()
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                cam.StartLive();
                return Status.Success;
            }

            public Status Stop()
            {
                cam.StopLive();
                return Status.Success;
            }
        }

        public class TriggerAccess
        {
            private readonly Camera cam;

            internal TriggerAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status Set(TriggerMode aMode)
            {
                // The mode is only stored and never read, so frames come whether or not a trigger
                // mode is set. In the SDK, the trigger mode decides when the sensor takes a frame.
                cam.triggerMode = aMode;
                return Status.Success;
            }
        }

        public class DisplayAccess
        {
            internal DisplayAccess(Camera aCamera)
            {
                Mode = new DisplayModeAccess(aCamera);
            }

            public DisplayModeAccess Mode { get; private set; }
        }

        public class DisplayModeAccess
        {
            private readonly Camera cam;

            internal DisplayModeAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status Set(DisplayMode aMode)
            {
                // The mode is only stored and never read, because the stub shows no frame
                // anywhere. In the SDK, the display mode chooses how captured frames are
                // displayed.
                cam.displayMode = aMode;
                return Status.Success;
            }
        }

        public class PixelFormatAccess
        {
            private readonly Camera cam;

            internal PixelFormatAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>Sets the colour format of the next frames; image memory must then be allocated anew.</summary>
            public Status Set(ColorMode aMode)
            {
                lock (cam.sync)
                {
                    cam.colorMode = aMode;
                    return Status.Success;
                }
            }
        }

        public class MessagingAccess
        {
            internal MessagingAccess()
            {
            }

            public Status Disable(Message aMessage)
            {
                return Status.Success;
            }
        }

        #endregion

        #region Information

        public class InformationAccess
        {
            private readonly Camera cam;

            internal InformationAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status GetSensorInfo(out SensorInfo aInfo)
            {
                // Every field but the colour mode keeps its default value. The SDK fills this
                // structure with the attached sensor's properties.
                aInfo = new SensorInfo { SensorColorMode = SensorColorMode.Bayer };
                return Status.Success;
            }

            public Status GetLastError(out Status aStatus, out string aMessage)
            {
                aStatus = cam.lastError;
                aMessage = cam.lastErrorText;
                return Status.Success;
            }

            public Status GetCaptureStatus(out CaptureStatus aCaptureStatus)
            {
                lock (cam.sync)
                {
                    aCaptureStatus = cam.captureStatus;
                    return Status.Success;
                }
            }

            public Status GetCameraInfo(out CameraInfo aInfo)
            {
                aInfo = new CameraInfo();
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                aInfo.SerialNumber = cam.device.SerialNumber;
                // These identification fields are fixed values here. The SDK reads them from the
                // connected camera.
                aInfo.ID = "uEye stand-in";
                aInfo.Version = "1.0";
                aInfo.Date = new DateTime(2000, 1, 1);
                aInfo.CameraID = cam.device.CameraID;
                aInfo.BoardType = cam.device.Model;
                return Status.Success;
            }
        }

        #endregion

        #region Timing and Gain

        public class TimingAccess
        {
            internal TimingAccess(Camera aCamera)
            {
                Exposure = new ExposureAccess(aCamera);
                PixelClock = new PixelClockAccess(aCamera);
            }

            public ExposureAccess Exposure { get; private set; }
            public PixelClockAccess PixelClock { get; private set; }
        }

        public class ExposureAccess
        {
            private readonly Camera cam;

            internal ExposureAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status Get(out double aExposureMs)
            {
                aExposureMs = cam.exposureMs;
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            public Status GetRange(out Range<double> aRange)
            {
                aRange = ExposureRange;
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            /// <summary>
            /// Sets the exposure, kept within the range and rounded down to the exposure grid
            /// (Minimum + n * Increment).
            /// </summary>
            public Status Set(double aExposureMs)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (double.IsNaN(aExposureMs))
                {
                    return cam.Fail(Status.InvalidParameter, "Exposure is not a number.");
                }
                double value = Math.Max(ExposureRange.Minimum, Math.Min(ExposureRange.Maximum, aExposureMs));
                double steps = Math.Floor((value - ExposureRange.Minimum) / ExposureRange.Increment);
                cam.exposureMs = ExposureRange.Minimum + steps * ExposureRange.Increment;
                return Status.Success;
            }
        }

        public class PixelClockAccess
        {
            private readonly Camera cam;

            internal PixelClockAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status Get(out int aPixelClockMHz)
            {
                aPixelClockMHz = cam.pixelClockMHz;
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            public Status GetRange(out int aMin, out int aMax, out int aIncrement)
            {
                // The range is fixed for every camera here. The SDK reports the range of the
                // attached model.
                aMin = PixelClockMin;
                aMax = PixelClockMax;
                aIncrement = PixelClockInc;
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            public Status Set(int aPixelClockMHz)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (aPixelClockMHz < PixelClockMin || aPixelClockMHz > PixelClockMax)
                {
                    return cam.Fail(Status.InvalidParameter, "Pixel clock " + aPixelClockMHz + " MHz is out of range.");
                }
                cam.pixelClockMHz = aPixelClockMHz;
                return Status.Success;
            }
        }

        public class GainAccess
        {
            internal GainAccess(Camera aCamera)
            {
                Hardware = new HardwareGainAccess(aCamera);
            }

            public HardwareGainAccess Hardware { get; private set; }
        }

        public class HardwareGainAccess
        {
            internal HardwareGainAccess(Camera aCamera)
            {
                Scaled = new ScaledGainAccess(aCamera);
            }

            public ScaledGainAccess Scaled { get; private set; }
        }

        /// <summary>Master gain in percent (0..100) of the sensor's gain range.</summary>
        public class ScaledGainAccess
        {
            private readonly Camera cam;

            internal ScaledGainAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status GetMaster(out int aGain)
            {
                aGain = cam.masterGain;
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            public Status SetMaster(int aGain)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (aGain < 0 || aGain > 100)
                {
                    return cam.Fail(Status.InvalidParameter, "Master gain " + aGain + " is out of range.");
                }
                cam.masterGain = aGain;
                return Status.Success;
            }
        }

        #endregion

        #region Size

        public class SizeAccess
        {
            internal SizeAccess(Camera aCamera)
            {
                SensorScaler = new SensorScalerAccess(aCamera);
                Binning = new BinningAccess(aCamera);
                AOI = new AoiAccess(aCamera);
            }

            public SensorScalerAccess SensorScaler { get; private set; }
            public BinningAccess Binning { get; private set; }
            public AoiAccess AOI { get; private set; }
        }

        public class SensorScalerAccess
        {
            private readonly Camera cam;

            internal SensorScalerAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>Scales the image down by the factor (1 = full size); memory must be allocated anew.</summary>
            public Status Set(SensorScalerMode aMode, double aFactor)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (!(aFactor >= ScalerRange.Minimum && aFactor <= ScalerRange.Maximum))
                {
                    return cam.Fail(Status.InvalidParameter, "Sensor scaler factor " + aFactor + " is out of range.");
                }
                lock (cam.sync)
                {
                    cam.scalerMode = aMode;
                    cam.scalerFactor = aFactor;
                }
                return Status.Success;
            }

            public Status GetInfo(out SensorScalerInformation aInfo)
            {
                aInfo = new SensorScalerInformation
                {
                    CurrentMode = cam.scalerMode,
                    FactorCurrent = cam.scalerFactor,
                    FactorRange = ScalerRange,
                    NumberOfSteps = (int)((ScalerRange.Maximum - ScalerRange.Minimum) / ScalerRange.Increment) + 1
                };
                Status status;
                cam.NotOpened(out status);
                return status;
            }
        }

        public class BinningAccess
        {
            private readonly Camera cam;

            internal BinningAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public bool IsSupported(BinningMode aMode)
            {
                return (aMode & ~(BinningMode.Vertical4X | BinningMode.Horizontal4X)) == 0;
            }

            /// <summary>Bins 4 pixels to 1 in the given directions; memory must be allocated anew.</summary>
            public Status Set(BinningMode aMode)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (!IsSupported(aMode))
                {
                    return cam.Fail(Status.InvalidParameter, "Binning mode " + aMode + " is not supported.");
                }
                lock (cam.sync)
                {
                    cam.binning = aMode;
                }
                return Status.Success;
            }
        }

        public class AoiAccess
        {
            private readonly Camera cam;

            internal AoiAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status Get(out Rectangle aArea)
            {
                System.Drawing.Size size = cam.ImageSize();
                aArea = new Rectangle(0, 0, size.Width, size.Height);
                Status status;
                cam.NotOpened(out status);
                return status;
            }

            /// <summary>Area the automatic shutter measures its brightness in.</summary>
            public Status SetAutoBrightness(Rectangle aArea)
            {
                cam.autoBrightnessArea = aArea;
                return Status.Success;
            }
        }

        #endregion

        #region AutoFeatures

        public class AutoFeaturesAccess
        {
            private readonly Camera cam;

            internal AutoFeaturesAccess(Camera aCamera)
            {
                cam = aCamera;
                Software = new SoftwareAutoFeatures(aCamera);
            }

            public SoftwareAutoFeatures Software { get; private set; }

            public Status GetInfo(out AutoFeature.Information aInfo)
            {
                aInfo = new AutoFeature.Information();
                lock (cam.sync)
                {
                    aInfo.BrightStatus.Value = cam.MeanLevel(cam.autoBrightnessArea);
                }
                Status status;
                cam.NotOpened(out status);
                return status;
            }
        }

        public class SoftwareAutoFeatures
        {
            internal SoftwareAutoFeatures(Camera aCamera)
            {
                Shutter = new AutoShutterAccess(aCamera);
            }

            public AutoShutterAccess Shutter { get; private set; }
        }

        public class AutoShutterAccess
        {
            private readonly Camera cam;

            internal AutoShutterAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>
            /// Enabling sets the exposure at which the ramp's mean level is mid grey at the
            /// current gain, then raises EventAutoBrightnessFinished.
            /// </summary>
            public Status SetEnable(ActivateMode aMode)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (aMode == ActivateMode.Enable)
                {
                    // The exposure is set once from this formula and the finished event follows at
                    // once. The SDK's auto shutter keeps adjusting the exposure over the following
                    // frames instead. Disabling does nothing in this stub.
                    double exposure = FullWhiteExposureMs / (1.0 + 3.0 * cam.masterGain / 100.0);
                    cam.Timing.Exposure.Set(exposure + ExposureRange.Increment * 0.5);
                    cam.EventAutoBrightnessFinished?.Invoke(cam, EventArgs.Empty);
                }
                return Status.Success;
            }
        }

        #endregion

        #region Parameter

        public class ParameterAccess
        {
            private readonly Camera cam;

            internal ParameterAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            /// <summary>
            /// Loads camera parameters from an ini file: lines "Exposure=ms", "Pixelclock=MHz" and
            /// "Master=gain" are applied, section headers and other keys are skipped.
            /// </summary>
            public Status Load(string aFileName)
            {
                Status status;
                if (cam.NotOpened(out status))
                {
                    return status;
                }
                if (!File.Exists(aFileName))
                {
                    return cam.Fail(Status.NoSuccess, "Parameter file " + aFileName + " not found.");
                }
                // Only the three keys named in the summary are applied, and any value that does
                // not parse as a number is skipped. The SDK's parameter file sets every camera
                // parameter it contains.
                foreach (string line in File.ReadAllLines(aFileName))
                {
                    int eq = line.IndexOf('=');
                    if (eq <= 0)
                    {
                        continue;
                    }
                    string key = line.Substring(0, eq).Trim();
                    string value = line.Substring(eq + 1).Trim();
                    double number;
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    {
                        continue;
                    }
                    Status result = Status.Success;
                    if (key.Equals("Exposure", StringComparison.OrdinalIgnoreCase))
                    {
                        result = cam.Timing.Exposure.Set(number);
                    }
                    else if (key.Equals("Pixelclock", StringComparison.OrdinalIgnoreCase))
                    {
                        result = cam.Timing.PixelClock.Set((int)number);
                    }
                    else if (key.Equals("Master", StringComparison.OrdinalIgnoreCase))
                    {
                        result = cam.Gain.Hardware.Scaled.SetMaster((int)number);
                    }
                    if (result != Status.Success)
                    {
                        return result;
                    }
                }
                return Status.Success;
            }
        }

        #endregion

        #region Image measure

        public class ImageAccess
        {
            internal ImageAccess(Camera aCamera)
            {
                Measure = new MeasureAccess(aCamera);
            }

            public MeasureAccess Measure { get; private set; }
        }

        public class MeasureAccess
        {
            private readonly Camera cam;

            internal MeasureAccess(Camera aCamera)
            {
                cam = aCamera;
            }

            public Status SetAOI(int aIndex, Rectangle aArea)
            {
                lock (cam.sync)
                {
                    cam.measureAreas[aIndex] = aArea;
                }
                return Status.Success;
            }

            /// <summary>Returns the measure area and the sharpness of the last frame inside it.</summary>
            public Status Inquire(int aIndex, out Rectangle aArea, out UInt32 aValue)
            {
                lock (cam.sync)
                {
                    if (!cam.measureAreas.TryGetValue(aIndex, out aArea))
                    {
                        aValue = 0;
                        return cam.Fail(Status.InvalidParameter, "No measure area " + aIndex + ".");
                    }
                    aValue = cam.Sharpness(aArea);
                    return Status.Success;
                }
            }
        }

        #endregion
    }
}
