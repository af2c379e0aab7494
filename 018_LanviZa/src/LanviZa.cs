/*
 * Coordinates a cassette imaging run. It connects a microcontroller and a camera, then moves the
 * cassette until brightness blobs in camera frames show a dark gap and later a lit well. For each
 * well it captures frames at several camera heights and saves them as files. StartCapture drives
 * the run through FindCassette, FindWell, CaptureImages and the optional stacking logic, and
 * reports progress through the events. The cancelToken and capturing fields are shared with
 * AbortCapture, RunAutoExposure and the search loops, which poll the token between steps.
 * stepsToEject counts cassette travel so EjectCasette can return the cassette, and Startup must
 * succeed before StartCapture does any work.
 */
using LanviZa.Interfaces;
using LanviZa.Interfaces.Api;
using LanviZa.Interfaces.Camera;
using LanviZa.Interfaces.FocusStack;
using LanviZa.Interfaces.MicroController;
using LanviZa.Log;
using LanviZa.Resources.Events;
using LanviZa.Resources.Parameters;
using LanviZa.Resources.Status;
using LanviZa.Resources.Usb;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ImageProcessing;
using ImageProcessing.ColorFilter;
using ImageProcessing.Other;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.MathsAndStats;
using Interfaces;
using FFTWSharp;
using LanviZa.Resources.Log;
using MessageType = LanviZa.Resources.Log.MessageType;
using Image = System.Drawing.Image;

namespace LanviZa
{
    /// <summary>
    /// Implements ILanviZa. The public operations are async. The search and capture loops run on
    /// thread-pool tasks and block on device calls with Wait or Result, so the device interfaces
    /// are called from background threads.
    /// </summary>
    public class LanviZa : ILanviZa
    {
        // Events
        public event EventHandler<CameraImageEventArgs> StreamImageCaptured;
        /// <summary>
        /// Raised once for each frame saved by CaptureImages. It carries the same bytes written to
        /// the .jpg file and fires on the background thread that runs the capture loop.
        /// </summary>
        public event EventHandler<CameraImageEventArgs> ImageCaptured;
        /// <summary>
        /// Raised once before each cassette. A handler sets Cancel to end the run; otherwise the
        /// capture continues. Handlers run on a thread-pool thread, and the run waits for them to
        /// return.
        /// </summary>
        public event EventHandler<CancelEventArgs> RequestInsertCassette;
        /// <summary>
        /// Raised for each well after its frames are saved. When StackImages is set, it is raised
        /// instead after that well's stacking finishes, from the background stacking chain, and it
        /// is skipped if the run was cancelled meanwhile.
        /// </summary>
        public event EventHandler<ImagePathEventArgs> WellCaptureComplete;

        /// <summary>
        /// Raised twice for each well: with atWell false before the well search, and with atWell
        /// true only when the well was found and centred.
        /// </summary>
        public event EventHandler<CassetteMovementEventArgs> CassetteMovement;
        /// <summary>
        /// Raised with false before the cassette search. It is raised with true only when the
        /// cassette is found; a failed search raises nothing further.
        /// </summary>
        public event EventHandler<BooleanEventArgs> DetectingCassette;
        /// <summary>
        /// False marks the start of the focus sweep and settle wait at a well, and true marks their
        /// end. True is not raised when the wait is cancelled.
        /// </summary>
        public event EventHandler<BooleanEventArgs> WaitingAtWell;
        /// <summary>
        /// False is raised inside CaptureImages just before the height frames are taken. True is
        /// raised by StartCapture after CaptureImages returns for that well.
        /// </summary>
        public event EventHandler<BooleanEventArgs> CapturingImages;
        /// <summary>
        /// False is raised before the run waits for pending stacking, and true after that wait.
        /// Both are skipped when the run was cancelled.
        /// </summary>
        public event EventHandler<BooleanEventArgs> CompletingStacking;

        /// <summary>
        /// Raised with false when the camera connection starts, then with the connection result.
        /// </summary>
        public event EventHandler<BooleanEventArgs> CameraConnected;
        /// <summary>
        /// Raised with false when the microcontroller connection starts, then with the connection
        /// result.
        /// </summary>
        public event EventHandler<BooleanEventArgs> MicroControllerConnected;
        public event EventHandler ShutdownComplete;
        /// <summary>
        /// AbortCapture raises false when it begins cancelling a running capture and true once the
        /// run has stopped. StartCapture also raises true itself when a run ends cancelled, so a
        /// listener can see true twice for one abort.
        /// </summary>
        public event EventHandler<BooleanEventArgs> AbortingCapture;

        /// <summary>
        /// Raised with false when a run begins and with true when it ends without cancellation.
        /// </summary>
        public event EventHandler<BooleanEventArgs> CaptureComplete;

        // Dependancies
        protected readonly IMicroController MicroController;
        /// <summary>
        /// The constructor, Startup and Shutdown tolerate a null camera when they attach or detach
        /// the stream handler.
        /// </summary>
        protected readonly ICamera Camera;
        /// <summary>
        /// Used only when CaptureParameters.StackImages is set. StackImages receives the folder
        /// holding one well's frames.
        /// </summary>
        protected readonly IFocusStack StackLogic;

        /// <summary>
        /// Set only after both devices connect and their status loads, and cleared by Shutdown.
        /// StartCapture returns at once while it is false.
        /// </summary>
        private bool Started;

        // Capture
        protected CancellationTokenSource cancelToken;
        /// <summary>
        /// True while StartCapture or RunAutoExposure runs. AbortCapture polls it to learn when the
        /// run has wound down.
        /// </summary>
        private bool capturing = false;

        /// <summary>
        /// Full travel count for one cassette. EjectCasette compares the remaining count against
        /// half of it, 2700.
        /// </summary>
        private const int totalStepsToEject = 5400;
        /// <summary>
        /// Reset to the total for each inserted cassette. Every forward move through the wrapper
        /// lowers it and every backward move raises it; for example, forward moves totalling 1,797
        /// steps leave 3,603.
        /// </summary>
        private int stepsToEject = totalStepsToEject;

        // Other
        private string OutputPath;
        /// <summary>
        /// Optional subfolder under CapturedImages. When it is blank, frames go straight into
        /// CapturedImages.
        /// </summary>
        private string OutputPrefix;
        /// <summary>
        /// Converts millimetres to motor steps, and callers truncate the result. For example 3 mm
        /// gives 209.79 steps, the base distance of the searches, and 5 mm gives 349 steps.
        /// </summary>
        private const double StepsPerMm = 69.93;

        /// <summary>
        /// Minimum lit-blob pixel count for the blackout test and for the focus bounding box. The
        /// whiteout and centring searches use 1% of the frame area instead.
        /// </summary>
        private const int MinBlobThresh = 5000;
        /// <summary>
        /// Threshold passed to FloatImage.GreaterThanThresholdImage; pixels above it count as lit
        /// in FindLightBlob.
        /// </summary>
        private const float intensityThreshold = 0.92156863f;

        //FindWell
        private BinaryShrinkMainlyBlackFast shrink = new BinaryShrinkMainlyBlackFast();

        /// <summary>
        /// Stores the devices and attaches the stream forwarder right away, so streamed frames are
        /// forwarded even before Startup. No device connection happens here.
        /// </summary>
        public LanviZa(IMicroController microController, ICamera camera, IFocusStack stackLogic)
        {
            this.MicroController = microController;
            this.Camera = camera;
            this.StackLogic = stackLogic;

            if (this.Camera != null)
            {
                this.Camera.StreamImageCaptured += Camera_StreamImageCaptured;
            }
        }

        #region public methods

