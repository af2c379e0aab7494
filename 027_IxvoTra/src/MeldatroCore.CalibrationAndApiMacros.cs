/*
 * Runs two long hardware sequences, system calibration and hot-pixel reference capture, and the
 * image-driven searches they use. It also holds thin wrappers that build a MacroCommand and run it
 * through RunMacroCommand, some of them queued through ElbeRen's Async.Do. Each search moves the
 * camera drive or the cassette, grabs a frame through a macro, reads the shared CameraImage and
 * calls FindLightBlob on a clone. It then decides from whether a blob was found, and where, to
 * stop or to compute the next position. The sequences share the flags Calibrating,
 * executingApiCommand and abortMacroCommand, and each raises a Started event and exactly one
 * Finished event.
 */
using System;
using System.Windows.Forms;
using System.Linq;
using System.Drawing;
using LanviZa;
using IxvoTra.Camera;
using ElbeRen;
using ElbeRen.Geometry;
using ElbeRen.Async;
using ImageProcessing;
using ImageProcessing.ColorFilter;
using IxvoTra.Commands;

namespace IxvoTra
{
    /// <summary>
    /// App core class.
    /// </summary>
    public partial class MeldatroCore : IDisposable
    {
        #region Calibration

        /// <summary>
        /// Calibration order: home the camera, find the cassette, go to well 1, set high
        /// resolution, exposure, gain and LED, then run a coarse CameraCalibrate pass. If that pass
        /// saw a blob, a finer pass runs around the range it reported. The cassette is then
        /// ejected, the user's exposure settings are restored, streaming stops and the result is
        /// stored in theCalibrationResults.
        /// </summary>
        private void CalibrateSystemHardwareV3Command()
        {
            // Calibrating stays true for the whole run and is cleared either at the end or in
            // EndCalibrateSystemEarly.
            Calibrating = true;

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandCalibrateSystem) { Properties = this.Properties });

            // Both drive states are reset before any motion, so nothing below relies on positions
            // left over from an earlier command.
            this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
            this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;

            CalibartionResults calibrationResults = new CalibartionResults();

            MacroCommandCameraHome();

            // The hard cast requires the microscope camera's device to be a uEye device; any other
            // device type throws InvalidCastException here.
            DeviceLib.uEye.UEyeCameraDevice ueyeCameraDevice = (DeviceLib.uEye.UEyeCameraDevice)this.TheMicroscopeCamera.CameraDevice;

            // This first read is only logged; UeyeFindCassette overwrites exposureRange through
            // its out parameter, and the value is read again after the resolution change.
            uEyeCamera.DeviceParameterDoubleRange exposureRange = ueyeCameraDevice.GetExposureParameter();

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Exposure low high range and value: " + exposureRange);

            // Det första vi måste göra är att identifiera var kassettens botten är. 
            if (UeyeFindCassette(ueyeCameraDevice, out exposureRange)) { EndCalibrateSystemEarly(calibrationResults); return; }

            // vi tänker på botten som noll så vi kör dit
            if (UeyeGoToWell1()) { EndCalibrateSystemEarly(calibrationResults); return; }

