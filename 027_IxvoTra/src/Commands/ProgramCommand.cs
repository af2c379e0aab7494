/*
 * Runs one scripted step against a MeldatroCore. The step kind is fixed at construction, and
 * RunCommand dispatches on it, taking its arguments from the public TheValue, TheCameraName,
 * TheImageMessage and ACameraResolutions fields, which must be set before the call. Most cases
 * forward to a single core call. SleepMs, WaitForCassette and CaptureImage block the calling
 * thread on a ManualResetEvent and raise Started and Finished core events around the wait. A wait
 * ends when the private event handler sees the matching core event, when a timeout passes, or when
 * CancelSleepMs or CancelWaitForCassette sets the event from another thread.
 */
using System;
using ElbeRen;
using System.Threading;
using IxvoTra.Camera;

namespace IxvoTra.Commands
{
    public class ProgramCommand : CommandBase
    {
        private MeldatroCore theMeldatroCore;
        /// <summary>
        /// These three events are created fresh by their cases in RunCommand and stay null until
        /// then, which is what the Cancel methods test.
        /// </summary>
        private ManualResetEvent waitForCassette;
        private ManualResetEvent waitForImage;
        private ManualResetEvent waitForSleep;
        private ProgramCommandTypes theProgramCommandType;
        /// <summary>
        /// Set only by the Cancel methods and never cleared, so it remains true for the life of
        /// this object.
        /// </summary>
        private bool cancelled;

        public ProgramCommand(ProgramCommandTypes aProgramCommandType, MeldatroCore theMeldatroCore)
            : base(CommandTypes.ProgramCommand)
        {
            theProgramCommandType = aProgramCommandType;
            this.theMeldatroCore = theMeldatroCore;

        }

        public ProgramCommandTypes TheProgramCommandType { get { return theProgramCommandType; } }

        public bool Cancelled
        {
            get { return cancelled; }
        }


