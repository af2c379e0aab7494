/*
 * Extends MeldatroCore with four jobs: saving and loading a hot-pixel reference image, focus
 * stacking of the camera's captured image list, writing calibration results to the device, and a
 * serial command queue. QueCommand raises busy and queueing events, adds the command to
 * commandBuffer and, for blocking commands, waits on commandReturnWait. The buffer calls
 * NewExcuteCommand, which records the command as currently executing, dispatches it and signals
 * the waiting caller. It then raises finished and idle events. SetupCommandBuffer has to run
 * before queued commands are processed. MeldatroCoreEventArgs carries the event type plus optional
 * payload fields that ToString prints only when set.
 */
using System;
using System.IO.Ports;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using ElbeRen;
using ElbeRen.FloatMatrix;
using ElbeRen.Geometry;
using LanviZa;

using ImageProcessing;
using ImageProcessing.FastFourierTransform;
using ImageProcessing.ColorFilter;
using ImageProcessing.Enhancement;

using Imbada.Die.DeviceLib;

using App.Interfaces;
using IxvoTra.Micro;
using IxvoTra.Camera;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using IxvoTra.Commands;
using Imbada.Dice.MicroscopeGui.AppForms;
using Imbada.Dice.MicroscopeGui.App.Forms;
using System.IO;
using ElbeRen.ApplicationParameters;

namespace IxvoTra
{
    public partial class MeldatroCore : IDisposable
    {
        /// <summary>
        /// Selects branches in FocusStack and AcceptCalibrationResults. Unknown follows the
        /// non-VersionOne paths there, but like VersionOne it skips the MaxBinIndex setting in
        /// FocusStack.
        /// </summary>
        public enum HardwareVersions { VersionOne, VersionTwo, Unknown };

        /// <summary>
        /// Reduces the image to 8-bit grayscale by its pixel format and writes it to
        /// hotPixelImage.png, the same relative name HotPixelImageExists and HotPixelImageLoad look
        /// for. A null image or any format other than 32bpp ARGB, 24bpp RGB or 8bpp indexed is
        /// logged and nothing is written.
        /// </summary>
        public void HotPixelImageSave(Bitmap tempImage)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.HotPixelImageSave: Saving new HotPixelImage");
            if (tempImage == null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleError, "MeldatroCore.HotPixelImageSave: passed image == null");
                return;
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.HotPixelImageSave: PixelFormat: " + tempImage.PixelFormat.ToString());