        /// <summary>
        /// Returns true at once when already started. Otherwise it opens the log, records host
        /// information and connects both devices in parallel. Only when both connections succeed
        /// does it load their status, turn the green light on and mark the API started. A failure
        /// leaves Started false, so a later call repeats the whole sequence.
        /// </summary>
        public virtual async Task<bool> Startup(string outputPath, string outputPrefix)
        {
            if (this.Started)
            {
                return true;
            }

            // Shutdown detaches the camera's stream; a restart attaches it again (once).
            if (this.Camera != null)
            {
                // Removing before adding leaves exactly one subscription, whether or not the
                // constructor's handler is still attached.
                this.Camera.StreamImageCaptured -= Camera_StreamImageCaptured;
                this.Camera.StreamImageCaptured += Camera_StreamImageCaptured;
            }

            // A null, empty or whitespace path falls back to the per-user default folder, which
            // then holds both the log and the captures.
            if (string.IsNullOrWhiteSpace(outputPath))
            {
                outputPath = this.DefaultOutputPath();
            }

            this.OutputPath = outputPath;
            this.OutputPrefix = outputPrefix;

            // The log is started before anything below writes to it. Shutdown closes it again.
            MessageLog.Instance.StartLog(outputPath, outputPrefix);
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Starting up the Meldatro API Type: {this.GetType()}", nameof(Startup));

            //Log ComputerInformation
            await LogComputerInformation();

            // Both connections start before either is awaited, so the two devices connect at the
            // same time.
            var tasks = new List<Task<bool>>
            {
               ConnectMicroController(),
               ConnectCamera(),
            };

            await Task.WhenAll(tasks);

            // Any false result fails the startup, and the loop stops at the first one.
            bool success = true;
            foreach (var task in tasks)
            {
                if (!task.Result)
                {
                    success = false;
                    break;
                }
            }

            if (success)
            {
                // Queries both devices once after connecting. No capture is running at this point,
                // so the cancel token field is null and the calls get no cancel source.
                await this.LoadStatus();

                await this.MicroController.SetGreenStatusLightOn(true, null);
                this.Started = true;
            }

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Meldatro API startup {(this.Started ? "Succeeded" : "Failed")} Type: {this.GetType()}", nameof(Startup));

            return this.Started;
        }