            // Switches to high resolution before the exposure is set. Streaming is restarted only
            // when uEyeStreaming is set.
            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.High);

            if (uEyeStreaming)
            {
                MacroCommandCameraStartStreaming();
            }

            // This read follows the resolution change and any streaming restart, and it is the one
            // the limit check below uses.
            exposureRange = ueyeCameraDevice.GetExposureParameter();

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Exposure low high range and value: " + exposureRange);

            Int32 exposureValue = this.Properties.CameraUEyeCalibrationExposure * 1000; // convert to us

            // Both sides are in microseconds. With a property of 40 and a Max of 30, 40000 >
            // 30000, so the warning is raised. The check does not change exposureValue, which is
            // passed on below as it is.
            if (exposureValue > exposureRange.Max * 1000)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "The target exposure value: " + exposureValue.ToString() + "[us] can not be reached, using the maximum instead: " + ((exposureRange.Max) * 1000).ToString() + "[us]");
            }

            // Gain and exposure are taken from the calibration-specific properties, not from the
            // normal camera settings that are restored near the end.
            this.TheMicroscopeCamera.SetValueParameter(exposureValue, "Exposure");

            this.TheMicroscopeCamera.SetValueParameter(this.Properties.CameraUEyeCalibrationMasterGain, "MasterGain");

            MacroCommandWait(100);

            MacroCommandIlluminationLed(this.Properties.IlluminationValue);

            MacroCommandCameraHome();

            MacroCommandCameraHome();

            MacroCommandWait(100);

            // The calibration LED level is read once and reused for the second pass, so both
            // passes run at the same illumination.
            int ueyeCalibrationLed = this.Properties.CameraUEyeCalibrationIlluminationLed;

            // Byt till kalibreringsvärde för ljus
            MacroCommandIlluminationLed(ueyeCalibrationLed);

            // Gå till kameraöverkant
            MacroCommandCameraHome();

            // hitta position för ett första kalibreringsvarv
            int searchFrom = this.Properties.CameraUEyeCalibrationSearchHeightStart;
            int searchTo = this.Properties.CameraUEyeCalibrationSearchHeightEnd;

            // Coarse pass: 100 steps per frame and an intensity threshold of 7.5/8.5 (about 0.882)
            // over the configured search band. CameraCalibrate stops at 60 frames or when the next
            // position would pass searchTo.
            CalibrationResult result = CameraCalibrate(100, 7.5F / 8.5F, searchFrom, searchTo);

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "CalibrationResult 1 for Camera: " + result + " search start: " + searchFrom + " end: " + searchTo);
            
            // The first result is stored whether or not a blob was found; the failure decision is
            // taken only at the end.
            calibrationResults.CameraRes1 = result;

            //Om vi har blobbar som vi kan minimera ner så fortsätter vi
            if (result.CenterFound)
            {
                result.CenterFound = true;

                //Vi letar vidare i närhet av den position vi blev färdiga men lite starkare ljus
                int[] searchRange = result.GetStartEndUeye();

                // Ranges narrower than 10 steps are widened by 50 on each side, for example
                // [800,805] becomes [750,855].
                if (searchRange[1] - searchRange[0] < 10)
                {
                    searchRange[0] -= 50;
                    searchRange[1] += 50;
                }
                // Byt till kalibreringsvärde för ljus
                MacroCommandIlluminationLed(ueyeCalibrationLed);
                
                MacroCommandWait(100);

                // Gå till kameraöverkant
                MacroCommandCameraHome();

  
                // The fine pass steps 10 at a time, about a tenth of the coarse step.
                int searchIncrement = 10;

                // The range is padded by two increments (20 steps) and clamped into the first
                // pass's band. With [750,855] and a band of [300,2000] this gives [730,875]. Since
                // CameraCalibrate takes at most 60 frames, a fine pass covers at most 600 steps
                // from its start.
                int calibrationSearchStartIn = Math.Max(searchRange[0] - searchIncrement * 2, searchFrom);
                int calibrationSearchEndIn = Math.Min(searchRange[1] + searchIncrement * 2, searchTo);

                CalibrationResult result2 = CameraCalibrate(searchIncrement, (float)(7.5 / 8.5), calibrationSearchStartIn, calibrationSearchEndIn);

                if (result2.CenterFound)
                {
                    // The centre is taken as the Steps value of the first entry of the sorted blob
                    // list. Steps holds the negated drive position recorded by CameraCalibrate.
                    result2.CenterPos = result2.GetSortedList()[0].Steps;
                    result2.CenterFound = true;

                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "CalibrationResult 2 for Camera: " + result2);
                }
                else
                {
                    result2.CenterFound = false; 
                }
                // CameraRes2 is assigned only on this branch; when the first pass saw no blob it
                // is never set here, which the null check below covers.
                calibrationResults.CameraRes2 = result2;
            }
            else
            {
                result.CenterFound = false;
            }

            // Pauses before ejecting; the sequence then ejects the cassette, restores the user's
            // exposure settings, turns the LED off and stops streaming.
            MacroCommandWait(2000);

            // Gå till utkast
            MacroCommandCassetteEject();

            // Auto-exposure and the fixed exposure value are restored from the normal properties,
            // replacing the calibration exposure and gain set above.
            this.TheMicroscopeCamera.SetAutoParameter(this.Properties.CameraExposureAuto, "Exposure");
            this.TheMicroscopeCamera.SetValueParameter(this.Properties.CameraExposureValue, "Exposure");
            
            MacroCommandIlluminationLed(0);

            MacroCommandCameraStopStreaming();

            theCalibrationResults = calibrationResults;
            // Failed is set when the first pass found no blob, when no second pass ran, or when
            // the second pass found none. A passing run needs both passes to have seen a blob.
            if (!theCalibrationResults.CameraRes1.CenterFound || theCalibrationResults.CameraRes2 == null || theCalibrationResults.CameraRes2.CenterFound == false)
            {
                theCalibrationResults.Failed = true;
            }

            // Both flags are cleared here on the normal path. The early returns after
            // UeyeFindCassette or UeyeGoToWell1 clear them in EndCalibrateSystemEarly.
            this.Calibrating = false;
            this.executingApiCommand = false;

            // The same Finished event is raised for success and failure; listeners tell them apart
            // through theCalibrationResults.Failed.
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCalibrateSystem) { Properties = this.Properties });
        }
        /// <summary>
        /// Early exit after the cassette search or the move to well 1. It stops streaming, marks
        /// the results failed, publishes them, clears both flags and raises the same Finished event
        /// as the normal path. It does not eject or restore exposure.
        /// </summary>
        private void EndCalibrateSystemEarly(CalibartionResults calibrationResults)
        {
            MacroCommandCameraStopStreaming();
            calibrationResults.Failed = true;
            theCalibrationResults = calibrationResults;
            this.Calibrating = false;
            this.executingApiCommand = false;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCalibrateSystem) { Properties = this.Properties });
        }
        /// <summary>
        /// Steps the camera drive from aStart in increments of aDeltaSearchSteps, taking one frame
        /// per position for up to SearchCount (60) frames. Each frame's blob, or null, is recorded
        /// with its position. CenterFound becomes true as soon as any frame has a blob and is never
        /// reset within the pass.
        /// </summary>
        private CalibrationResult CameraCalibrate(long aDeltaSearchSteps, float intensityThreshHold, int aStart = 300, int anEnd = 2000)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "CameraCalibrate Started");

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Startin detailed search bewteen [" + aStart + "," + anEnd + "] DeltaSearchSteps: " + aDeltaSearchSteps + " intensityThreshHold: " + intensityThreshHold);

            CalibrationResult calibrationResult = new CalibrationResult();

            // The minimum blob threshold of 50 is fixed for every frame of this search.
            calibrationResult.MinBlobThresh = 50;

            MacroCommandCameraGoToPosition(aStart);
            
            int endPos = anEnd;

            calibrationResult.SearchCount = 60;
            int totalSearchSteps = calibrationResult.SearchCount;

            // stepDistanceMM and maxSearchDistance feed only the log line below; the loop itself
            // works in drive steps.
            double stepDistanceMM = aDeltaSearchSteps / CameraDrive.CameraStepsPerMmFactor;

            double maxSearchDistance = Math.Min(totalSearchSteps * stepDistanceMM, endPos * stepDistanceMM);

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Max search distance: " + maxSearchDistance.ToString("F4") + "mm in " + totalSearchSteps + " steps, each step " + stepDistanceMM.ToString("F4") + "mm");
            for (int i = 0; i < totalSearchSteps; i++)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Checking at position: " + this.TheCameraDrive.GetCurrentPositionString());

                MacroCommandGrabImage();

                // The blob search works on its own copy of CameraImage rather than on the shared
                // image.
                Bitmap bm = (Bitmap)CameraImage.Clone();

                Blob blob = FindLightBlob(bm, calibrationResult.MinBlobThresh, intensityThreshHold);

                // Every frame is recorded, including frames with a null blob. Steps uses the
                // negated drive position, the same sign used to compute nextPos and passed to
                // MacroCommandCameraGoToPosition.
                calibrationResult.BlobList.Add(new BlobStatsSteps(blob) { Steps = -(this.TheCameraDrive.CurrentAbsoluteMicroPosition) });

                if (blob != null)
                {
                    calibrationResult.CenterFound = true;
                    Vector2D centroid = new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.CentroidX), (float)blob.GetBlobProperty(Blob.BlobProperties.CentroidY));

                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Blob centroid: " + centroid.ToString(true));
                }

                // Example: the drive reports -800 and the delta is 100, so nextPos is 900. With
                // endPos 875 the loop breaks before moving, so the last frame is the one at 800.
                Int64 nextPos = ((-this.TheCameraDrive.CurrentAbsoluteMicroPosition) + aDeltaSearchSteps);

                if (nextPos > endPos)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Exeded camera search space");
                    break;
                }

                // On hardware version two, steps below 100 first move to 100 short of the target
                // and then to the target, so every small step ends with an approach from the same
                // side.
                if (hardwareVersion == HardwareVersions.VersionTwo)
                {
                    // Vi gör så för att återställa hysteres
                    if (aDeltaSearchSteps < 100)
                    {
                        MacroCommandCameraGoToPosition((Int32)nextPos - 100);
                    }
                }
                MacroCommandCameraGoToPosition((Int32)nextPos);

                // SearchSteps holds the index of the last iteration that moved. It is not updated
                // on the iteration that breaks.
                calibrationResult.SearchSteps = i;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "CameraCalibrate Finished");

            return calibrationResult;
        }
        /// <summary>
        /// Searches forward by default.
        /// </summary>
        private CalibrationResult GoToWellCenter(float intensityThreshHold, int aStart, int anEnd)
        {
            return GoToWellCenter(intensityThreshHold, aStart, anEnd, true);
        }
        /// <summary>
        /// Moves the cassette until a blob's centroid sits near the vertical middle of the image
        /// and records that position as CenterPos. The step is recomputed from the centroid's pixel
        /// offset and capped by deltaFinal. It stops when the centroid reaches the middle, when the
        /// computed step drops below one step, when the next position passes anEnd, on abort, or
        /// after SearchCount iterations.
        /// </summary>
        private CalibrationResult GoToWellCenter(float intensityThreshHold, int aStart, int anEnd, bool driveForward)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToWellCenter Started");

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Startin detailed search bewteen [" + aStart + "," + anEnd + "] intensityThreshHold: " + intensityThreshHold);

            CalibrationResult calibrationResult = new CalibrationResult();

            MacroCommandCassetteGoToPosition(aStart);

            double featureHeightMM = 209.79;

            double cassetteStepsPerMmFactor = Cassette.CassetteStepsPerMmFactor;

            // With featureHeightMM 209.79 the blind step is (Int64)62.937 = 62 and the cap
            // deltaFinal is (Int64)41.958 = 41; a backward search uses -41.
            Int64 deltaSearchSteps = (Int64)(featureHeightMM * 0.3);

            Int64 deltaFinal = (Int64)(featureHeightMM * 0.2);


            if (driveForward == false)
            {
                deltaFinal = -deltaFinal;
            }
            // The iteration limit is the default SearchCount of a new CalibrationResult.
            int totalSearchSteps = calibrationResult.SearchCount;

            double stepDistanceMM = deltaSearchSteps / cassetteStepsPerMmFactor;

            double maxSearchDistance = totalSearchSteps * stepDistanceMM;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Max search distance: " + maxSearchDistance.ToString("F2") + "mm in " + totalSearchSteps + " steps, each step " + stepDistanceMM.ToString("F2") + "mm");
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "CassetteStepsPerMmFactor: " + cassetteStepsPerMmFactor.ToString("F3") + "[step/mm] stepsPerImageHeigh " + featureHeightMM.ToString("F3") + " stepDistanceMM " + stepDistanceMM.ToString("F3") + "mm deltaSearchSteps " + deltaSearchSteps.ToString("F3"));

            for (int i = 0; i < totalSearchSteps; i++)
            {
                // An abort returns the partial result with CenterFound left as it was.
                if (abortMacroCommand) return calibrationResult;

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Checking at position: " + this.TheCassette.GetCurrentPositionString());

                // The UEyeUi149xLeC camera, when not streaming, uses the no-streaming grab with
                // fast set; every other case uses the fast streaming grab.
                if (TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC && !uEyeStreaming)
                {
                    MacroCommandGrabImageNoStreaming(true);
                }
                else
                {
                    MacroCommandGrabImageFast();
                }

                Bitmap bm = (Bitmap)CameraImage.Clone();

                Int32 imageWidth = bm.Width;
                Int32 imageHeight = bm.Height;

                // Example: a 1000-pixel-high frame gives 209.79 / 1000 = 0.20979 steps per pixel.
                calibrationResult.StepsPerPixel = featureHeightMM / imageHeight;

                Int32 middlePixelInImageHeight = (Int32)(imageHeight * 0.5);

                Blob blob = FindLightBlob(bm, calibrationResult.MinBlobThresh, intensityThreshHold);

                calibrationResult.BlobList.Add(new BlobStatsSteps(blob) { Steps = this.TheCassette.CurrentAbsoluteMicroPosition });

                Int64 nextPos;

                if (blob != null)
                {
                    Vector2D centroid = new Vector2D((float)blob.GetBlobProperty(Blob.BlobProperties.CentroidX), (float)blob.GetBlobProperty(Blob.BlobProperties.CentroidY));

                    if (driveForward == true)
                    {
                        // The centroid is shifted by 5 pixels in the search direction before all
                        // later tests and before CenterError is computed.
                        centroid.Y += 5;
                    }
                    else
                    { 
                        centroid.Y -= 5;
                    }
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Blob centroid: " + centroid.ToString(true));

                    //Räknar ut hur många pixlar vi behöver röra oss
                    Int32 pixelToMove = (Int32)Math.Floor(((centroid.Y - middlePixelInImageHeight) * 0.8));

                    deltaSearchSteps = (Int64)Math.Floor(pixelToMove * calibrationResult.StepsPerPixel);

                    // Forward stop example: a centroid of 498 becomes 503, pixelToMove is
                    // floor(2.4) = 2 and the step is floor(0.42) = 0, so the step is below 1 and
                    // the search stops. Backward mode mirrors the tests, stopping when the
                    // centroid is past the middle or the step is above 1.
                    if ((driveForward == true && (centroid.Y - 1 < middlePixelInImageHeight || deltaSearchSteps < 1)) || (driveForward == false && (centroid.Y + 1 > middlePixelInImageHeight || deltaSearchSteps > 1)))
                    {
                        if(( driveForward == true  && centroid.Y - 1 < middlePixelInImageHeight)  ||   ( driveForward == false  && centroid.Y + 1 > middlePixelInImageHeight))
                        {
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Blob is above middle, will stop here. [" + (middlePixelInImageHeight - centroid.Y).ToString("F2") + "] Image height: " + imageHeight + " pixelToMove: " + pixelToMove);
                           
                        }
                        if (( driveForward == true   && deltaSearchSteps < 1)||( driveForward == false && deltaSearchSteps > 1))
                        {
                            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "deltaSearchSteps < 1, will stop here. [" + deltaSearchSteps + "] Image height: " + imageHeight + " pixelToMove: " + pixelToMove + " StepsPerPixel: " + calibrationResult.StepsPerPixel.ToString("F3"));
                        }


                        calibrationResult.CenterFound = true;
                        // CenterError is the middle row minus the shifted centroid row, in pixels.
                        // CenterPos is the cassette position at which that frame was taken.
                        calibrationResult.CenterError = middlePixelInImageHeight - centroid.Y;
                        calibrationResult.CenterPos = this.TheCassette.CurrentAbsoluteMicroPosition;
                        break;
                    }
                    else
                    {
                        if (driveForward == true)
                        {
                            // Forward steps are capped at deltaFinal; a centroid of 1000 gives 84
                            // steps, which is cut to 41. Backward steps are negative, so Max
                            // applies the same cap of -41.
                            deltaSearchSteps = Math.Min(deltaSearchSteps, deltaFinal);
                        }
                        else 
                        {
                            deltaSearchSteps = Math.Max(deltaSearchSteps, deltaFinal);
                        }

                        nextPos = (this.TheCassette.CurrentAbsoluteMicroPosition + deltaSearchSteps);
                    }
                }
                else
                {
                    // Without a blob the cassette moves by deltaSearchSteps, which starts at 62
                    // and afterwards holds the last step computed from a blob.
                    nextPos = (this.TheCassette.CurrentAbsoluteMicroPosition + deltaSearchSteps);
                }

                // anEnd is an upper limit when driving forward and a lower limit when driving
                // backward; crossing it ends the search without a centre.
                if (driveForward == true)
                {
                    if (nextPos > anEnd)
                    {
                        break;
                    }
                }
                else
                {
                    if (nextPos < anEnd)
                    {
                        break;
                    }
                }
                
                MacroCommandCassetteGoToPosition((Int32)nextPos);
                calibrationResult.SearchSteps = i;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToWellCenter Finished");
            return calibrationResult;
        }
        /// <summary>
        /// Steps the cassette forward in fixed increments until a frame shows no light blob. It
        /// returns true only in that case, leaving the cassette at the position of the blob-free
        /// frame. Abort, passing anEnd or using up the iterations returns false.
        /// </summary>
        private bool GoToBlackOut(float intensityThreshHold, int anEnd)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToBlackOut Started");

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Startin search for black out [" + anEnd + "] intensityThreshHold: " + intensityThreshHold);

            CalibrationResult calibrationResult = new CalibrationResult();

            double featureHeightMM = 209.79;

            // The step is (Int64)(209.79 * 2) = 419.
            Int64 deltaSearchSteps = (Int64)(featureHeightMM * 2);

            // The number of iterations is taken from preQueCommandWait.
            Int32 totalSearchSteps = preQueCommandWait;

            double stepDistanceMM = deltaSearchSteps / Cassette.CassetteStepsPerMmFactor;
            double maxSearchDistance = totalSearchSteps * stepDistanceMM;
             
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Max search distance: " + maxSearchDistance.ToString("F2") + "mm in " + totalSearchSteps + " steps, each step " + stepDistanceMM.ToString("F2") + "mm");

            bool returnValue = false;

            for (int i = 0; i < totalSearchSteps; i++)
            {
                if (abortMacroCommand) return false;

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Checking at position: " + this.TheCassette.GetCurrentPositionString());

                if (TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC && !uEyeStreaming)
                {
                    MacroCommandGrabImageNoStreaming(true);
                }
                else
                {
                    MacroCommandGrabImageFast();
                }

                Bitmap bm = (Bitmap)CameraImage.Clone();

                Int32 imageWidth = bm.Width;
                Int32 imageHeight = bm.Height;

                calibrationResult.StepsPerPixel = featureHeightMM / imageHeight;

                Blob blob = FindLightBlob(bm, calibrationResult.MinBlobThresh, intensityThreshHold);

                calibrationResult.BlobList.Add(new BlobStatsSteps(blob) { Steps = this.TheCassette.CurrentAbsoluteMicroPosition });

                Int64 nextPos;

                if (blob == null)
                {
                    //hittat blackout
                    returnValue = true;
                    // The loop breaks before any move, so the cassette stays where the blob-free
                    // frame was grabbed.
                    break;
                }
                else
                {
                    nextPos = (this.TheCassette.CurrentAbsoluteMicroPosition + deltaSearchSteps);
                }

                if (nextPos > anEnd)
                {
                    break;
                }

                MacroCommandCassetteGoToPosition((Int32)nextPos);

                calibrationResult.SearchSteps = i;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToBlackOut Finished");
            return returnValue;
        }
        /// <summary>
        /// Searches forward by default.
        /// </summary>
        private void GoToWhiteOut(float intensityThreshHold, int anEnd)
        {
            GoToWhiteOut(intensityThreshHold, anEnd, true);
        }
        /// <summary>
        /// Steps the cassette 125 steps at a time ((Int64)125.874) until a frame contains a blob,
        /// for up to 1000 iterations. The method returns nothing, so the outcome shows only in the
        /// log and in the cassette's final position.
        /// </summary>
        private void GoToWhiteOut(float intensityThreshHold, int anEnd, bool driveForward)
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToWhiteOut Started");

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Startin search for white out [" + anEnd + "] intensityThreshHold: " + intensityThreshHold);

            CalibrationResult calibrationResult = new CalibrationResult();

            double featureHeightMM = 209.79;

            Int64 deltaSearchSteps = (Int64)(featureHeightMM * 0.6);

            Int32 totalSearchSteps = 1000;

            double stepDistanceMM = deltaSearchSteps / Cassette.CassetteStepsPerMmFactor;
            double maxSearchDistance = totalSearchSteps * stepDistanceMM;

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Max search distance: " + maxSearchDistance.ToString("F2") + "mm in " + totalSearchSteps + " steps, each step " + stepDistanceMM.ToString("F2") + "mm");

            for (int i = 0; i < totalSearchSteps; i++)
            {
                if (abortMacroCommand) return;

                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Checking at position: " + this.TheCassette.GetCurrentPositionString());

                if (TheMicroscopeCamera.CameraType == MicroscopeCamera.CameraTypes.UEyeUi149xLeC && !uEyeStreaming)
                {
                    MacroCommandGrabImageNoStreaming(true);
                }
                else
                {
                    MacroCommandGrabImageFast();
                }

                Bitmap bm = (Bitmap)CameraImage.Clone();

                Int32 imageWidth = bm.Width;
                Int32 imageHeight = bm.Height;

                calibrationResult.StepsPerPixel = featureHeightMM / imageHeight;
                // The minimum blob size is 1% of the frame area, recomputed from each frame; a
                // 1280x1024 frame gives 13107.
                calibrationResult.MinBlobThresh = (Int32)(imageWidth * imageHeight * 0.01);

                Blob blob = FindLightBlob(bm, calibrationResult.MinBlobThresh, intensityThreshHold);

                calibrationResult.BlobList.Add(new BlobStatsSteps(blob) { Steps = this.TheCassette.CurrentAbsoluteMicroPosition });

                Int64 nextPos;

                if (blob != null)
                {
                    //hittat whiteout
                    break;
                }
                else
                {
                    if (!driveForward)
                    {
                        // A backward search subtracts the step. The limit test below is nextPos >
                        // anEnd in both directions.
                        nextPos = (this.TheCassette.CurrentAbsoluteMicroPosition - deltaSearchSteps);
                    }
                    else
	                {
                        nextPos = (this.TheCassette.CurrentAbsoluteMicroPosition + deltaSearchSteps);
	                }
                }

                if (nextPos > anEnd)
                {
                    break;
                }

                MacroCommandCassetteGoToPosition((Int32)nextPos);

                calibrationResult.SearchSteps = i;
            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "GoToWhiteOut Finished");
        }
        #endregion Macro Commands

        #region Api Macro Commands

        /// <summary>
        /// Each wrapper in this region builds a MacroCommand through its MacroCommand factory,
        /// passing this core, and runs it synchronously with RunMacroCommand.
        /// </summary>
        private void MacroCommandCameraChangeMediaType(Int32 aMediaType)
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraChangeMediaType(this, aMediaType);
            RunMacroCommand(apiCommand);
        }
        private void MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions aCameraResolution)
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraChangeMediaType(this, aCameraResolution);
            RunMacroCommand(apiCommand);
        }
        private void MacroCommandCameraStartStreaming()
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraStartStreaming(this);
            RunMacroCommand(apiCommand);
        }
        private void MacroCommandCameraStopStreaming()
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraStopStreaming(this);
            RunMacroCommand(apiCommand);
        }
        /// <summary>
        /// Queues the eject through Async.Do in Serialize mode. Only this async wrapper clears
        /// executingApiCommand itself once the macro returns.
        /// </summary>
        public void MacroCommandCassetteEjectAsync()
        {
            ElbeRen.Async.Async.Do(() => { MacroCommandCassetteEject(); executingApiCommand = false; }, ElbeRen.Async.ReenteranceMode.Serialize);
        }
        public void MacroCommandCassetteWaitForCassetteAndHomeAsync()
        {
            ElbeRen.Async.Async.Do(MacroCommandCassetteWaitForCassetteAndHome, ElbeRen.Async.ReenteranceMode.Serialize);
        }
        public void MacroCommandCassetteGoToWell1Async()
        {
            ElbeRen.Async.Async.Do(MacroCommandCassetteGoToWell1, ElbeRen.Async.ReenteranceMode.Serialize);
        }
        public void MacroCommandCassetteGoToWell2Async()
        {
            ElbeRen.Async.Async.Do(MacroCommandCassetteGoToWell2, ElbeRen.Async.ReenteranceMode.Serialize);
        }

 

        /// <summary>
        /// The drive state is cleared before homing. If the position is still unknown afterwards,
        /// only a warning is raised and callers carry on.
        /// </summary>
        public void MacroCommandCameraHome()
        {
            this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;

            MacroCommand apiCommand = MacroCommand.GetMacroCameraHome(this);
            RunMacroCommand(apiCommand);

            if (!this.TheCameraDrive.IsPositionKnown())
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "MacroCommandCameraHome: Did not find home position");
            }
        }
        /// <summary>
        /// Homes only when the position is unknown, and moves to the tip only once the position is
        /// known; otherwise it logs a warning and does nothing.
        /// </summary>
        public void MacroCommandCameraToTip()
        {
            MacroCommand apiCommand;
            if (!this.TheCameraDrive.IsPositionKnown())
            {
                apiCommand = MacroCommand.GetMacroCameraHome(this);
                RunMacroCommand(apiCommand);
            }
            if (this.TheCameraDrive.IsPositionKnown())
            {
                apiCommand = MacroCommand.GetMacroCameraToTip(this);
                RunMacroCommand(apiCommand);
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "MacroCommandCameraToTip: Did not find home position");
            }
        }
        private void MacroCommandGrabImageFast()
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraGrabImageFast(this);
            RunMacroCommand(apiCommand);
        }
        private void MacroCommandGrabImage()
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraGrabImage(this);
            RunMacroCommand(apiCommand);
        }
        private void MacroCommandGrabImageNoStreaming(Boolean fast)
        {
            MacroCommand apiCommand = MacroCommand.GetMacroCameraGrabImageNoStreaming(this, fast);
            RunMacroCommand(apiCommand);
        }
       
        /// <summary>
        /// abortMacroCommand is checked before each step, so an abort between homing, moving to the
        /// tip and capturing skips the remaining steps. The move to the tip is skipped when
        /// OffsetIsFromHome is set.
        /// </summary>
        private void MacroCommandCameraCaptureImages()
        {
            MacroCommand apiCommand;
            if (!this.TheCameraDrive.IsPositionKnown() && !abortMacroCommand)
            {
                apiCommand = MacroCommand.GetMacroCameraHome(this);
                RunMacroCommand(apiCommand);
            }
            if (this.TheCameraDrive.IsPositionKnown() && !abortMacroCommand)
            {
                if (!properties.OffsetIsFromHome)
                {
                    apiCommand = MacroCommand.GetMacroCameraToTip(this);
                    RunMacroCommand(apiCommand);
                }
                if (!abortMacroCommand)
                {
                    apiCommand = MacroCommand.GetMacroCameraCaptureImages(this);
                    RunMacroCommand(apiCommand);
                }
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "MacroCommandCameraCaptureImages: Did not find home position");
            }
        }
        /// <summary>
        /// Same sequence as MacroCommandCameraCaptureImages, but the final capture uses the
        /// no-streaming capture macro.
        /// </summary>
        private void MacroCommandCameraCaptureImagesNoStreaming()
        {
            MacroCommand apiCommand;
            if (!this.TheCameraDrive.IsPositionKnown() && !abortMacroCommand)
            {
                apiCommand = MacroCommand.GetMacroCameraHome(this);
                RunMacroCommand(apiCommand);
            }
            if (this.TheCameraDrive.IsPositionKnown() && !abortMacroCommand)
            {
                if (!properties.OffsetIsFromHome)
                {
                    apiCommand = MacroCommand.GetMacroCameraToTip(this);
                    RunMacroCommand(apiCommand);
                }
                if (!abortMacroCommand)
                {
                    apiCommand = MacroCommand.GetMacroCameraCaptureImagesNoStreaming(this);
                    RunMacroCommand(apiCommand);
                }
            }
            else
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Warning, "GetMacroCameraCaptureImagesNoStreaming: Did not find home position");
            }
        }
        
        
        /// <summary>
        /// Queues the synchronous homing macro through Async.Do in Serialize mode.
        /// </summary>
        public void MacroCommandCameraHomeAsync()
        {
            ElbeRen.Async.Async.Do(MacroCommandCameraHome, ElbeRen.Async.ReenteranceMode.Serialize); 
        }
        public void MacroCommandCameraToTipAsync()
        {
            ElbeRen.Async.Async.Do(MacroCommandCameraToTip, ElbeRen.Async.ReenteranceMode.Serialize); 
        }
        public void MacroCommandCameraCaptureImagesAsync()
        {
            ElbeRen.Async.Async.Do(MacroCommandCameraCaptureImages, ElbeRen.Async.ReenteranceMode.Serialize); 
        }
        #endregion Api Macro Commands


        // Skapar ett referensbildsfilter

        private void CaptureHotPixelImageV2Command()
        {

            // Two filters are applied to the reference frame in turn: a threshold at 100, then two
            // passes of BinaryGrowMainlyBlackFast.
            BinaryGrowMainlyBlackFast binaryGrowMainlyBlackFast = new BinaryGrowMainlyBlackFast();

            ThreshHoldFilter threshholdFilter = new ThreshHoldFilter();
            threshholdFilter.ThreshHold = 100;

            // Sequence: home and start high-resolution streaming, calibrate exposure, zero the
            // cassette, wait for the user to insert a cassette by searching for blackout, then
            // move the cassette 200 steps further. A frame is then grabbed with the LED off,
            // filtered, saved, and the cassette is ejected.
            Calibrating = true;

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedMacroCommandCaptureHotPixelImage) { Properties = this.Properties });

            this.TheCassette.State = MeldatroConstants.CassetteStates.Unknown;
            this.TheCameraDrive.State = MeldatroConstants.CameraDriveStates.Unknown;

            MacroCommandCameraHome();

            MacroCommandCameraChangeMediaType(MicroscopeCamera.CameraResolutions.High);

            MacroCommandWait(2000);

            MacroCommandCameraStartStreaming();


            // An abort during exposure calibration ends the capture through
            // EndCaptureHotPixelImageEarly.
            CalibrateNewCameraExposure();
            if (abortMacroCommand) { EndCaptureHotPixelImageEarly(); return; }

            this.TheMicroscopeCamera.SetValueParameter(-1, "Exposure");

            MacroCommandWait(2000);

            SleepAfterGoCassette(false);
            SleepCassette(false);

            SetCassetteZeroLoctaion();

            // The cassette state moves to NotInsertedDone after zeroing and to
            // NotInsertedSearching just before the user is asked to insert the cassette.
            this.TheCassette.State = MeldatroConstants.CassetteStates.NotInsertedDone;

            MacroCommandCameraHome();

            if (abortMacroCommand) { EndCaptureHotPixelImageEarly(); return; }

            this.TheCassette.State = MeldatroConstants.CassetteStates.NotInsertedSearching;

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.UserInsertCassette));

            // The green status LED is lit only while GoToBlackOut waits for the cassette.
            this.MacroCommandStatusLedGreen(true);

            // hitta blackout
            bool hittaBlackOut = GoToBlackOut(235.0F / 255, 10000);

            this.MacroCommandStatusLedGreen(false);
            
            // Failing to detect the cassette aborts the capture, which then ends early like an
            // abort.
            if (hittaBlackOut == false) abortMacroCommand = true;
            

            if (abortMacroCommand) { EndCaptureHotPixelImageEarly(); return; }

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CassetteDetected));

            // Example: blackout found at 5000 gives a lens offset of 5200. The Int64 position is
            // truncated to Int32 before the addition.
            Int32 lensOffset = (Int32)this.TheCassette.CurrentAbsoluteMicroPosition + 200;

            MacroCommandCassetteGoToPosition(lensOffset);

            // The illumination LED is switched off, with a 2000 wait, before the reference frame
            // is grabbed.
            MacroCommandIlluminationLed(0);
            MacroCommandWait(2000);

            if (abortMacroCommand) { EndCaptureHotPixelImageEarly(); return; }

            MacroCommandGrabImage();

            // The filters run on a clone, not on the shared CameraImage.
            Bitmap bmp = (Bitmap)CameraImage.Clone();

            bmp = threshholdFilter.Apply(bmp);
            bmp = binaryGrowMainlyBlackFast.Apply(bmp);
            bmp = binaryGrowMainlyBlackFast.Apply(bmp);

            HotPixelImageSave(bmp);

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Info, "Hot pixel image saved: hotPixelImage.png");

            MacroCommandWait(2000);

            // Gå till ex
            MacroCommandCassetteEject();

            // The user's exposure settings are restored, replacing the exposure calibrated at the
            // start of the capture.
            this.TheMicroscopeCamera.SetAutoParameter(this.Properties.CameraExposureAuto, "Exposure");
            this.TheMicroscopeCamera.SetValueParameter(this.Properties.CameraExposureValue, "Exposure");
            MacroCommandIlluminationLed(0);

            MacroCommandCameraStopStreaming();

            this.Calibrating = false;
            this.executingApiCommand = false;

            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCaptureHotPixelImage) { Properties = this.Properties });
        }       
        /// <summary>
        /// Early exit for this capture: it stops capture directly, clears both flags and raises the
        /// same Finished event as the normal path. It does not eject the cassette or restore
        /// exposure.
        /// </summary>
        private void EndCaptureHotPixelImageEarly()
        {
            // Stopped directly: with abortMacroCommand set the stop-streaming macro is skipped.
            CameraStopContinousCapture();
            this.Calibrating = false;
            this.executingApiCommand = false;
            OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedMacroCommandCaptureHotPixelImage) { Properties = this.Properties });
        }

    }
}
