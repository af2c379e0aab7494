/*
 * Simulates the scanner by raising, with Thread.Sleep delays, the sequence of MeldatroEventArgs a
 * device would report, all through OnMeldatroEventHandler inherited from LanviZaBase. The
 * constructor starts a BackgroundWorker that waits two seconds, then reports the device ready and
 * requests a status. TakeMeasurement, AbortTakeMeasurement, Status and Close each create a
 * one-shot System.Threading.Timer. The timer's callback runs on a thread-pool thread, so
 * subscribers receive most events on a thread other than the caller's. Calibration, hot-pixel and
 * timed-grab members throw NotSupportedException, while EjectCassette and Dispose do nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ElbeRen;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;
using LanviZa.Properties;

namespace LanviZa
{
    /// <summary>
    /// Simulated performance of Alpha test system.
    /// </summary>
    /// <remarks>
    /// This class was originally written as part of the testing environment for the LanviZa
    /// </remarks>
    public class ApiSimulation: LanviZaBase
    {
        /// <summary>
        /// Reported as softwareVerison in every simulated status and shown in the startup banner.
        /// </summary>
        const string buildNumber = "1585";

        /// <summary>
        /// Each field holds the latest one-shot timer for its action; keeping the reference stops
        /// the garbage collector from reclaiming the timer before its callback fires.
        /// </summary>
        System.Threading.Timer takeMeasurementTimer;
        System.Threading.Timer abortTakeMeasurementTimer;
        System.Threading.Timer statusTimer;
        System.Threading.Timer closingTimer;

        /// <summary>
        /// Constructor sets up a delay to simulate camera loading
        /// </summary>
        public ApiSimulation()
        {
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "*************************************");
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "Started ApiSimulation ("+ApiSimulation.buildNumber+")");
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "*************************************");

            // The camera loading is simulated in a background worker; the interface's
            // events are raised once it has completed.
            BackgroundWorker bw = new BackgroundWorker();
            // DoWork runs on a pool thread and only sleeps 2000 ms to mimic the camera loading.
            bw.DoWork += new DoWorkEventHandler((s, ea) => 
                {
                    System.Threading.Thread.Sleep(2000);
                    return;
                });
            // RunWorkerCompleted raises the four readiness events in this order, then calls
            // Status, which adds GetStatusStarted at once and GetStatusFinished about a second
            // later. BackgroundWorker runs this handler on the creating thread's synchronization
            // context if there is one, otherwise on a pool thread.
            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, ea) => 
                {
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.PowerSupplyOn));
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CameraReady));
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.MicroReady));
                    OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ReadyToReceiveCommands));
                    Status();
                    return; 
                });
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// The simulation has no timed capture, so any caller of this member gets
        /// NotSupportedException.
        /// </summary>
        public override void GrabImagesAtTimes(TimeSpan interval, int accumulationCaptureCount, int reaccumulationCaptureCount)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns sample image
        /// </summary>
        /// <returns></returns>
        private Bitmap GetSampleImage()
        {
            // Every image in a simulated measurement, raw or stacked, comes from this one embedded
            // resource.
            var image = LanviZa.Properties.Resources.SampleImageNew;
            return image;
        }

        /// <summary>
        /// Called by timer thread
        /// </summary>
        /// <param name="state"></param>
        private void TakeMeasuremntAction(Object state)
        {
            // start processing with button
            System.Threading.Thread.Sleep(100);
            // Timer callback that plays a full two-well measurement. With default properties it
            // sleeps 4.1 s before the initial wait, 480 s during it, then 4.6 s of fixed steps
            // plus the 10 s after-move wait. After the 2 s timer delay, the whole run takes about
            // 500.7 s on one pool thread.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.UserRequestInsertCassette));
            // User detected cassette.
            System.Threading.Thread.Sleep(1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteDetectedMovingToZero));
            //  Reached zero
            System.Threading.Thread.Sleep(1000);
            // The step counts in these messages are fixed numbers; no stepper position is tracked.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteAtZero) { Message = "At zero after " + 456.ToString() + " steps." });
            //  Moving to location for measurement
            System.Threading.Thread.Sleep(1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteMovingToWell1Started) { Message = "Moving to location " + 567.ToString() + " steps to well 1." });
            // At location for image
            System.Threading.Thread.Sleep(1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteMovingToWell1Finished) { Message = "Moving to location " + 567.ToString() + " steps to well 1." });
            // waiting
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.StartedInitialWait) { Message = "Started inital wait of " + Properties.WaitTimeBeforeMeasuremntInitialSec.ToString() + "s" });
            // Properties resolves to the inherited instance property, not the Properties
            // namespace, and the value is in seconds, so it is multiplied by 1000 for Sleep. The
            // default of 480 s blocks for 480000 ms, and 0 skips the wait.
            System.Threading.Thread.Sleep(Properties.WaitTimeBeforeMeasuremntInitialSec * 1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.FinishedInitialWait) { Message = "Started inital wait of " + Properties.WaitTimeBeforeMeasuremntInitialSec.ToString() + "s" });
            // image captured
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DataCapturedStarted) { Message = "well 1." });
            //  Image 1
            MeldatroImage imageData = new MeldatroImage()
            {
                Image = this.GetSampleImage(),
                CameraStepperPosition = 100,
                CassetteStepperPosition = 120,
                IlluminationIntensity = 255
            };
            // Status at this time
            MeldatroStatus theStatus = new MeldatroStatus()
            {
                meldatroSerial = "TestSerial",
                softwareVerison = ApiSimulation.buildNumber,
                microFirmware = "5678",
                temperature = 25.76,
                cameraType = "UEyeUi149xLeC"
            };
            //
            MeldatroData resultData = new MeldatroData()
            {
                Status = theStatus,
                TheWellPosition = MeldatroConstants.WellPositions.Position1
            };
            // Raw captures carry their image in Images, while the ImagesStacked event below
            // carries its image in focusStackedImage and leaves Images empty.
            resultData.Images.Add(imageData);
            // Subscribers receive this same MeldatroData instance, and the debug log calls its
            // ToString before any handler runs.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DataCapturedFinished) { Data = resultData });
            //  Stack and highlight
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStackStarting));
            System.Threading.Thread.Sleep(500);
            //  New Image
            MeldatroImage imageStacked = new MeldatroImage()
            {
                Image = this.GetSampleImage(),
                CameraStepperPosition = 100,
                CassetteStepperPosition = 120,
                IlluminationIntensity = 255
            };
            //  Status at this time
            MeldatroStatus theStatus2 = new MeldatroStatus()
            {
                meldatroSerial = "TestSerial",
                softwareVerison = ApiSimulation.buildNumber,
                microFirmware = "5678",
                temperature = 25.76,
                cameraType = "UEyeUi149xLeC"
            };
           
            // Setting the internal focusStackedImage field has the same effect as the public
            // FocusStackedImage setter.
            MeldatroData stackedData = new MeldatroData()
            {
                Status = theStatus2,
                focusStackedImage = imageStacked,     
                TheWellPosition = MeldatroConstants.WellPositions.Position1
            };
            // ImagesStackStarting and ImagesStacked bracket a 500 ms sleep; no image processing
            // takes place in between.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStacked) { Data = stackedData });
            
            //  Move to well 2
            System.Threading.Thread.Sleep(1000);
            // Well 2 repeats the well 1 pattern with its own step count, WellPositions.Position2
            // and a shorter move delay.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteMovingToWell2Started) { Message = "Moving to location " + 678.ToString() + " steps to well 2." });
            // At location for image
            System.Threading.Thread.Sleep(500);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CassetteMovingToWell2Finished) { Message = "Moved to location " + 678.ToString() + " steps to well 2." });
            // waiting
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.StartedAfterMoveWait) { Message = "Started inital wait of " + Properties.WaitTimeBeforeMeasuremntAfterMoveSec.ToString() + "s" });
            // Uses the after-move wait, 10 s by default, which gives 10000 ms here.
            System.Threading.Thread.Sleep(Properties.WaitTimeBeforeMeasuremntAfterMoveSec * 1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.FinishedAfterMoveWait) { Message = "Started inital wait of " + Properties.WaitTimeBeforeMeasuremntInitialSec.ToString() + "s" });

            // image captured
            System.Threading.Thread.Sleep(1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DataCapturedStarted) { Message = "well 2." });
            //  Image 2
            MeldatroImage imageData2 = new MeldatroImage()
            {
                Image = this.GetSampleImage(),
                CameraStepperPosition = 100,
                CassetteStepperPosition = 120,
                IlluminationIntensity = 255
            };
            //  Status at this time
            MeldatroStatus theStatus3 = new MeldatroStatus()
            {
                meldatroSerial = "TestSerial",
                softwareVerison = ApiSimulation.buildNumber,
                microFirmware = "5678",
                temperature = 26.50,
                cameraType = "UEyeUi149xLeC"
            };
            //
            MeldatroData resultData2 = new MeldatroData()
            {
                Status = theStatus3,
                TheWellPosition = MeldatroConstants.WellPositions.Position2
            };
            resultData2.Images.Add(imageData2);
            // This status reports 26.50 degrees, unlike the 25.76 of the other captures, so the
            // second well's data can be told apart in logs.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.DataCapturedFinished) { Data = resultData2 });

            //  Stack and highlight
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStackStarting));
            System.Threading.Thread.Sleep(500);
            //  New Image
            MeldatroImage imageStacked2 = new MeldatroImage();
            // These fields are set one at a time, but they take the same values as the object
            // initializers used for the other images.
            imageStacked2.Image = this.GetSampleImage();
            imageStacked2.CameraStepperPosition = 100;
            imageStacked2.CassetteStepperPosition = 120;
            imageStacked2.IlluminationIntensity = 255;
            //  Status at this time
            MeldatroStatus theStatus4 = new MeldatroStatus()
            {
                meldatroSerial = "TestSerial",
                softwareVerison = ApiSimulation.buildNumber,
                microFirmware = "5678",
                temperature = 25.76,
                cameraType = "UEyeUi149xLeC"
            };

            MeldatroData stackedData2 = new MeldatroData() 
            { 
                Status = theStatus4,
                focusStackedImage = imageStacked2, 
                TheWellPosition = MeldatroConstants.WellPositions.Position2 
            };
            // After this 100 ms pause the cassette is ejected; EjectingCassetteFinished is the
            // last event of the measurement.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.ImagesStacked) { Data = stackedData2 });
            System.Threading.Thread.Sleep(100);

            // Final move out
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EjectingCassetteStarted));
            System.Threading.Thread.Sleep(1000);
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EjectingCassetteFinished));
        }
     
        /// <summary>
        /// Called by timer thread
        /// </summary>
        /// <param name="state"></param>
        private void AbortTakeMeasuremntAction(Object state)
        {
            // Systems starts Aborting
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.AbortingStarted));
            // Abort sequence: AbortingStarted, eject start, eject finish and AbortingFinished,
            // spread over 2.2 s after the 500 ms timer delay. takeMeasurementTimer is not touched,
            // so a measurement already running keeps raising its own events alongside these.
            System.Threading.Thread.Sleep(100);
            // Eject Cassette
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EjectingCassetteStarted));
            System.Threading.Thread.Sleep(2000);
            //  Cassette is out
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.EjectingCassetteFinished));
            // Abort Finished
            System.Threading.Thread.Sleep(100);
            // AbortingFinished is raised here; the AbortingTakeMeasurementFinished event type is
            // not raised by this path.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.AbortingFinished));
        }

        /// <summary>
        /// Called by timer thread
        /// </summary>
        /// <param name="state"></param>
        private void StatusAction(Object state)
        { 
            // Device supplied status.
            MeldatroStatus theStatus = new MeldatroStatus();
            {
                // Unlike the statuses attached to measurement data, this one sets pcbVersion and
                // reports 22.5 degrees.
                theStatus.meldatroSerial = "TestSerial";
                theStatus.softwareVerison = ApiSimulation.buildNumber;
                theStatus.microFirmware = "5678";
                theStatus.temperature = 22.5;
                theStatus.pcbVersion = "2.2";
                theStatus.cameraType = "UEyeUi149xLeC";
            }
            // The status travels in the Status field of the event args, not in Data.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GetStatusFinished) { Status = theStatus });
        }
    
        /// <summary>
        /// Called by timer thread
        /// </summary>
        /// <param name="state"></param>
        private void ClosingAction(Object state)
        {
            // The banner is written before MessageHandler.Close so it still reaches the log file.
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "*************************************");
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "Closing ApiSimulation");
            ElbeRen.MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Note, "*************************************");
            // Close the logfile
            ElbeRen.MessageHandler.Instance.Close();
            // OnMeldatroEventHandler skips the debug log for CloseFinished only, because the log
            // has just been closed.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CloseFinished));
        }

        /// <summary>
        /// This runs a separate thread
        /// </summary>
        public override void TakeMeasurement()
        {
            // A due time of 2000 ms with an Infinite period makes the timer fire exactly once, on
            // a pool thread.
            takeMeasurementTimer = new Timer(new TimerCallback(this.TakeMeasuremntAction), null, 2000, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// This runs a separate thread
        /// </summary>
        public override void AbortTakeMeasurement()
        {
            // The abort sequence starts 500 ms after this call.
            abortTakeMeasurementTimer = new Timer(new TimerCallback(AbortTakeMeasuremntAction), null, 500, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// No events are raised, so callers waiting for an eject event from the simulation receive
        /// none.
        /// </summary>
        public override void EjectCassette()
        {
        }

        /// <summary>
        /// This member, and each hot-pixel member below it, throws NotSupportedException in the
        /// simulation.
        /// </summary>
        public override void CalibrateSystem()
        {
            throw new NotSupportedException();
        }

        public override void CaptureHotPixelImage()
        {
            throw new NotSupportedException();
        }

        public override void AcceptCalibration()
        {
            throw new NotSupportedException();
        }

        public override void HotPixelImageSave(System.Drawing.Bitmap anImage)
        {
            throw new NotSupportedException();
        }

        public override bool HotPixelImageExists()
        {
            throw new NotSupportedException();
        }

        public override System.Drawing.Bitmap HotPixelImageLoad()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This runs a separate thread
        /// </summary>
        public override void Status()
        {
            // GetStatusStarted is raised on the caller's thread before this method returns;
            // GetStatusFinished follows about 1000 ms later from the timer thread.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.GetStatusStarted));

            // Get status after 1 second
            statusTimer = new Timer(new TimerCallback(StatusAction), null, 1000, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// This runs a separate thread
        /// </summary>
        public override void Close()
        {
            // CloseStarted is raised on the caller's thread before this method returns.
            // CloseFinished follows about 1000 ms later, after the log has been closed.
            OnMeldatroEventHandler(new MeldatroEventArgs(MeldatroConstants.EventTypes.CloseStarted));

            // Close after 1 second
            closingTimer = new Timer(new TimerCallback(ClosingAction), null, 1000, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// The timers are left as they are, so a callback still pending can raise events after
        /// Dispose returns.
        /// </summary>
        public override void Dispose()
        {
            // Nothing to do here
        }
    }
}