        /// <summary>
        /// Writes to the log the host executable's path and version, the processor, memory and
        /// machine details, and the attached USB hubs, all on a thread-pool task. WMI failures do
        /// not escape: a hardware failure silently skips the remaining hardware lines, while a USB
        /// failure logs a single line instead.
        /// </summary>
        private async Task LogComputerInformation()
        {
            await Task.Factory.StartNew(() =>
            {
                // A host without a managed entry assembly (e.g. a test runner's domain) reports the API's own.
                var entryAssembly = System.Reflection.Assembly.GetEntryAssembly() ?? this.GetType().Assembly;

                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"VERSION: Running from: {entryAssembly.Location}", nameof(LogComputerInformation));
                string exeVersion = entryAssembly.GetName().Version.ToString();
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"VERSION: Host Application Version: {exeVersion}", nameof(LogComputerInformation));

                try
                {
                    // Both searchers are disposed when the block ends. A property whose value is
                    // null throws on ToString, which abandons the rest of the hardware lines.
                    using (ManagementObjectSearcher mos = new ManagementObjectSearcher("select * from Win32_Processor"))
                    using (ManagementObjectSearcher server = new ManagementObjectSearcher("select * from Win32_ComputerSystem"))
                    {
                        foreach (ManagementObject mo in mos.Get())
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Processor Name: {mo["Name"].ToString()}", nameof(LogComputerInformation));
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Number Of Cores: {mo["NumberOfCores"].ToString()}", nameof(LogComputerInformation));
                        }

                        foreach (ManagementObject mo in server.Get())
                        {
                            // Divides the byte count by 1024 up to three times, and the MB and GB
                            // checks only run after the KB step. For example, 17,179,869,184 bytes
                            // becomes 16,777,216 KB, then 16,384 MB, then 16 GB. Counts under 1024
                            // stay in bytes.
                            if (float.TryParse(mo["TotalPhysicalMemory"].ToString(), out float totalMemory))
                            {
                                float scale = 1024f;
                                string units = "B";

                                if (totalMemory >= scale)
                                {
                                    totalMemory /= scale;
                                    units = "KB";

                                    if (totalMemory >= scale)
                                    {
                                        totalMemory /= scale;
                                        units = "MB";
                                    }

                                    if (totalMemory >= scale)
                                    {
                                        totalMemory /= scale;
                                        units = "GB";
                                    }
                                }

                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Total System Memory: {totalMemory} {units}", nameof(LogComputerInformation));
                            }

                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Manufacturer: {mo["Manufacturer"].ToString()}", nameof(LogComputerInformation));
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Model: {mo["Model"].ToString()}", nameof(LogComputerInformation));
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: Computer Name: {mo["Name"].ToString()}", nameof(LogComputerInformation));
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: System Type: {mo["SystemType"].ToString()}", nameof(LogComputerInformation));
                        }
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    var usbDeviceList = GetUSBDevices();

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, "SYSTEM: USB: Connected USB Devices", nameof(LogComputerInformation));
                    foreach (var item in usbDeviceList)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: USB: {item}", nameof(LogComputerInformation));
                    }
                }
                catch (Exception)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Info, $"SYSTEM: USB: Could not get USB devices", nameof(LogComputerInformation));
                }
            });
        }

        /// <summary>
        /// Queries WMI for Win32_USBHub entries and copies DeviceID, PNPDeviceID and Description
        /// into UsbDeviceInfo objects. The searcher is disposed right after Get, and the collection
        /// after the copy loop. A property holding null becomes a null string.
        /// </summary>
        private static List<UsbDeviceInfo> GetUSBDevices()
        {
            List<UsbDeviceInfo> devices = new List<UsbDeviceInfo>();
            ManagementObjectCollection collection;
            using (var searcher = new ManagementObjectSearcher(@"Select * From Win32_USBHub"))
                collection = searcher.Get();

            foreach (var device in collection)
            {
                devices.Add(new UsbDeviceInfo(
                (string)device.GetPropertyValue("DeviceID"),
                (string)device.GetPropertyValue("PNPDeviceID"),
                (string)device.GetPropertyValue("Description")
                ));
            }
            collection.Dispose();
            return devices;
        }

        /// <summary>
        /// Requests the microcontroller and camera status at the same time and wraps both results.
        /// It passes the current cancel source, which is null outside a run. A faulted device call
        /// makes the await throw.
        /// </summary>
        public async Task<LanviZaStatus> LoadStatus()
        {
            List<Task> tasks = new List<Task>();

            Task<MicroControllerStatus> microStatusTask = this.MicroController.GetStatus(this.cancelToken);
            Task<CameraStatus> cameraStatusTask = this.Camera.GetStatus(this.cancelToken);

            tasks.Add(microStatusTask);
            tasks.Add(cameraStatusTask);

            await Task.WhenAll(tasks);

            LanviZaStatus meldatroStatus = new LanviZaStatus(microStatusTask.Result, cameraStatusTask.Result);

            return meldatroStatus;
        }

        /// <summary>
        /// Runs a full capture. For each requested cassette it homes the camera, asks the host to
        /// insert a cassette and finds it. For each of the cassette's two wells it finds the well,
        /// captures frames at several heights, and either queues stacking or reports the well
        /// directly, then ejects the cassette. Every break out of the cassette loop still reaches
        /// the motor and light shutdown below.
        /// </summary>
        public async Task StartCapture(CaptureParameters captureParameters)
        {
            if (!this.Started)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "API has not been initialized", nameof(StartCapture));
                return;
            }

            if (captureParameters == null)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "LanviZa.StartCapture: Parameter captureParameters not set", nameof(StartCapture));
                return;
            }

            // Stops any run already in progress and waits until its loop has exited, so the shared
            // token and flag are not replaced underneath it.
            await this.AbortCapture();

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "Starting image capture", nameof(StartCapture));

            Stopwatch swCapture = new Stopwatch();
            swCapture.Start();

            // Each run gets a new cancel source. AbortCapture cancels it, and every search and
            // capture loop checks it.
            this.cancelToken = new CancellationTokenSource();
            this.capturing = true;
            // A false CaptureComplete tells listeners that a run has begun. The matching true
            // comes only when the run ends without a cancel.
            this.RaiseCaptureComplete(false);

            // For example, an OutputPath of out with prefix RunA gives out\CapturedImages\RunA.
            // With a blank prefix the path ends in CapturedImages followed by a backslash.
            string baseFolderPath = $"{this.OutputPath}\\CapturedImages\\{(!string.IsNullOrWhiteSpace(this.OutputPrefix) ? $"{this.OutputPrefix}" : string.Empty)}";

            if (!Directory.Exists(baseFolderPath))
            {
                Directory.CreateDirectory(baseFolderPath);
            }

            // Deletes every file and subfolder already in the folder. Well folders are named only
            // by number, so without this old frames would mix with new ones.
            DirectoryInfo folder = new DirectoryInfo(baseFolderPath);
            foreach (FileInfo file in folder.GetFiles())
            {
                file.Delete();
            }

            foreach (DirectoryInfo subDirectory in folder.GetDirectories())
            {
                subDirectory.Delete(true);
            }

            // Tail of the chain of stacking tasks. Each new well's stacking is attached after it,
            // so wells are stacked one at a time in capture order while capture goes on.
            Task lastStackTask = null;

            // Numbers wells across the whole run, not per cassette: cassette 1 gives wells 1 and
            // 2, and cassette 2 gives 3 and 4. The number advances even when a well is not found,
            // which leaves a gap in the folder numbers.
            int wellNumber = 1;
            for (int cassetteNumber = 0; cassetteNumber < captureParameters.CassettesToCapture; cassetteNumber++)
            {
                // Cassette and well searches use low-resolution frames. CaptureImages switches to
                // high resolution only for the saved frames.
                await this.Camera.EnableLowResolution(this.cancelToken);

                // If the camera fails to reach home, the whole run ends, not just this cassette.
                bool result = await this.MicroControllerCameraGotoHome(this.cancelToken);
                if (!result)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "Camera did not reach home switch", nameof(StartCapture));
                    break;
                }

                // Checked after homing, so a cancel made during the home move ends the run before
                // the insert prompt.
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    break;
                }

                // When a handler cancels, the run's token is cancelled and the loop ends without
                // ejecting, so the run finishes as aborted.
                if (await this.SendRequestInsertCassette())
                {
                    // The cassette is taken to start at its load position, so the travel count
                    // restarts for each cassette.
                    this.stepsToEject = totalStepsToEject;

                    this.RaiseDetectingCassette(false);
                    result = await this.FindCassette(captureParameters);
                    if (result)
                    {
                        this.RaiseDetectingCassette(true);

                        // Moves 5 mm (349 steps) past the dark point found by FindCassette before
                        // the first well search.
                        await this.MoveCassette(5, true);

                        // Each cassette holds two wells. cNum and wNum are the 1-based numbers
                        // used in events and stacking.
                        for (int cassetteWellNumber = 0; cassetteWellNumber < 2; cassetteWellNumber++)
                        {
                            int cNum = cassetteNumber + 1;
                            int wNum = cassetteWellNumber + 1;

                            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(StartCapture));
                                break;
                            }
                            
                            this.RaiseCassetteMovement(cNum, captureParameters.CassettesToCapture, wNum, false);
                            // FindWell moves on from wherever the cassette stands, so the second
                            // well is searched from the position where centring the first well
                            // left it.
                            result = await this.FindWell(captureParameters);
                            if (result)
                            {
                                this.RaiseCassetteMovement(cNum, captureParameters.CassettesToCapture, wNum, true);

                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(StartCapture));
                                    break;
                                }

                                // Saves frames into a folder named by wellNumber under
                                // baseFolderPath. The same path is built just below for stacking
                                // and reporting.
                                await this.CaptureImages(captureParameters, wellNumber, baseFolderPath);

                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(StartCapture));
                                    break;
                                }

                                // Marks the end of this well's frame capture, pairing with the
                                // false that CaptureImages raised before its height loop.
                                this.RaiseCapturingImages(true);

                                string imagePath = $"{baseFolderPath}\\{wellNumber}";
                                if (captureParameters.StackImages)
                                {
                                    // The closure captures this iteration's imagePath, cNum and
                                    // wNum, so a deferred stack uses this well's values. It blocks
                                    // its thread on StackImages and reports the well only when the
                                    // run was not cancelled meanwhile. The token field is read
                                    // when the action runs; StartCapture awaits the chain before
                                    // clearing that field.
                                    Action stackAction = () =>
                                    {
                                        this.StackLogic.StackImages(imagePath, cNum, wNum, this.cancelToken).Wait();

                                        if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                        {
                                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(StartCapture));
                                            return;
                                        }

                                        this.RaiseWellCaptureComplete(imagePath, cNum, wNum);
                                    };

                                    if (lastStackTask != null)
                                    {
                                        // ContinueWith runs the next action whether the previous
                                        // one completed or faulted, so a failing stack does not
                                        // stop later wells.
                                        lastStackTask = lastStackTask.ContinueWith(t =>
                                        {
                                            stackAction.Invoke();
                                        });
                                    }
                                    else
                                    {
                                        // The first stacking task starts on the thread pool, and
                                        // later ones chain from it.
                                        lastStackTask = Task.Factory.StartNew(stackAction);
                                    }
                                }
                                else
                                {
                                    this.RaiseWellCaptureComplete(imagePath, cNum, wNum);
                                }

                                // Returns the camera to home after each well, so the next
                                // CaptureImages can start its height offsets from zero.
                                await this.MicroControllerCameraGotoHome(this.cancelToken);
                            }
                            else
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, $"Well {wellNumber} not found", nameof(StartCapture));
                            }

                            wellNumber++;
                        }
                    }
                    else
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "Cassette not found", nameof(StartCapture));
                    }
                }
                else
                {
                    this.cancelToken?.Cancel();
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled by user", nameof(StartCapture));
                    break;
                }

                // Ejects every cassette that got past the insert request, including ones where the
                // cassette or a well was not found or the well loop stopped on a cancel.
                await this.EjectCasette();
            }

            // After the loop, both motors are put to sleep, set to sleep after each move again,
            // and the light is switched off. These calls are passed no cancel source.
            await this.MicroController.SleepCameraAcctuator(true, null);
            await this.MicroController.SleepCassetteStepper(true, null);

            await this.MicroController.SetCameraSleepAfterGo(true, null);
            await this.MicroController.SetCassetteSleepAfterGo(true, null);
            await this.MicroController.SetIllumination(0, null);

            // Stacking events are skipped after a cancel. The pending stacking chain is still
            // awaited either way, and each queued action skips its completion event once the token
            // is cancelled.
            if (this.cancelToken == null || !this.cancelToken.IsCancellationRequested)
            {
                this.RaiseCompletingStacking(false);
            }

            if (lastStackTask != null)
            {
                await lastStackTask;
            }

            if (this.cancelToken == null || !this.cancelToken.IsCancellationRequested)
            {
                this.RaiseCompletingStacking(true);
            }

            swCapture.Stop();
            // A cancelled run ends with AbortingCapture(true) instead of CaptureComplete(true).
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Image capture Cancelled - Runtime: {swCapture.Elapsed.Hours:00}:{swCapture.Elapsed.Minutes:00}:{swCapture.Elapsed.Seconds:00}:{swCapture.Elapsed.Milliseconds:0000}", nameof(StartCapture));

                this.RaiseAbortingCapture(true);
            }
            else
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Image capture Complete - Runtime: {swCapture.Elapsed.Hours:00}:{swCapture.Elapsed.Minutes:00}:{swCapture.Elapsed.Seconds:00}:{swCapture.Elapsed.Milliseconds:0000}", nameof(StartCapture));

                this.RaiseCaptureComplete(true);
            }

            // The token and flag are cleared last, so a waiting AbortCapture sees capturing false
            // only after every event above has been raised.
            this.cancelToken = null;
            this.capturing = false;
        }

        /// <summary>
        /// Does nothing when no run is active. Otherwise it cancels the current run and, on a
        /// thread-pool thread, polls the capturing flag every 250 ms until StartCapture or
        /// RunAutoExposure clears it. There is no timeout, so it waits as long as the run takes to
        /// notice the cancel.
        /// </summary>
        public async Task AbortCapture()
        {
            await Task.Factory.StartNew(() =>
            {
                if (this.capturing)
                {
                    this.RaiseAbortingCapture(false);
                    this.cancelToken?.Cancel();

                    int loopCnt = 0;
                    while (this.capturing)
                    {
                        Task.Delay(TimeSpan.FromMilliseconds(250)).Wait();
                        loopCnt++;
                    }
                    this.RaiseAbortingCapture(true);
                }
            });
        }
        /// <summary>
        /// Returns the cassette using the tracked step count. With at most 2700 steps left it moves
        /// forward the remaining count: 2,000 left gives a forward move of 2,000, and the count
        /// drops to 0. With more than 2700 left it passes a negative forward count equal to the
        /// steps already travelled plus 100: 5,000 left means 400 travelled, so delta is -500 and
        /// the count rises to 5,500. No cancel source is passed.
        /// </summary>
        public async Task EjectCasette()
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Ejecting Cassette", nameof(EjectCasette));

            int delta = this.stepsToEject;
            if (this.stepsToEject > 2700)
            {
                delta = -(totalStepsToEject - this.stepsToEject + 100);
            }

            await this.MicroControllerCassetteGoForward(delta, null);
            await this.MicroController.SetBlueStatusLightOn(false, null);
        }

        /// <summary>
        /// Detaches the stream forwarder, stops any run and disconnects both devices in parallel.
        /// It then clears Started and closes the log before raising ShutdownComplete. A later
        /// Startup attaches the forwarder again.
        /// </summary>
        public virtual async Task Shutdown()
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Shutting down Meldatro API Type: {this.GetType()}", nameof(Shutdown));
            if (this.Camera != null)
            {
                this.Camera.StreamImageCaptured -= Camera_StreamImageCaptured;
            }

            await this.AbortCapture();

            List<Task> tasks = new List<Task>();
            if (this.MicroController != null)
            {
                tasks.Add(this.MicroController.Disconnect());
            }

            if (this.Camera != null)
            {
                tasks.Add(this.Camera.Disconnect());
            }

            await Task.WhenAll(tasks);

            this.Started = false;

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Meldatro API Shutdown complete Type: {this.GetType()}", nameof(Shutdown));

            // The log stays closed until the next Startup opens it, so RaiseShutdownComplete below
            // writes no log line.
            MessageLog.Instance.CloseLog();

            this.RaiseShutdownComplete();
        }

        /// <summary>
        /// Captures one frame with the current cancel source, which is null outside a capture or
        /// auto-exposure run. Callers decode the returned bytes with Image.FromStream.
        /// </summary>
        public async Task<byte[]> CaptureImage()
        {
            return await this.Camera.CaptureImage(this.cancelToken);
        }

        /// <summary>
        /// Passes the current cancel source. Streamed frames then arrive through the camera's event
        /// and are forwarded by Camera_StreamImageCaptured.
        /// </summary>
        public async Task EnableStreaming(bool enable)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Enabling streaming", nameof(EnableStreaming));

            await this.Camera.EnableStreaming(enable, this.cancelToken);

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Enabled streaming", nameof(EnableStreaming));
        }

        /// <summary>
        /// Claims the shared token and capturing flag the way a capture does, so AbortCapture can
        /// stop it and StartCapture's own abort waits for it. It locates the lit area, shows it to
        /// the host, and has the camera search for an exposure inside that area, starting from
        /// illumination 150 and exposure 30. It leaves the camera in high resolution.
        /// </summary>
        public async Task<double> RunAutoExposure()
        {
            this.cancelToken = new CancellationTokenSource();
            this.capturing = true;

            await this.Camera.EnableLowResolution(this.cancelToken);

            // Gets the bounding box of the largest lit blob, or the whole frame when no blob is
            // large enough.
            Rectangle? boundingBox = await this.CalculateBoundingBox();

            if (boundingBox.HasValue)
            {
                byte[] imageData = await this.CaptureImage();

                //Draw Bounding Box
                using (MemoryStream ms = new MemoryStream(imageData))
                {
                    using (Bitmap image = (Bitmap)Image.FromStream(ms))
                    {
                        using (Graphics g = Graphics.FromImage(image))
                        {
                            // The red outline is 10 pixels wide. It is drawn on a second frame
                            // captured after the box was computed.
                            g.DrawRectangle(new Pen(Brushes.Red, 10), boundingBox.Value);
                        }

                        using (MemoryStream outMs = new MemoryStream())
                        {
                            image.Save(outMs, ImageFormat.Jpeg);
                            // ToArray returns only the JPEG data written to the stream.
                            imageData = outMs.ToArray();
                        }
                    }
                }

                // Sent through the stream event so the host sees the box in its live view.
                StreamImageCaptured?.Invoke(this, new CameraImageEventArgs(imageData));
            }

            // begin low end of exposure saerch @ 150 ilumination
            await this.MicroController.SetIllumination(150, this.cancelToken);
            await this.Camera.SetExposure(30, this.cancelToken);

            double exposureResult = await Camera.RunAutoExposure(boundingBox, this.cancelToken);

            // Switches back to high resolution and captures once; the bytes of that frame are not
            // kept.
            await this.Camera.EnableHighResolution(this.cancelToken);
            await this.CaptureImage();

            // Releases the shared token and flag so an AbortCapture waiting on this run can
            // return.
            this.cancelToken = null;
            this.capturing = false;

            return exposureResult;
        }

        /// <summary>
        /// Sweeps the camera up from home in 75-step increments to 1500 steps, capturing one
        /// medium-resolution frame at each height. Each frame's ring focus values are measured on a
        /// chain of background tasks while the camera moves on, so motion and measurement overlap
        /// but measurements run one at a time. The height with the largest centre-ring value
        /// becomes the top of four capture heights 75 steps apart. Any cancel check returns null.
        /// </summary>
        private async Task<List<int>> FindFocusHeight(CaptureParameters captureParameters)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Finding middle focus height for capture", nameof(FindFocusHeight));

            await this.MicroControllerCameraGotoHome(this.cancelToken);
            await this.Camera.EnableMediumResolution(this.cancelToken);

            // The box is taken once at home height and reused to lay out the rings for every
            // frame.
            var boundingBox = await this.CalculateBoundingBox();

            // Frames are measured under the capture lighting and exposure, not the search
            // settings.
            this.MicroController.SetIllumination(captureParameters.CaptureIllumination, this.cancelToken).Wait();
            this.Camera.SetExposure(captureParameters.CaptureExposure, this.cancelToken).Wait();

            var heightFocus = new Dictionary<int, List<float>>();
            Task lastTask = null;

            int delta = 75;
            // The condition i × 75 ≤ 1500 allows i from 0 to 20, so 21 frames. The first pass does
            // not move, so heights run 0, 75, … 1500 steps above home.
            for (int i = 0; i * delta <= 1500; i++)
            {
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                    return null;
                }

                // Per-iteration copy for the closure, so each deferred measurement labels its
                // frame with its own height and not the loop's final value.
                int iVal = i;
                int stepUp = iVal == 0 ? 0 : delta;
                await this.MicroControllerCameraGoUp(stepUp, this.cancelToken);

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                    return null;
                }

                var imageBytes = await this.CaptureImage();

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                    return null;
                }

                Action FocusAction = () =>
                {
                    // The height is recomputed from the copy: i = 4 gives 300.
                    int height = delta * iVal;

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                        return;
                    }

                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Measuring image focus at height: {height}", nameof(FindFocusHeight));
                    var listfocvalues = this.MeasureImageFocusAsync(imageBytes, boundingBox).Result;

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                        return;
                    }

                    var statusSb = new StringBuilder();
                    foreach (var item in listfocvalues)
                    {
                        if (statusSb.Length > 0)
                        {
                            statusSb.Append(", ");
                        }
                        statusSb.Append(item.ToString());
                    }
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Image focus at height: {height}  -  {statusSb.ToString()}", nameof(FindFocusHeight));

                    // The dictionary is written only from the chained tasks, which run one after
                    // another, so the adds never overlap. Each height is distinct, so Add never
                    // meets a duplicate key.
                    heightFocus.Add(height, listfocvalues);
                };


                // The first measurement starts a new task, and later ones continue from the
                // previous task, which keeps them in frame order.
                if (lastTask == null)
                {
                    lastTask = Task.Factory.StartNew(FocusAction);
                }
                else
                {
                    lastTask = lastTask.ContinueWith(t =>
                    {
                        FocusAction.Invoke();
                    });
                }
            }

            // All measurements must finish before the best height is chosen.
            if (lastTask != null)
            {
                await lastTask;
            }

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                return null;
            }

            // Go back home
            await this.MicroControllerCameraGotoHome(this.cancelToken);

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "FindFocusHeight cancelled", nameof(FindFocusHeight));
                return null;
            }

            var listHeight = new List<int>
            {
                0,
                0,
                0,
                0
            };

            // Starting from 0 means a height wins only with a centre-ring value above zero. If
            // none has one, maxHeight stays 0 and the heights come out as -225, -150, -75 and 0.
            int maxHeight = 0;
            float maxVal = 0;

            foreach (var item in heightFocus)
            {
                // Index 0 is the innermost ring from MeasureImageFocusAsync, so only the area near
                // the box centre decides the best height.
                float val = item.Value[0];

                if (val > maxVal)
                {
                    maxVal = val;
                    maxHeight = item.Key;
                }
            }

            // For a best height of 900 the returned heights are 675, 750, 825 and 900. They are in
            // ascending order, so CaptureImages only moves the camera up between frames.
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Top focus height for capture: {maxHeight}  -  Focus value: {maxVal}", nameof(FindFocusHeight));

            // hardcoded for now.
            listHeight[0] = maxHeight - 225;
            listHeight[1] = maxHeight - 150;
            listHeight[2] = maxHeight - 75;
            listHeight[3] = maxHeight;

            return listHeight;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raises the event with false before connecting and again with the outcome, so a listener
        /// sees a connecting state followed by the result.
        /// </summary>
        private async Task<bool> ConnectMicroController()
        {
            this.MicroControllerConnected?.Invoke(this, new BooleanEventArgs(false));

            bool result = await this.MicroController.Connect();

            this.MicroControllerConnected?.Invoke(this, new BooleanEventArgs(result));

            return result;
        }

        /// <summary>
        /// Uses the same two-step event pattern as the microcontroller connection, here for the
        /// camera.
        /// </summary>
        private async Task<bool> ConnectCamera()
        {
            this.CameraConnected?.Invoke(this, new BooleanEventArgs(false));

            bool result = await this.Camera.Connect();

            this.CameraConnected?.Invoke(this, new BooleanEventArgs(result));

            return result;
        }

        /// <summary>
        /// Forwards each camera stream frame unchanged and keeps the camera as the sender.
        /// </summary>
        private void Camera_StreamImageCaptured(object sender, CameraImageEventArgs e)
        {
            this.StreamImageCaptured?.Invoke(sender, e);
        }

        /// <summary>
        /// Raises RequestInsertCassette on a thread-pool thread and returns true unless a handler
        /// set Cancel. With no handler attached, it returns true at once. The method is virtual, so
        /// a derived class can replace the prompt.
        /// </summary>
        protected virtual async Task<bool> SendRequestInsertCassette()
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"RequestInsertCassette", nameof(SendRequestInsertCassette));

            return await Task<bool>.Factory.StartNew(() =>
            {
                var eventArgs = new CancelEventArgs();
                this.RequestInsertCassette?.Invoke(this, eventArgs);

                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"RequestInsertCassette - Cancel Result: {(eventArgs.Cancel ? "Cancel" : "Continue")}", nameof(SendRequestInsertCassette));

                return !eventArgs.Cancel;
            });
        }

        #endregion

        /// <summary>
        /// Converts millimetres to steps with truncation (5 mm gives 349). It goes through the
        /// wrappers so stepsToEject follows the motion.
        /// </summary>
        private async Task MoveCassette(int deltaMillimeters, bool forwards)
        {
            int delta = (int)(StepsPerMm * deltaMillimeters);

            if (forwards)
            {
                await this.MicroControllerCassetteGoForward(delta, this.cancelToken);
            }
            else
            {
                await this.MicroControllerCassetteGoBackward(delta, this.cancelToken);
            }
        }

        /// <summary>
        /// Runs on a thread-pool task. It chooses the capture heights, waits out the well's settle
        /// time minus the time spent focusing, then captures and saves one high-resolution frame
        /// per height into a folder named by wellPosition, raising ImageCaptured for each. Heights
        /// are treated as offsets from zero, so the camera is expected at home. A cancel ends it
        /// quietly at any check.
        /// </summary>
        private async Task CaptureImages(CaptureParameters captureParameters, int wellPosition, string baseFolderPath)
        {
            if (captureParameters == null)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "LanviZa.CaptureImages: Parameter captureParameters not set", nameof(CaptureImages));
                return;
            }

            await Task.Factory.StartNew(() =>
            {
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(CaptureImages));
                    return;
                }

                int sleepTime = 0;
                // wellPosition is the run-wide well number, so only well 1 of the first cassette
                // uses WaitAtFirstWell. Every later well, including the first well of later
                // cassettes, uses WaitAtSecondWell.
                if (wellPosition == 1)
                {
                    sleepTime = captureParameters.WaitAtFirstWell;
                }
                else
                {
                    sleepTime = captureParameters.WaitAtSecondWell;
                }

                this.RaiseWaitingAtWell(false);
                Stopwatch sw = new Stopwatch();
                sw.Start();

                IEnumerable<int> heightOffsets = null;
                // FindFocusHeight returns null only when cancelled. In that case heightOffsets
                // stays null and the cancel check below returns before it is used.
                if (captureParameters.EnableAutoFocus)
                {
                    var newList = this.FindFocusHeight(captureParameters).Result;
                    if (newList != null)
                    {
                        heightOffsets = newList;
                    }
                }
                else
                {
                    heightOffsets = captureParameters.CaptureOffsets;
                }

                sw.Stop();
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(CaptureImages));
                    return;
                }

                // Take into account the time spent looking for focus height
                sleepTime = sleepTime - (int)sw.Elapsed.TotalSeconds;

                if (sleepTime > 0)
                {
                    if (this.cancelToken != null)
                    {
                        try
                        {
                            // With the token, a cancel ends the delay early. Wait then throws
                            // AggregateException, which is swallowed so the check below reports
                            // the cancel.
                            Task.Delay(TimeSpan.FromSeconds(sleepTime), this.cancelToken.Token).Wait();
                        }
                        catch (AggregateException)
                        {
                        }
                    }
                    else
                    {
                        Task.Delay(TimeSpan.FromSeconds(sleepTime)).Wait();
                    }
                }

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "Cassette capture cancelled", nameof(CaptureImages));
                    return;
                }

                this.RaiseWaitingAtWell(true);

                this.RaiseCapturingImages(false);

                // Capture lighting, exposure and high resolution are applied once, before the
                // height loop.
                this.MicroController.SetIllumination(captureParameters.CaptureIllumination, this.cancelToken).Wait();
                this.Camera.SetExposure(captureParameters.CaptureExposure, this.cancelToken).Wait();
                this.Camera.EnableHighResolution(this.cancelToken).Wait();

                int currHeight = 0;
                foreach (var heightOffset in heightOffsets)
                {
                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.CaptureImages cancelled", nameof(CaptureImages));
                        return;
                    }

                    // Done because the camera gets ejected below the mark when the camera capture device is restarted
                    int delta = heightOffset - currHeight;
                    // Moves by the difference from the last frame's height: heights 675, 750, 825
                    // and 900 give moves of 675, 75, 75 and 75.
                    this.MicroControllerCameraGoUp(delta, this.cancelToken).Wait();

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.CaptureImages cancelled", nameof(CaptureImages));
                        return;
                    }

                    byte[] imageBytes = this.CaptureImage().Result;

                    string baseFileName = $"{baseFolderPath}\\{wellPosition}";

                    if (!Directory.Exists(baseFileName))
                    {
                        Directory.CreateDirectory(baseFileName);
                    }

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.CaptureImages cancelled", nameof(CaptureImages));
                        return;
                    }

                    // Files are named by height offset, and FileMode.Create overwrites an existing
                    // file. Duplicate offsets in CaptureOffsets therefore keep only the last
                    // frame.
                    using (FileStream file = new FileStream($"{baseFileName}\\{heightOffset}.jpg", FileMode.Create))
                    {
                        file.Write(imageBytes, 0, imageBytes.Length);
                    }

                    this.ImageCaptured?.Invoke(this, new CameraImageEventArgs(imageBytes));

                    currHeight = heightOffset;
                }

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.CaptureImages cancelled", nameof(CaptureImages));
                    return;
                }

                // Returns the camera to low resolution for the next well search.
                this.Camera.EnableLowResolution(this.cancelToken);
            });
        }

        #region  FindCassette

        /// <summary>
        /// Prepares the search: blue light off, search illumination and exposure, and
        /// sleep-after-go off for both motors. It then advances the cassette until a frame shows no
        /// large lit area. The blue light turns on only when that dark point is found. Each step is
        /// followed by a cancel check that returns false before the next device call.
        /// </summary>
        private async Task<bool> FindCassette(CaptureParameters captureParameters)
        {
            if (captureParameters == null)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "LanviZa.FindCassette: Parameter captureParameters not set", nameof(FindCassette));
                return false;
            }

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            await this.MicroController.SetBlueStatusLightOn(false, null);
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            await this.MicroController.SetIllumination(captureParameters.WellSearchIllumination, this.cancelToken);
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            await this.Camera.SetExposure(captureParameters.WellSearchExposure, this.cancelToken);
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            // Sleep-after-go stays off for both motors during the searches; StartCapture turns it
            // back on when the run ends.
            await this.MicroController.SetCameraSleepAfterGo(false, this.cancelToken);
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            await this.MicroController.SetCassetteSleepAfterGo(false, this.cancelToken);

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            bool result = await this.GotoBlackout();

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindCassette cancelled", nameof(FindCassette));
                return false;
            }

            if (result)
            {
                await this.MicroController.SetBlueStatusLightOn(true, this.cancelToken);
            }

            return result;
        }

        /// <summary>
        /// Takes up to 8 frames and moves the cassette forward 419 steps after each frame that
        /// still shows a lit blob of more than MinBlobThresh pixels. Returns true at the first
        /// frame without such a blob, with no move after it. Eight lit frames mean 8 moves, 3,352
        /// steps in all, and a false result. A null frame counts as not dark, and the cassette
        /// still moves.
        /// </summary>
        private async Task<bool> GotoBlackout()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                double distanceTotal = StepsPerMm * 3;
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                    return false;
                }

                // 3 mm doubled: 69.93 × 3 × 2 = 419.58, truncated to 419 steps.
                int stepDelta = (int)(distanceTotal * 2);
                int maxLoops = 8;
                bool blackFound = false;

                for (int loop = 0; loop < maxLoops; loop++)
                {
                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                        return false;
                    }

                    byte[] imageData = this.Camera.CaptureImage(this.cancelToken).Result;

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                        return false;
                    }

                    if (imageData != null)
                    {
                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                                return false;
                            }

                            using (Bitmap tempImage = (Bitmap)Image.FromStream(ms))
                            {
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                                    return false;
                                }

                                // The fixed MinBlobThresh, not a fraction of the frame, decides
                                // whether a frame still shows a lit area.
                                Blob blob = this.FindLightBlob(tempImage, MinBlobThresh, intensityThreshold);
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                                    return false;
                                }

                                // No qualifying blob means the frame counts as dark. The loop
                                // stops before moving, so the cassette stays where that frame was
                                // taken.
                                if (blob == null)
                                {
                                    blackFound = true;
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "Image is Black", nameof(GotoBlackout));
                                    break;
                                }
                            }
                        }
                    }

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoBlackout cancelled", nameof(GotoBlackout));
                        return false;
                    }

                    // Blocks this pool thread until the move completes, so the next frame shows
                    // the new position.
                    this.MicroControllerCassetteGoForward(stepDelta, this.cancelToken).Wait();
                }

                return blackFound;
            });
        }

        #endregion


        #region  MicroControllerXXX

        /// <summary>
        /// Every cassette move in this class goes through these two wrappers, so stepsToEject
        /// follows the motion. A negative delta is passed on unchanged and raises the count. An
        /// override that skips this base method leaves the count unchanged.
        /// </summary>
        protected virtual async Task MicroControllerCassetteGoForward(int delta, CancellationTokenSource canToken)
        {
            await this.MicroController.CassetteGoForward(delta, canToken);

            this.stepsToEject -= delta;
        }

        /// <summary>
        /// Backward moves add to the remaining count, undoing the matching forward subtraction.
        /// </summary>
        protected virtual async Task MicroControllerCassetteGoBackward(int delta, CancellationTokenSource canToken)
        {
            await this.MicroController.CassetteGoBackward(delta, canToken);

            this.stepsToEject += delta;
        }

        /// <summary>
        /// Camera height is not tracked here. Callers rely on CameraGotoHome to bring it back to a
        /// known zero.
        /// </summary>
        protected virtual async Task MicroControllerCameraGoUp(int delta, CancellationTokenSource canToken)
        {
            await this.MicroController.CameraGoUp(delta, canToken);
        }

        protected virtual async Task MicroControllerCameraGoDown(int delta, CancellationTokenSource canToken)
        {
            await this.MicroController.CameraGoDown(delta, canToken);
        }

        /// <summary>
        /// Returns the controller's report of whether the camera reached home. StartCapture ends
        /// the run when the home move at the start of a cassette fails.
        /// </summary>
        protected virtual async Task<bool> MicroControllerCameraGotoHome(CancellationTokenSource canToken)
        {
            return await this.MicroController.CameraGotoHome(canToken);
        }
        #endregion

        /// <summary>
        /// Moves the cassette forward 125 steps at a time until a frame holds a lit blob larger
        /// than 1% of its area. It checks up to 60 frames, at most 7,500 steps. It returns true at
        /// the first such frame without moving further.
        /// </summary>
        private async Task<bool> GotoWhiteout()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                double distanceTotal = StepsPerMm * 3;

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                    return false;
                }

                // 69.93 × 3 × 0.6 = 125.874, truncated to 125 steps.
                int stepDelta = (int)(distanceTotal * 0.6);
                int loopCount = 60;

                bool whiteoutFound = false;

                for (int loop = 0; loop < loopCount; loop++)
                {
                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                        return false;
                    }

                    byte[] imageData = this.Camera.CaptureImage(this.cancelToken).Result;

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                        return false;
                    }

                    if (imageData != null)
                    {
                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                                return false;
                            }

                            using (Bitmap tempImage = (Bitmap)Image.FromStream(ms))
                            {
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                                    return false;
                                }

                                int imageWidth = tempImage.Width;
                                int imageHeight = tempImage.Height;
                                // 1% of the frame area: a 1000 × 800 frame needs more than 8,000
                                // lit pixels.
                                int blobMinSizeThresh = (int)(imageWidth * imageHeight * 0.01);

                                Blob blob = this.FindLightBlob(tempImage, blobMinSizeThresh, intensityThreshold);
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                                    return false;
                                }

                                whiteoutFound = blob != null;

                                if (whiteoutFound)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, "Image is White", nameof(GotoWhiteout));
                                    break;
                                }
                            }
                        }
                    }

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(GotoWhiteout));
                        return false;
                    }

                    // Blocks until the move finishes, so the next frame reflects the new position.
                    this.MicroControllerCassetteGoForward(stepDelta, this.cancelToken).Wait();
                }

                return whiteoutFound;
            });
        }

        /// <summary>
        /// Finds the largest connected region above threshHold in a grey copy of the image, after
        /// two passes of the shrink filter. It returns that blob, with centroids computed, when it
        /// has more than blobMinSizeThresh pixels; otherwise, or on a cancel, it returns null. The
        /// caller keeps ownership of tempImage.
        /// </summary>
        private Blob FindLightBlob(Bitmap tempImage, int blobMinSizeThresh, float threshHold)
        {
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(FindLightBlob));
                return null;
            }

            Bitmap grayImage = tempImage;
            grayImage = BitmapConverter.ConvertToGrayScale(grayImage);

            FloatImage floatImage = new FloatImage(grayImage);
            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(FindLightBlob));
                grayImage.Dispose();
                return null;
            }

            Blob largestBlob = null;
            Bitmap thresholdImage = FloatImage.GreaterThanThresholdImage(floatImage, threshHold);
            // Each ApplyShrink disposes its input when the filter returns a new bitmap, so after
            // the two passes only the final threshold image remains.
            thresholdImage = this.ApplyShrink(thresholdImage);
            thresholdImage = this.ApplyShrink(thresholdImage);

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(FindLightBlob));
                thresholdImage.Dispose();
                grayImage.Dispose();
                return null;
            }

            // BlobImage gets a clone, so the threshold bitmap can be disposed right away. The
            // labelled BlobsImage is disposed once the largest blob has been taken.
            BlobImage blobImage = new BlobImage((Bitmap)thresholdImage.Clone(), grayImage);
            thresholdImage.Dispose();
            largestBlob = blobImage.GetLargestBlob();
            blobImage.BlobsImage.Dispose();

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWhiteout cancelled", nameof(FindLightBlob));
                grayImage.Dispose();
                return null;
            }

            if (largestBlob != null)
            {
                // The comparison is strict, so a blob of exactly the threshold size is rejected.
                // Centroids are computed only for accepted blobs, and GotoWellCentre reads them.
                if (largestBlob.PixelCount > blobMinSizeThresh)
                {
                    // compute centroids of blob
                    Blob.ComputeCentroids(largestBlob);
                }
                else
                {
                    largestBlob = null;
                }
            }

            // The grey conversion normally produces a new bitmap. The reference check avoids
            // disposing the caller's image when it does not.
            if (!ReferenceEquals(grayImage, tempImage))
            {
                grayImage.Dispose();
            }

            return largestBlob;
        }

        /// <summary>
        /// Applies the shared shrink filter and takes ownership of source. If a new bitmap comes
        /// back, source is disposed; if the filter returned source itself, it is passed back as is.
        /// </summary>
        private Bitmap ApplyShrink(Bitmap source)
        {
            Bitmap result = this.shrink.Apply(source);
            if (!ReferenceEquals(result, source))
            {
                source.Dispose();
            }

            return result;
        }

        #region  WellFocus
        /// <summary>
        /// Captures one frame and returns the bounding box of its largest lit blob of more than
        /// MinBlobThresh pixels. When no blob qualifies it returns the full-frame rectangle, so
        /// callers always get a box in that frame's pixel coordinates.
        /// </summary>
        private async Task<Rectangle> CalculateBoundingBox()
        {
            byte[] imageData = await this.CaptureImage();
            Blob blob = null;

            using (MemoryStream ms = new MemoryStream(imageData))
            {
                using (Bitmap tempImage = (Bitmap)Image.FromStream(ms))
                {
                    blob = this.FindLightBlob(tempImage, MinBlobThresh, intensityThreshold);

                    if (blob != null)
                    {
                        return blob.BoundingBox;
                    }
                    else
                    {
                        return new Rectangle(0, 0, tempImage.Width, tempImage.Height);
                    }
                }
            }
        }

        /// <summary>
        /// Steers the cassette until the lit blob's centroid sits on the frame's middle row,
        /// checking up to 30 frames. The centroid's pixel offset from the middle row becomes steps,
        /// on the assumption that the frame height spans 3 mm of travel. Returns true once the
        /// correction is under 5 steps or the centroid is within 5 pixels of the middle row.
        /// </summary>
        private async Task<bool> GotoWellCentre()
        {
            return await Task<bool>.Factory.StartNew(() =>
            {
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                    return false;
                }

                double distanceTotal = StepsPerMm * 3;
                int stepDelta = (int)(distanceTotal * 0.6);

                int loopCount = 30;

                bool isFound = false;

                for (int loop = 0; loop < loopCount; loop++)
                {
                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                        return false;
                    }

                    byte[] imageData = this.Camera.CaptureImage(this.cancelToken).Result;

                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                    {
                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                        return false;
                    }

                    if (imageData != null)
                    {
                        using (MemoryStream ms = new MemoryStream(imageData))
                        {
                            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                                return false;
                            }

                            using (Bitmap tempImage = (Bitmap)Image.FromStream(ms))
                            {
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                                    return false;
                                }

                                int imageWidth = tempImage.Width;
                                int imageHeight = tempImage.Height;
                                int centerY = (int)(imageHeight * 0.5);
                                // The frame height is taken to cover 3 mm, or 209.79 steps. A
                                // frame 960 pixels high gives about 0.2185 steps per pixel.
                                double stepsPerPixel = distanceTotal / imageHeight;
                                int blobMinSizeThresh = (int)(imageWidth * imageHeight * 0.01);

                                Blob blob = this.FindLightBlob(tempImage, blobMinSizeThresh, intensityThreshold);

                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                                    return false;
                                }

                                if (blob != null)
                                {
                                    Vector2D blobCenterPt = new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.CentroidX), (float)blob.GetBlobProperty(Blob.BlobProperties.CentroidY));
                                    if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                    {
                                        MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                                        return false;
                                    }

                                    // Positive when the centroid lies above the middle row. With
                                    // centerY 480, a centroid at Y 300 gives 180 × 0.2185 = 39.3,
                                    // so 39 steps forward. A centroid at Y 600 gives -120 × 0.2185
                                    // = -26.2, which is floored to -27.
                                    stepDelta = (int)(Math.Floor((int)Math.Floor((double)(centerY - blobCenterPt.Y)) * stepsPerPixel));

                                    // Either test is enough: a step correction below 5, or a
                                    // centroid within 5 pixels of the middle row.
                                    if (Math.Abs(stepDelta) < 5 || (blobCenterPt.Y >= (centerY - 5) && blobCenterPt.Y <= (centerY + 5)))
                                    {
                                        isFound = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // With no large enough blob, the cassette backs up 125 steps
                                    // through a forward move with a negative count, which also
                                    // raises stepsToEject.
                                    stepDelta = (int)-(distanceTotal * 0.6);
                                }
                            }
                        }

                        if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                        {
                            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.GotoWellCentre cancelled", nameof(GotoWellCentre));
                            return false;
                        }

                        // Reached only when a frame was returned; a null frame repeats the loop
                        // without moving.
                        this.MicroControllerCassetteGoForward(stepDelta, this.cancelToken).Wait();
                    }
                }

                return isFound;
            });
        }

        #endregion

        #region  FindWell
        /// <summary>
        /// Applies the search lighting and turns sleep-after-go off, then moves forward 15 mm
        /// (1,048 steps) past the dark gap before searching. GotoWhiteout then advances until the
        /// well's light appears, and GotoWellCentre centres it. If either step fails, the failure
        /// is logged and the method returns false.
        /// </summary>
        private async Task<bool> FindWell(CaptureParameters captureParameters)
        {
            double passBlackDistance = StepsPerMm * 15;

            if (captureParameters == null)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "LanviZa.FindWell: Parameter captureParameters not set", nameof(FindWell));
                return false;
            }

            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Debug, $"Finding well - WellSearchExposure: {captureParameters.WellSearchExposure}  WellSearchIllumination: {captureParameters.WellSearchIllumination}", nameof(FindWell));

            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, $"LanviZa.FindWell cancelled", nameof(FindWell));
                return false;
            }

            await this.MicroController.SetIllumination(captureParameters.WellSearchIllumination, this.cancelToken);
            await this.Camera.SetExposure(captureParameters.WellSearchExposure, this.cancelToken);
            await this.MicroController.SetCameraSleepAfterGo(false, this.cancelToken);
            await this.MicroController.SetCassetteSleepAfterGo(false, this.cancelToken);

            //pass the black part
            int whiteoutDelta = (int)passBlackDistance;
            await this.MicroControllerCassetteGoForward(whiteoutDelta, this.cancelToken);
            if (await this.GotoWhiteout())
            {
                if (await this.GotoWellCentre())
                {
                    return true;
                }
                else
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "Well Centre not found", nameof(FindWell));
                }
            }
            else
            {
                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Error, "Cassette Whiteout not found", nameof(FindWell));
            }

            return false;
        }

        /// <summary>
        /// These Raise helpers, except RaiseShutdownComplete, write a Status log line and then
        /// invoke their event on the calling thread. A slow handler therefore delays the step that
        /// raised it.
        /// </summary>
        private void RaiseDetectingCassette(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"DetectingCassete - State: {state}", nameof(RaiseDetectingCassette));

            this.DetectingCassette?.Invoke(this, new BooleanEventArgs(state));
        }

        private void RaiseCassetteMovement(int cassetteNumber, int totalCassettes, int wellPosition, bool atWell)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"CassetteMovement - cassetteNumber: {cassetteNumber} of {totalCassettes}  wellPosition: {wellPosition}  atWell: {atWell}", nameof(RaiseCassetteMovement));

            this.CassetteMovement?.Invoke(this, new CassetteMovementEventArgs(cassetteNumber, totalCassettes, wellPosition, atWell));
        }

        private void RaiseWaitingAtWell(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"WaitingAtWell - State: {state}", nameof(RaiseWaitingAtWell));

            this.WaitingAtWell?.Invoke(this, new BooleanEventArgs(state));
        }

        private void RaiseCompletingStacking(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"CompletingStacking - State: {state}", nameof(RaiseCompletingStacking));

            this.CompletingStacking?.Invoke(this, new BooleanEventArgs(state));
        }

        private void RaiseCapturingImages(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"CapturingImages - State: {state}", nameof(RaiseCapturingImages));

            this.CapturingImages?.Invoke(this, new BooleanEventArgs(state));
        }

        private void RaiseWellCaptureComplete(string imagePath, int cassetteNumber, int wellPosition)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"WellCaptureComplete - imagePath: {imagePath}  cassetteNumber: {cassetteNumber}  wellPosition: {wellPosition}", nameof(RaiseWellCaptureComplete));

            this.WellCaptureComplete?.Invoke(this, new ImagePathEventArgs(imagePath, cassetteNumber, wellPosition));
        }

        private void RaiseCaptureComplete(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"CaptureComplete - State: {state}", nameof(RaiseCaptureComplete));

            this.CaptureComplete?.Invoke(this, new BooleanEventArgs(state));
        }

        /// <summary>
        /// The only Raise helper that writes no log line; Shutdown calls it after the log has been
        /// closed.
        /// </summary>
        private void RaiseShutdownComplete()
        {
            this.ShutdownComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised from AbortCapture's background thread and from the end of StartCapture, so
        /// handlers may run on different threads.
        /// </summary>
        private void RaiseAbortingCapture(bool state)
        {
            MessageLog.Instance.LogMessage(this.GetType(), MessageType.Status, $"AbortingCapture - State: {state}", nameof(RaiseAbortingCapture));

            this.AbortingCapture?.Invoke(this, new BooleanEventArgs(state));
        }

        /// <summary>
        /// Computes a local-contrast focus measure and averages it over three concentric rings
        /// around the bounding box centre. The grey image is smoothed with a 9 × 9 mean filter by
        /// FFT convolution. Each pixel's squared difference from its smoothed value is taken, and
        /// that map is smoothed again, giving the mean squared local deviation. Returns the three
        /// ring means, innermost first, or null when cancelled or given no image.
        /// </summary>
        private async Task<List<float>> MeasureImageFocusAsync(byte[] imageBytes, Rectangle boundingBox)
        {
            return await Task<List<float>>.Factory.StartNew(() =>
            {
                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "MeasureImageFocus cancelled", nameof(MeasureImageFocusAsync));
                    return null;
                }

                int filterSize = 9;
                IConv plan = new Fftw();

                FloatImage kernel = new FloatImage(filterSize, filterSize, 1);
                // All 81 kernel cells hold 1/81, about 0.0123, so the convolution is a plain local
                // mean.
                kernel.SetValue((float)(1.0 / (filterSize * filterSize)));

                SubSample subSample = new SubSample();

                FloatImage originalImage;
                if (imageBytes == null)
                {
                    return null;
                }

                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    using (Bitmap tempImage = (Bitmap)Image.FromStream(ms))
                    {
                        using (subSample.Apply(tempImage))
                        {
                            using (Bitmap grayImage = BitmapConverter.ConvertToGrayScale(tempImage))
                            {
                                originalImage = new FloatImage(grayImage);
                            }
                        }
                    }
                }

                var smoothed = Conv2.FftCompute(originalImage, kernel, plan);

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "MeasureImageFocus cancelled", nameof(MeasureImageFocusAsync));
                    return null;
                }

                // Overwrites the smoothed buffer in place with (original − smoothed)²: a pixel of
                // 120 on a local mean of 100 becomes 400. Both buffers are walked in step over the
                // smoothed length, so the two must be the same size.
                unsafe
                {
                    fixed (float* fPtr = smoothed.ImageData)
                    fixed (float* fOr = originalImage.ImageData)
                    {
                        float* p = fPtr;
                        float* org = fOr;

                        int totalSize = smoothed.ImageData.Length;
                        for (int i = 0; i < totalSize; i++)
                        {
                            *p = *org - *p;
                            *p = *p * *p;
                            p++;
                            org++;
                        }
                    }
                }

                // Drops the large float buffers and forces a collection, so their memory is freed
                // before the next FFT pass allocates more.
                originalImage.ImageData = null;
                originalImage = null;
                GC.Collect();

                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                {
                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "MeasureImageFocus cancelled", nameof(MeasureImageFocusAsync));
                    return null;
                }

                // Smoothing the squared differences gives each pixel the mean squared deviation of
                // its 9 × 9 neighbourhood. Sharper detail yields larger values.
                var focusMeasure = Conv2.FftCompute(smoothed, kernel, plan);
                smoothed.ImageData = null;
                smoothed = null;
                kernel.ImageData = null;
                kernel = null;
                GC.Collect();

                var ringFocus = new List<float>
                {
                    0,
                    0,
                    0
                };
                
                var countFocus = new List<int>
                {
                    0,
                    0,
                    0
                };

                unsafe
                {
                    fixed (float* fPtrf = focusMeasure.ImageData)
                    {
                        float* pf = fPtrf;

                        int width = focusMeasure.Width;
                        int height = focusMeasure.Height;

                        // checkBorder is always true here, so pixels within 10 of an image edge
                        // are left out of every ring.
                        bool checkBorder = true;
                        bool onBorder = false;
                        int widthOfRound = 10;
                        int left = widthOfRound;
                        int right = width - widthOfRound;
                        int top = widthOfRound;
                        int bottom = height - widthOfRound;

                        // The rings centre on the bounding box centre; a box from x 100 to 700
                        // centres at 400.
                        float bbCenterY = ((boundingBox.Top + boundingBox.Bottom) / 2f);
                        float bbCenterX = ((boundingBox.Left + boundingBox.Right) / 2f);

                        for (int y = 0; y < height; y++)
                        {
                            if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                            {
                                MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "MeasureImageFocus cancelled", nameof(MeasureImageFocusAsync));
                                return null;
                            }

                            float dy2 = ((bbCenterY - y) * (bbCenterY - y));

                            for (int x = 0; x < width; x++, pf++)
                            {
                                if (this.cancelToken != null && this.cancelToken.IsCancellationRequested)
                                {
                                    MessageLog.Instance.LogMessage(this.GetType(), MessageType.Warning, "MeasureImageFocus cancelled", nameof(MeasureImageFocusAsync));
                                    return null;
                                }

                                int ring = 0;
                                float distance = (float)Math.Sqrt((((bbCenterX - x) * (bbCenterX - x)) + dy2));
                                // Ring width is a third of half the box width. A 600-pixel-wide
                                // box gives 100, so distances up to 100, 200 and 300 fall in rings
                                // 0, 1 and 2, and anything farther is skipped. Only the box width
                                // sets the rings, so they stay circles even for a tall box.
                                float third = ((boundingBox.Width / 2f) / 3);
                                
                                if (distance <= third)
                                {
                                    ring = 0;
                                }
                                else if (distance <= (third * 2))
                                {
                                    ring = 1;
                                }
                                else if (distance <= (third * 3))
                                {
                                    ring = 2;
                                }
                                else
                                {
                                    continue;
                                }

                                if (checkBorder)
                                {
                                    if ((x < left) || (x > right) || (y < top) || (y > bottom))
                                    {
                                        onBorder = true;
                                    }
                                    else
                                    {
                                        onBorder = false;
                                    }
                                }

                                if (!onBorder)
                                {
                                    countFocus[ring]++;
                                    ringFocus[ring] += *pf;
                                }
                            }
                        }
                    }
                }

                focusMeasure.ImageData = null;
                focusMeasure = null;
                GC.Collect();

                // Turns each ring total into a mean over the pixels counted in that ring.
                for (int i = 0; i < ringFocus.Count; i++)
                {
                    ringFocus[i] /= countFocus[i];
                }

                return ringFocus;
            });
        }

        #endregion


        /// <summary>
        /// Used when no output path is given. It is the Meldatro folder under the user's roaming
        /// application data.
        /// </summary>
        private string DefaultOutputPath()
        {
            // Only Startup calls this, and both the log and the CapturedImages folder then live
            // under the returned folder.
            return $"{Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)}\\Meldatro";
        }
    }
}