        public void RunCommand()
        {
            switch (theProgramCommandType)
            {
                case ProgramCommandTypes.SleepMs:
                    waitForSleep = new ManualResetEvent(false);
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedSleepMs) { Command = this });
                    // Waits TheValue milliseconds unless CancelSleepMs sets the event first;
                    // FinishedSleepMs is raised in both cases. WaitOne(int) waits forever for -1
                    // and throws for any other negative value, such as the unset int.MinValue.
                    waitForSleep.WaitOne(TheValue);
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedSleepMs) { Command = this });
                    break;
                case ProgramCommandTypes.ConnectCamera:
                    // Without a camera name nothing is connected, and only a debug message is
                    // raised.
                    if (!string.IsNullOrEmpty(TheCameraName))
                    {
                        theMeldatroCore.TheMicroscopeCamera.ConnectCamera(TheCameraName);
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "ProgramCommand.RunCommand(): TheCameraName IsNullOrEmpty: " + this);
                    }
                    break;
                case ProgramCommandTypes.ChangeMediaType:
                    if (theMeldatroCore != null)
                    {
                        // A resolution that has been set takes precedence. Otherwise TheValue is
                        // passed as a numeric media type; for example, Unknown with TheValue 2
                        // calls ChangeMediaType(2).
                        if (ACameraResolutions == MicroscopeCamera.CameraResolutions.Unknown)
                        {
                            theMeldatroCore.ChangeMediaType(TheValue);
                        }
                        else
                        {
                            theMeldatroCore.ChangeMediaType(ACameraResolutions);
                        }
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "ProgramCommand.RunCommand().ChangeMediaType: theMeldatroCore == null " + this);
                    }
                    break;
                case ProgramCommandTypes.StartCameraStreaming:
                    if (theMeldatroCore != null)
                    {
                        theMeldatroCore.CameraStartContinousCapture();
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "ProgramCommand.RunCommand().StartCameraStreaming: theMeldatroCore == null " + this);
                    }
                    break;
                case ProgramCommandTypes.StopCameraStreaming:
                    if (theMeldatroCore != null)
                    {
                        theMeldatroCore.CameraStopContinousCapture();
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "ProgramCommand.RunCommand().StopCameraStreaming: theMeldatroCore == null " + this);
                    }
                    break;
                case ProgramCommandTypes.MicroscopeCameraClearImageList:
                    if ((theMeldatroCore != null) && (theMeldatroCore.TheMicroscopeCamera != null))
                    {
                        theMeldatroCore.TheMicroscopeCamera.ClearImageList();
                    }
                    else
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "ProgramCommand.RunCommand().MicroscopeCameraClearImageList: theMeldatroCore == null " + this);
                    }
                    break;
                // These cases use theMeldatroCore without the null check the cases above make.
                case ProgramCommandTypes.SetCassetteZeroLoctaion:
                    theMeldatroCore.SetCassetteZeroLoctaion();
                    break;
                case ProgramCommandTypes.SetCameraZeroLoctaion:
                    theMeldatroCore.SetCameraZeroLoctaion();
                    break;
                case ProgramCommandTypes.SaveImageList:
                    theMeldatroCore.SaveImageList();
                    break;
                case ProgramCommandTypes.FocusStack:
                    theMeldatroCore.FocusStack();
                    break;
                case ProgramCommandTypes.SaveImagesForStack:
                    theMeldatroCore.SaveImagesForStack();
                    break;
                case ProgramCommandTypes.WaitForCassette:
                    waitForCassette = new ManualResetEvent(false);
                    // The handler is subscribed before the Started event is raised and the wait
                    // begins, so an EndSwitch1StepperChanged raised in between still sets
                    // waitForCassette. WaitOne has no timeout here, so only that event or
                    // CancelWaitForCassette releases the thread.
                    theMeldatroCore.TheMeldatroCoreEventHandler += theMeldatroCore_TheMeldatroCoreEventHandler;
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedWaitingForCassette) { Command = this });
                    waitForCassette.WaitOne();
                    theMeldatroCore.TheMeldatroCoreEventHandler -= theMeldatroCore_TheMeldatroCoreEventHandler;
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedWaitingForCassette) { Command = this });
                    break;
                case ProgramCommandTypes.CaptureImage:
                    waitForImage = new ManualResetEvent(false);
                    // Subscribes before the capture is triggered, so an ImageAddedToImageList
                    // raised while CameraCaptureImage runs is still caught.
                    theMeldatroCore.TheMeldatroCoreEventHandler += theMeldatroCore_TheMeldatroCoreEventHandler;
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.StartedCaptureImage) { Command = this });
                    if (string.IsNullOrEmpty(TheImageMessage))
                    {
                        // Without a message, the image label is ProgrammCommand followed by a
                        // year_month_day_hour_minute_second_millisecond timestamp.
                        theMeldatroCore.CameraCaptureImage("ProgrammCommand" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff"));
                    }
                    else
                    {
                        string Msg = TheImageMessage;
                        // The label is the message, then the cassette position after S and the
                        // camera drive position after L, then the timestamp. For example, message
                        // W1_ with positions 1200 and 350 gives W1_Image_S1200_L350_ plus the
                        // timestamp.
                        Msg += "Image_S" + theMeldatroCore.TheCassette.CurrentAbsoluteMicroPosition.ToString() + "_L" + theMeldatroCore.TheCameraDrive.CurrentAbsoluteMicroPosition.ToString() + "_" + DateTime.Now.ToString("yyyy_MM_dd_HH_mm_ss_fff");
                        theMeldatroCore.CameraCaptureImage(Msg);
                    }
                    // Gives up after 10 seconds with only a debug message. The handler is still
                    // removed and FinishedCaptureImage is still raised.
                    if (!waitForImage.WaitOne(10000))
                    {
                        MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.AllDebugMessages, "Wait for image times out: " + this);
                    }
                    theMeldatroCore.TheMeldatroCoreEventHandler -= theMeldatroCore_TheMeldatroCoreEventHandler;
                    theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.FinishedCaptureImage) { Command = this });
                    break;
            }
        }

        /// <summary>
        /// Receives every core event while subscribed, including this command's own Started event.
        /// It acts only on the single event type that matches its step.
        /// </summary>
        private void theMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args)
        {
            if ((theProgramCommandType == ProgramCommandTypes.WaitForCassette) && (args.EventType == MeldatroCoreEventArgs.EventTypes.EndSwitch1StepperChanged))
            {
                waitForCassette.Set();
            }

            if ((theProgramCommandType == ProgramCommandTypes.CaptureImage) && (args.EventType == MeldatroCoreEventArgs.EventTypes.ImageAddedToImageList))
            {
                waitForImage.Set();
            }

        }

        /// <summary>
        /// Has no effect before the cassette wait has begun. Otherwise it marks the command
        /// cancelled and sets the event, so the thread in RunCommand resumes, unsubscribes and
        /// raises FinishedWaitingForCassette.
        /// </summary>
        internal void CancelWaitForCassette()
        {
            if (waitForCassette != null)
            {
                cancelled = true;
                waitForCassette.Set();
                theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CancelledWaitingForCassette));
            }
        }

        /// <summary>
        /// Like CancelWaitForCassette, but releases a SleepMs wait before its TheValue milliseconds
        /// have elapsed.
        /// </summary>
        internal void CancelSleepMs()
        {
            if (waitForSleep != null)
            {
                cancelled = true;
                waitForSleep.Set();
                theMeldatroCore.OnMeldatroCoreEventHandler(new MeldatroCoreEventArgs(MeldatroCoreEventArgs.EventTypes.CancelledSleepMs));
            }
        }



        public string TheCameraName;

        public string TheImageMessage;

        /// <summary>
        /// int.MinValue marks the value as unset, and ToString leaves it out.
        /// </summary>
        public int TheValue = int.MinValue;
        public MicroscopeCamera.CameraResolutions ACameraResolutions = MicroscopeCamera.CameraResolutions.Unknown;

        /// <summary>
        /// Appends only the fields that are set. For example, SleepMs with TheValue 500 adds "
        /// Command: SleepMs TheValue: 500" after the base text.
        /// </summary>
        public override string ToString()
        {
            string S = base.ToString();
            S += " Command: " + theProgramCommandType.ToString();
            if (TheValue > int.MinValue) S += " TheValue: " + TheValue;
            if (!string.IsNullOrEmpty(TheCameraName)) S += " TheCameraName: " + TheCameraName;
            if (!string.IsNullOrEmpty(TheImageMessage)) S += " TheImageMessage: " + TheImageMessage;
            if (cancelled) S += " cancelled: " + cancelled;
            return S;
        }


        /// <summary>
        /// Declaration order sets the underlying numbers, starting with SleepMs as 0, so inserting
        /// a member renumbers every member after it.
        /// </summary>
        public enum ProgramCommandTypes
        {
            SleepMs,
            SetCassetteZeroLoctaion,
            ConnectCamera,
            WaitForCassette,
            SetCameraZeroLoctaion,
            CaptureImage,
            SaveImageList,
            StartCameraStreaming,
            MicroscopeCameraClearImageList,
            StopCameraStreaming,
            FocusStack,
            ChangeMediaType,
            SaveImagesForStack,
        }

    }
}