            Bitmap tempConvert = null;
            if (tempImage.PixelFormat == PixelFormat.Format32bppArgb)
            {
                tempConvert = BitmapConverter.Convert32bppTo8b(tempImage);
            }
            else if (tempImage.PixelFormat == PixelFormat.Format24bppRgb)
            {
                tempConvert = BitmapConverter.ConvertToGrayScale(tempImage);
            }
            else if (tempImage.PixelFormat == PixelFormat.Format8bppIndexed)
            {
                // An image that is already 8bpp indexed is saved unchanged, so the caller's bitmap
                // itself is written.
                tempConvert = tempImage;
            }
            else
            {
                
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.xConsoleError, "MeldatroCore.HotPixelImageSave: wrong PixelFormat: " + tempImage.PixelFormat.ToString());
                return;
            }
            // The relative path resolves against the process's current directory, and an existing
            // file of that name is overwritten.
            tempConvert.Save("hotPixelImage.png", System.Drawing.Imaging.ImageFormat.Png);
        }

        /// <summary>
        /// Static so it can be checked before any core instance exists; it only tests for the file,
        /// not whether it holds a valid image.
        /// </summary>
        public static bool HotPixelImageExists()
        {
            bool exists = System.IO.File.Exists("hotPixelImage.png");

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.HotPixelImageExists: Exists HotPixelImage: " + exists.ToString());

            return exists;
        }

        /// <summary>
        /// Returns null when no file exists; otherwise it returns a converted copy and never the
        /// bitmap read from disk.
        /// </summary>
        public Bitmap HotPixelImageLoad()
        {
            Bitmap tempImage = null;

            if (HotPixelImageExists())
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.HotPixelImageLoad: Loading HotPixelImage");
                // Disposing the file-backed bitmap releases GDI+'s lock on hotPixelImage.png, so a
                // later HotPixelImageSave can overwrite it.
                using (Bitmap bm32 = new Bitmap("hotPixelImage.png"))
                {
                    tempImage = BitmapConverter.Convert32bppTo8b(bm32);
                }
            }
            else
            {
                return null;
            }

            return tempImage;
        }

        /// <summary>
        /// Does nothing when the cassette stepper has not been created; otherwise the stepper's
        /// current position becomes its zero reference.
        /// </summary>
        public void SetCassetteZeroLoctaion()
        {
            if (this.cassetteStepper != null)
            {
                this.cassetteStepper.ResetToZero();
            }
        }
        public void SetCameraZeroLoctaion()
        {
            if (this.cameraStepper != null)
            {
                this.cameraStepper.ResetToZero();
            }
        }

        /// <summary>
        /// Acts only when the command currently executing is a ProgramCommand of type
        /// WaitForCassette; any other command is left alone.
        /// </summary>
        public void CancelWaitForCassette()
        {
            if (currentlyExcutingCommand != null && currentlyExcutingCommand is ProgramCommand)
            {
                ProgramCommand tempC = (ProgramCommand)currentlyExcutingCommand;
                if (tempC.TheProgramCommandType == ProgramCommand.ProgramCommandTypes.WaitForCassette)
                {
                    tempC.CancelWaitForCassette();
                }
            }
        }

        /// <summary>
        /// The flag marks the next captured image for saving. In continuous capture mode a frame is
        /// already coming, so only single-shot mode triggers a capture here.
        /// </summary>
        public void SaveImage()
        {
            cameraSaveNextImage = true;
            if (!CameraContinousCapture)
            {
                CameraCaptureImage();
            }
        }

        /// <summary>
        /// Does nothing without a camera; with SaveImagesLocally off, the image list is not written
        /// and only a log line is raised.
        /// </summary>
        public void SaveImageList()
        {
            if (TheMicroscopeCamera != null)
            {
                if (Properties.SaveImagesLocally)
                {
                    TheMicroscopeCamera.SaveImageList();
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.SaveImageList: Saving of images locally has been switched off in the Properties");
                }
            }
        }

        /// <summary>
        /// Writes the camera's image list to the temporary sample folder, then stacks it on a
        /// background task and returns at once. ImagesStackStarting is raised before the work
        /// starts. ImagesStacked carries a MeldatroData with the stacked image and a status
        /// snapshot.
        /// </summary>
        public void SaveImagesForStack()
        {
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ImagesStackStarting));

            // Device state is copied into locals before the task starts, so the result reports
            // positions, LED value and status as they were at this call rather than when stacking
            // ends.
            MeldatroConstants.CassetteStates tempCassetteState = this.TheCassette.State;
            MeldatroConstants.CameraDriveStates tempCameraDrive = this.TheCameraDrive.State;
            long tempCassetteStepperPosition = this.CassetteStepper.CurrentAbsoluteMicroPosition;
            long tempCameraStepperPosition = this.CameraStepper.CurrentAbsoluteMicroPosition;
            long tempCassettePosition = this.TheCassette.CurrentAbsoluteMicroPosition;
            long tempCameraDrivePosiion = this.TheCameraDrive.CurrentAbsoluteMicroPosition;
            int tempIlluminationIntensity = this.illuminationLedvalue;
            Vector2D? tempCentroid = this.lastCentroid;
            var tempBoundingBox = this.lastCaptureBoundingBox;
            string tempBuild = this.BuildNumber;
            MeldatroStatus tempInfo = this.CurrentInfo.ToMeldatroStatus();
            string tempPath1 = IxvoTra.Camera.MicroscopeImage.WellSavePath;
            string tempPath2 = IxvoTra.Camera.MicroscopeImage.SavePath;
            // The folder returned here is the one the stacking engine reads its images from via
            // SetFolderPath.
            string tempSavePath = TheMicroscopeCamera.SaveImageList(sampleImagesTempLocation);

            // A new engine per call, separate from the focusStackEngine field used by FocusStack,
            // so a background stack shares no engine state with other stacking.
            FocusStack focusStackEngineStackThread = new FocusStack(false);
            focusStackEngineStackThread.SetFolderPath(tempSavePath);

            var focusStackDelegate = new System.Action(delegate
                        {
                            // The two calls differ only in the two numeric arguments, the captured
                            // bounding box (passed only in the first) and the last flag, which
                            // gets OffsetIsFromHome.
                            if (Properties.OffsetIsFromHome)
                            {
                                focusStackEngineStackThread.Doit(new Size(1000, 600), false, IxvoTra.FocusStack.CenterSearchTypes.BlackRing, tempCentroid, 5, 250, tempBoundingBox, false, Properties.OffsetIsFromHome);
                            }
                            else
                            {
                                focusStackEngineStackThread.Doit(new Size(1000, 600), false, IxvoTra.FocusStack.CenterSearchTypes.BlackRing, tempCentroid, 17, 100, null, false, false);
                            }
                            // The (int) cast of the long stepper position keeps only the low 32
                            // bits in C#'s default unchecked context.
                            MeldatroImage tempImage = new MeldatroImage()
                            {
                                Image = focusStackEngineStackThread.Images.StackedImage,
                                CassetteState = tempCassetteState,
                                CassetteStepperPosition = (int)tempCassetteStepperPosition,
                                IlluminationIntensity = tempIlluminationIntensity
                            };

                            List<FocusImage> tempList = focusStackEngineStackThread.Images.Images;
                            MeldatroData tempData = new MeldatroData();
                            tempData.Status = tempInfo;
                            // The copied status gets the build number here, so the event reports
                            // the software build alongside the device state.
                            tempData.Status.softwareVerison = tempBuild;
                            // Each source image in the engine's list is disposed and removed until
                            // the list is empty, so only the stacked image stays alive after this
                            // loop.
                            while (tempList.Any())
                            {
                                FocusImage sourceImage = tempList.First();
                                sourceImage.Image.Dispose();
                                tempList.Remove(sourceImage);

                            }

                            tempData.FocusStackedImage = tempImage;

                            if (Properties.SaveImagesLocally)
                            {
                                // The default folder is FocusStacked under SavePath. A non-blank
                                // WellSavePath replaces it entirely, and CreateDirectory also
                                // creates any missing parent folders.
                                String tempSavePath2 = string.Format("{0}\\FocusStacked", tempPath2);
                                if (!string.IsNullOrWhiteSpace(tempPath1))
                                {
                                    tempSavePath2 = tempPath1;
                                }
                                if (!Directory.Exists(tempSavePath2))
                                {
                                    Directory.CreateDirectory(tempSavePath2);
                                }
                                // The timestamp runs from year down to milliseconds, so two images
                                // saved in the same millisecond would get the same name.
                                String fileName = string.Format("FocusStacked{0}.jpg", DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                                String filePath = System.IO.Path.Combine(tempSavePath2, fileName);
                                tempImage.Image.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                            }
                            // Raised on the task's thread, not the caller's; handlers that touch
                            // WinForms controls have to marshal to the UI thread.
                            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.ImagesStacked) { Data = tempData });
                        });
            // Fire-and-forget: the Task is not kept, so an exception inside the delegate stays in
            // the task and is not seen by the caller.
            Task.Factory.StartNew(focusStackDelegate);

        }

        /// <summary>
        /// Stacks the camera's current image list synchronously with the reused focusStackEngine
        /// and stores the result as the camera's FocusStackedImage. It does nothing without a
        /// camera, and only logs when FocusStackImages is off.
        /// </summary>
        public void FocusStack()
        {
            if (TheMicroscopeCamera != null)
            {
                if (Properties.FocusStackImages)
                {
                    List<MicroscopeImage> tempList = TheMicroscopeCamera.ImageList;
                    // The engine is created lazily once and then reused; only its Images list is
                    // replaced on each call.
                    if (focusStackEngine == null)
                    {
                        focusStackEngine = new FocusStack(false);
                    }

                    FocusImageList tempFocusImageList = new FocusImageList();

                    // Only VersionTwo sets MaxBinIndex. With OffsetIsFromHome it covers the whole
                    // RadiusDeltaArray: a 30-entry array gives 29. Other versions keep the list's
                    // default.
                    if (this.hardwareVersion == HardwareVersions.VersionTwo)
                    {
                        if (Properties.OffsetIsFromHome == false)
                        {
                            tempFocusImageList.MaxBinIndex = 17;
                        }
                        else
                        {
                            tempFocusImageList.MaxBinIndex = tempFocusImageList.RadiusDeltaArray.Length - 1;
                        }
                    }
                    foreach (MicroscopeImage item in tempList)
                    {
                        // Images are added in ImageList order, and the first one also supplies the
                        // result's metadata further down.
                        tempFocusImageList.AddFocusImage(item.Image);
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "Added image to focus list: " + item);
                    }
                    focusStackEngine.Images = tempFocusImageList;


                    // VersionOne stacks with a 400x400 size, a bright-spot centre search and true
                    // as the second argument. All other versions use a 1000x600 size with the
                    // black-ring search.
                    if (this.hardwareVersion == HardwareVersions.VersionOne)
                    {
                        focusStackEngine.Doit(new Size(400, 400), true, IxvoTra.FocusStack.CenterSearchTypes.BrightSpot, null, 17, 100, null, false, false);
                    }
                    else
                    {

                        // Only the UEyeUi149xLeC camera passes lastCentroid as a hint. The SeC and
                        // SeM models, and any unlisted type after an error log, search without
                        // one.
                        switch (TheMicroscopeCamera.CameraType)
                        {
                            case MicroscopeCamera.CameraTypes.UEyeUi149xSeC:
                            case MicroscopeCamera.CameraTypes.UEyeUi149xSeM:
                                focusStackEngine.Doit(new Size(1000, 600), false, IxvoTra.FocusStack.CenterSearchTypes.BlackRing, null, 17, 100, null, false, false);
                                break;
                            case MicroscopeCamera.CameraTypes.UEyeUi149xLeC:
                                focusStackEngine.Doit(new Size(1000, 600), false, IxvoTra.FocusStack.CenterSearchTypes.BlackRing, lastCentroid, 17, 100, null, false, false);
                                break;
                            default:
                                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleError, "MeldatroCore.FocusStackImages: TheMicroscopeCamera.CameraType:" + TheMicroscopeCamera.CameraType.ToString() + "  not defined.");
                                focusStackEngine.Doit(new Size(1000, 600), false, IxvoTra.FocusStack.CenterSearchTypes.BlackRing, null, 17, 100, null, false, false);
                                break;
                        }
                    }

                    // The stacked image is read from the list object handed to the engine.
                    // Cassette state, position and LED value come from the first captured image,
                    // so the list must not be empty.
                    MeldatroImage tempImage = new MeldatroImage()
                    {
                        Image = tempFocusImageList.StackedImage,
                        CassetteState = tempList[0].CassetteState,
                        CassetteStepperPosition = (int) tempList[0].CasssettePos,
                        IlluminationIntensity = tempList[0].LedValue
                    };
                    this.TheMicroscopeCamera.FocusStackedImage = tempImage;
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "MeldatroCore.FocusStackImages: Focus stacking switched off in the Properties");
                }
            }
        }


        /// <summary>
        /// Thresholds an 8-bit copy of the frame, applies the shrink filter twice to the mask and
        /// takes the largest blob. It returns that blob with centroids computed, or null when
        /// nothing is found or the blob is too small.
        /// </summary>
        private Blob FindLightBlob(Bitmap tempImage, int blobMinSizeThresh, float threshHold)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "FindLightBlob Started");
            float threshold = threshHold; // finding illumination ring
            Bitmap currentFrame = tempImage;
            // The frame is converted to 8bpp indexed first, because that is the form both
            // FloatImage and BlobImage are given here.
            currentFrame = ImageHelper.ConvertTo8bppIndexed(currentFrame);
            FloatImage grayFloat = new FloatImage(currentFrame);

            Blob tempBlob = null;
            Bitmap tempGreaterThanThresholdImage = FloatImage.GreaterThanThresholdImage(grayFloat, threshold);
            tempGreaterThanThresholdImage = shrink.Apply(tempGreaterThanThresholdImage);
            tempGreaterThanThresholdImage = shrink.Apply(tempGreaterThanThresholdImage);
            tempBlob = new BlobImage((Bitmap)tempGreaterThanThresholdImage.Clone(), currentFrame).GetLargestBlob();
            if (tempBlob != null)
            {
                // The size test is strict: with blobMinSizeThresh at 500, a 500-pixel blob is
                // rejected and only 501 pixels or more pass.
                if (tempBlob.PixelCount > blobMinSizeThresh)
                {
                    Blob.ComputeCentroids(tempBlob);
                }
                else
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "Blob to small (aBlob.PixelCount <= " + blobMinSizeThresh.ToString() + "): " + tempBlob);
                    tempBlob = null;
                }
            }
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo,
                "FindLightBlob Finished: " + (tempBlob != null?" found:" + tempBlob:" nothing found"));
            return tempBlob;
        }


        /// <summary>
        /// VersionOne writes both well positions and the camera offset, and only when all three
        /// results exist. Other versions write just the camera offset. Missing results skip the
        /// write silently after the opening log line.
        /// </summary>
        public void AcceptCalibrationResults()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleInfo, "Saving calibration results to device.");
            if (theCalibrationResults != null)
            {
                if (this.hardwareVersion == HardwareVersions.VersionOne)
                {
                    if (theCalibrationResults.Well1Res != null && theCalibrationResults.Well2Res != null && theCalibrationResults.CameraRes2 != null)
                    {
                        SetMicroConfigWell1Well2CameraOffsetPos((int)theCalibrationResults.Well1Res.CenterPos, (int)theCalibrationResults.Well2Res.CenterPos, (int)theCalibrationResults.CameraRes2.CenterPos);
                    }
                }
                else
                {
                    if (theCalibrationResults.CameraRes2 != null)
                    {
                        SetMicroConfigCameraOffset((int)theCalibrationResults.CameraRes2.CenterPos);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CancelWaitForCassette, this makes no check on the program command's type; any
        /// ProgramCommand executing gets CancelSleepMs.
        /// </summary>
        public void CancelSleepMs()
        {
            if (currentlyExcutingCommand != null && currentlyExcutingCommand is ProgramCommand)
            {
                ProgramCommand tempC = (ProgramCommand)currentlyExcutingCommand;
                tempC.CancelSleepMs();
            }
        }

        /// <summary>
        /// The callback is registered before Start so the buffer has NewExcuteCommand in place when
        /// it processes its first item.
        /// </summary>
        private void SetupCommandBuffer()
        {
            commandBuffer.SetProcessObjectCallBack(new ProcessObjectDelegate(NewExcuteCommand));
            commandBuffer.Start();
        }
        private void CloseCommandBuffer()
        {
            commandBuffer.Stop();
        }

        /// <summary>
        /// Outside a running macro every queued command raises MicroBusy; during a macro that event
        /// is not raised per command.
        /// </summary>
        private void QueCommand(CommandBase aCommand)
        {
            if (!macroCommandRunning)
            {
                this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroBusy));
            }
            this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.QueingCommand) { Command = aCommand });
            commandBuffer.Add(aCommand);


            // A blocking command makes the calling thread wait until NewExcuteCommand signals
            // commandReturnWait. A timeout is only logged, and the caller continues as if the
            // command had finished.
            if (aCommand.Blocking)
            {
                if (!commandReturnWait.WaitOne(aCommand.Timeout))
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleError, "MicroscopeCamera.QueingCommand: command timed out: " + aCommand);
                }
            }
        }

        /// <summary>
        /// Called by commandBuffer for each queued item. An object that is not a CommandBase makes
        /// the cast throw, while null passes the cast and is logged. The command is stored in
        /// currentlyExcutingCommand so the cancel methods can reach it while it runs.
        /// </summary>
        private void NewExcuteCommand(object anobject)
        {
            CommandBase tempCommand = (CommandBase)anobject;
            if (tempCommand == null)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleError, "ExecutCommand: aCommand == null");
                return;
            }
            currentlyExcutingCommand = tempCommand;

            if (tempCommand is ArduinoCommand)
            {
                ArduinoCommand tempArduinoCommand = (ArduinoCommand)tempCommand;
                NewExecuteArduinoCommandAsyn(tempArduinoCommand);

            }
            else if (tempCommand is ProgramCommand)
            {
                ProgramCommand tempProgramCommand = (ProgramCommand)tempCommand;
                NewExecuteProgramCommand(tempProgramCommand);

            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.ConsoleError, "ExecutCommand: aCommand is not ArduinoCommand or ProgramCommand");
            }

            // Marked finished even when its type was not recognised, so the command never stays
            // pending.
            currentlyExcutingCommand.ExcutionHasFinished = true;
            // The pause of preQueCommandWait comes before the waiting caller in QueCommand is
            // released, not after.
            if (tempCommand.Blocking)
            {
                Thread.Sleep(preQueCommandWait);
                commandReturnWait.Set();

            }

            this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedCommand) { Command = tempCommand });
            // The idle condition is a buffer count of one rather than zero, checked after
            // FinishedCommand is raised and only outside a macro.
            if (!macroCommandRunning)
            {
                if (commandBuffer.BufferCount() == 1)
                {
                    this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.MicroIdle));
                }
            }
        }
        /// <summary>
        /// RunCommand runs on the thread that called NewExcuteCommand and must return before
        /// FinishedProgramCommand is raised and the caller's wait is released.
        /// </summary>
        private void NewExecuteProgramCommand(ProgramCommand tempCommand)
        {
            this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedProgramCommand) { Command = tempCommand });
            tempCommand.RunCommand();
            this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedProgramCommand) { Command = tempCommand });
        }

        /// <summary>
        /// Sets the stepper direction from the sign of the step count before sending. Value 0 takes
        /// CounterClockwise, because only a positive value gives Clockwise.
        /// </summary>
        private void NewExecuteArduinoCommandAsyn(ArduinoCommand aArduinoCommand)
        {
            if (aArduinoCommand != null)
            {
                this.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedArduinoCommand) { Command = aArduinoCommand });

                string microCommandString;
                switch (aArduinoCommand.TheCommand)
                {
                    
                    // An absolute camera move becomes a relative one: target 3000 with the drive
                    // at 1200 gives Value 1800, Clockwise; target 1000 gives -200,
                    // CounterClockwise.
                    case ArduinoCommand.ArduinoCommandset.GoStepsCameraAbsolute:
                        int tempStepsDelta = (int)this.TheCameraDrive.CurrentAbsoluteMicroPosition;
                        aArduinoCommand.Value = (aArduinoCommand.AbsolutValue - tempStepsDelta);
                        this.cameraStepper.CurrentDirection = aArduinoCommand.Value > 0 ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;
                        break;
                    case ArduinoCommand.ArduinoCommandset.GoStepsCamera:
                    case ArduinoCommand.ArduinoCommandset.GoHomeStepsCamera:

                        this.cameraStepper.CurrentDirection = aArduinoCommand.Value > 0 ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;
                        break;

                    case ArduinoCommand.ArduinoCommandset.GoStepsCassette:
                    case ArduinoCommand.ArduinoCommandset.GoHomeStepsCassette:
                        this.cassetteStepper.CurrentDirection = aArduinoCommand.Value > 0 ? StepperMotor.Directions.Clockwise : StepperMotor.Directions.CounterClockwise;
                        break;
                    // These commands need no stepper preparation and go straight to sending.
                    case ArduinoCommand.ArduinoCommandset.GetInfo:
                        break;

                    case ArduinoCommand.ArduinoCommandset.Sup:
                        break;


                    case ArduinoCommand.ArduinoCommandset.Pause:
                        break;

                    case ArduinoCommand.ArduinoCommandset.Continue:
                        break;

                    default:
                        break;
                }
                // Built after the switch, so the Value rewritten for an absolute move is in place
                // when the string is made.
                microCommandString = aArduinoCommand.GetSerialCommandString();
                aArduinoCommand.HasBeenSend = true;
                // A reply that came in with no command waiting (the two info replies at start-up)
                // must not finish this command before its own reply.
                commandWaitingFinish.Reset();
                SendStringToArduino(microCommandString);
                // Waits until commandWaitingFinish is signalled or the command's timeout passes.
                // The result is not checked, so a timeout is not reported from here.
                commandWaitingFinish.WaitOne(aArduinoCommand.Timeout);

            }
        }


        #region Clean Up Code
        #region IDisposable

        /// <summary>
        /// Only the micro connection is disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.theMicro != null)
            {
                this.theMicro.Dispose();
            }
        }

        #endregion

        #endregion
    }
    /// <summary>
    /// Payload for core events. Only the fields that fit the event type are filled. Numeric fields
    /// start at int.MinValue as an "unset" mark, and IoReading has no such mark.
    /// </summary>
    public class MeldatroCoreEventArgs
    {
        /// <summary>
        /// Unknown is 0, so default(EventTypes) is Unknown.
        /// </summary>
        public enum EventTypes
        {
            Unknown = 0,
            CameraImageCaptured,
            CameraConnected,
            CameraDisconnected,
            CameraReady,
            CameraNotFound,
            CameraImageSaved,
            MicroConnected,
            MicroDisconnected,
            MicroRecivedInfo,
            MicroReady,
            EmergencyStop,
            StartedArduinoCommand,
            FinishedProgramCommand,
            StartedProgramCommand,
            FinishedCommand,
            FinishedSetDelayCameraCommand,
            FinishedSetDelayCassetteCommand,
            StepperCameraReady,
            StepperCassetteReady,
            FinishedGoCameraCommand,
            FinishedGoCassetteCommand,
            IoReadingCamera,
            IoReadingCassette,
            FinishedSleepAfterGoCassette,
            FinishedSleepAfterGoCamera,
            FinishedSleepCamera,
            FinishedSleepCassette,
            FinishedUnspecificGoCommand,
            StartedManualGoCassette,
            StartedManualGoCamera,
            EndSwitch3LinActChanged,
            EndSwitch1StepperChanged,
            EndSwitch2,
            HitEndSwitch1Stepper,
            HitEndSwitch3LinActChanged,
            FinishedGoHomeCassetteCommand,
            FinishedGoHomeCameraCommand,
            FinishedSetStatusLed,
            FinishedSetIlluminationLed,
            ManualSetStatusLed,
            ManualSetIlluminationLed,
            EasyDriverPowerChanged,
            FinishedSetMicroConfigAndSaveToEeprom,

            StartedMacroCommand,
            AbortingMacroCommands,
            AbortedMacroCommands,
            FinishedMacroCommand,

            FinishedManualGoCamera,
            FinishedManualGoCassette,

            FinishedWaitingForCassette,
            StartedWaitingForCassette,
            CancelledWaitingForCassette,

            CancelledSleepMs,
            StartedSleepMs,
            FinishedSleepMs,

            QueingCommand,
            MicroBusy,
            MicroIdle,
            CameraDriveStateChanged,
            CassetteStateChanged,

            FinishedCaptureImage,
            StartedCaptureImage,

            ImageAddedToImageList,
            SaveImageFromList,

            StartedWaitTimeBeforeMeasuremntInitial,
            FinishedWaitTimeBeforeMeasuremntInitial,

            FinishedWaitTimeBeforeMeasuremntAfterMove,
            StartedWaitTimeBeforeMeasuremntAfterMove,

            StartedMacroCommandTakeMeasurement,
            FinishedMacroCommandTakeMeasurement,

            MicroDidReset,

            FinishedCameraCommand,
            CameraCouldNotConnect,
            StartedMacroCommandCalibrateSystem,
            FinishedMacroCommandCalibrateSystem,
            FinishedSetStatusLedGreen,
            ManualSetStatusLedGreen,

            UserInsertCassette,
            CassetteDetected,
            StartedMacroCommandCaptureHotPixelImage,
            FinishedMacroCommandCaptureHotPixelImage,
            FinishedSetStatusLedRed,
            ManualSetStatusLedRed,
            ReadyToReceiveCommands,
            ErrorDeviceNotReadyForTakeMeasurement,
            MicroNoisyFault,
            ImagesStacked,
            ImagesStackStarting
        }
        /// <summary>
        /// Readonly and set only by the constructor, so the type of an event cannot change after it
        /// is created.
        /// </summary>
        public readonly EventTypes EventType;
        public Bitmap TheImage = null;
        public IxvoTra.Micro.MicroInfo MicroInfo = null;
        public CommandBase Command = null;
        public int IoReading;
        public int Steps = int.MinValue;
        public int SwitchValue = int.MinValue;
        public int LedValue = int.MinValue;
        public int WaitTimeMs = int.MinValue;
        public IxvoTra.Micro.MircoEepromConfig MircoEepromConfig;
        public EndSwitchStatus EndSwitch = null;
        public MacroCommand MacroCommand = null;
        public string Path = null;
        public MeldatroConstants.CameraDriveStates CameraDriveState;
        public MeldatroConstants.CassetteStates CassetteState;

        public string TheMessage = null;
        public MeldatroProperties Properties;
        public bool EasyDriverPower;
        public IxvoTra.Camera.CameraCommand CameraCommand = null;

        /// <summary>
        /// This object will have the right type for the message.
        /// For example when we recive a manual ARduino Commnd 
        /// we return the item that we were trying to go to and its current position in the Data property
        /// </summary>
        public MeldatroData Data = null;



        public MeldatroCoreEventArgs(EventTypes anEventType)
        {
            this.EventType = anEventType;
        }
        /// <summary>
        /// Builds a one-line summary of the set fields only: an illumination event with LedValue 20
        /// gives "Type: FinishedSetIlluminationLed LedValue: 20". Data is never included.
        /// </summary>
        public override string ToString()
        {
            string tempOutString = "";

            // Handle common properties
            tempOutString += "Type: " + this.EventType.ToString();

            if (this.TheImage != null)
            {
                tempOutString += " Image: " + TheImage.Width.ToString() + "x" + TheImage.Height.ToString();
            }
            if (this.MicroInfo != null)
            {
                tempOutString += " MicroInfo: " + MicroInfo;
            }
            // Any assigned value other than int.MinValue itself counts as set, negatives included.
            if (this.Steps > int.MinValue)
            {
                tempOutString += " Steps: " + Steps.ToString();
            }
            if (this.SwitchValue > int.MinValue)
            {
                tempOutString += " SwitchValue: " + SwitchValue.ToString();
            }
            if (this.LedValue > int.MinValue)
            {
                tempOutString += " LedValue: " + LedValue.ToString();
            }
            if (this.WaitTimeMs > int.MinValue)
            {
                tempOutString += " WaitTimeMs: " + WaitTimeMs.ToString();
            }

            if (this.MircoEepromConfig != null)
            {
                tempOutString += " Config: " + MircoEepromConfig;
            }
            if (this.EndSwitch != null)
            {
                tempOutString += " EndSwitch: " + EndSwitch;
            }

            if (this.MacroCommand != null)
            {
                tempOutString += " MacroCommand: " + MacroCommand;
            }
            if (this.Command != null)
            {
                tempOutString += " Command: " + Command;
            }
            if (this.CameraCommand != null)
            {
                tempOutString += " CameraCommand: " + CameraCommand;
            }
            if (this.Properties != null)
            {
                tempOutString += " Properties: " + Properties;
            }
            // Null and empty strings are both skipped.
            if (!string.IsNullOrEmpty(this.Path))
            {
                tempOutString += " Path: " + this.Path;
            }

            if (!string.IsNullOrEmpty(this.TheMessage))
            {
                tempOutString += " TheMessage: " + this.TheMessage;
            }

            // Enum state fields have no unset value, so they are printed only for their matching
            // change event.
            if (this.EventType == EventTypes.CameraDriveStateChanged)
            {
                tempOutString += " CameraDriveState: " + this.CameraDriveState.ToString();
            }

            if (this.EventType == EventTypes.CassetteStateChanged)
            {
                tempOutString += " CassetteState: " + this.CassetteState.ToString();
            }
            if (this.EventType == EventTypes.EasyDriverPowerChanged)
            {
                tempOutString += " EasyDriverPower: " + EasyDriverPower.ToString();
            }
            return tempOutString;
        }
    }
}
