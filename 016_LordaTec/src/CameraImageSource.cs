/*
 * Runs a console engine on its own STA thread and exposes that engine's active camera as an image
 * source. The constructor loads settings and prepares the thread. start launches the thread, where
 * ConsoleThread creates the console, subscribes to its events and runs it, then polls
 * CameraIsConnected until the camera reports in or the wait runs out. Commands such as the stream
 * commands and shutdown reach the engine as console events fired by sendCommand, and engine
 * WriteLine events are passed back to the registered message callback. The console field is filled
 * on the console thread and read from the caller's thread, so several members return early while
 * it is still null.
 */
using System;
using System.Threading;
using System.Drawing;

using Interfaces;

using ElbeRen;

using ImbadaConsole;
using ElbeRen.IO;
using ConsoleEventArgs = Interfaces.ConsoleEventArgs;
using FireWireDeviceLib;
using LumeneraEtherNetDeviceLib;

namespace LordaTec
{
    public class CameraImageSource : ImageSource
    {
        #region Constants & Enums
        private const string MESSAGE_ERROR_CAMERA_NOT_CONNECTING = "Camera Image Source not connecting.";

        /// <summary>
        /// Relative path, so it resolves against the process's current working directory rather
        /// than the assembly folder.
        /// </summary>
        private string settingsPath = @".\settings.xml";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Created only inside ConsoleThread on the console thread, so it stays null until start
        /// has launched that thread.
        /// </summary>
        private ImbadaConsole.ImbadaConsole tempConsole = null;

        /// <summary>
        /// Set through setMessageSendCallback and invoked for each WriteLine event from the
        /// console.
        /// </summary>
        private MessageSendCallback consoleMessageCallBack = null;
        private statusMessage streamingStatusCallback = null;

        private ThreadStart consoleThreadEntryPoint;
        private Thread consoleThread;

        private FireWireCameraDevice.CameraDeviceEventHandler aCameraDeviceEventHandler;
        #endregion

        public CameraImageSource()
        {
            // init runs first so the source is flagged as not indexed before the settings load and
            // thread setup in InitCamera; the camera itself does not connect until start.
            init();
            InitCamera();
        }

        #region Properties

        public bool CameraIsConnected
        {
            get
            {
                if (tempConsole == null)
                {
                    return false;
                }
                if (tempConsole.ImbadaController == null)
                {
                    return false;
                }

                // Connection is asked of the controller for the camera it currently treats as
                // active, looked up by name.
                return tempConsole.ImbadaController.isCameraConnected(tempConsole.ImbadaController.ActiveCameraName);
            }
        }

        // This event indicates an out-of-band event happened inside the engine.
        private void ConsoleEventHappened(object sender, ConsoleEventArgs e)
        {
            // Only WriteLine is forwarded to the callback; ReadLine and any other event type are
            // ignored here.
            switch (e.EventType)
            {
                case "WriteLine":
                    if (consoleMessageCallBack != null)
                    {
                        consoleMessageCallBack(e.EventMessage);
                    }
                    break;

                case "ReadLine":
                    break;

                default:
                    break;
            }
        }


        #endregion Properties

        private CameraDevice getCameraDevice()
        {
            return (CameraDevice)tempConsole.ImbadaController.getDevice(tempConsole.ImbadaController.ActiveCameraName);
        }

        #region Methods
        private void init()
        {
            // Live frames cannot be addressed by position, unlike the file-based source.
            IsImageSourceIndexed = false;
        }
        private void InitCamera()
        {
            // Settings are loaded before the console thread is prepared.
            ElbeRen.Settings.GetSettings(this.settingsPath);

            setupConsoleThread();
        }

        public void takeImage()
        {
            if (tempConsole == null)
            {
                return;
            }
            if (tempConsole.ImbadaController == null)
            {
                return;
            }

            // Requests a grab on the active camera; no image is returned from this call.
            tempConsole.ImbadaController.GrabImage(tempConsole.ImbadaController.ActiveCameraName);
        }


        /// <summary>
        /// Assumes the console is running, since the controller is dereferenced without the null
        /// checks used elsewhere.
        /// </summary>
        public void SetSubDirectory(string subDir)
        {
            ((CameraDevice)tempConsole.ImbadaController.getDevice(
                tempConsole.ImbadaController.ActiveCameraName)).SubDirectory = subDir;
        }

        public override Bitmap getImage()
        {
            Bitmap tempBitmap = null;
            if (tempConsole == null)
            {
                return null; 
            }
            if (tempConsole.ImbadaController == null)
            {
                return null;
            }

            // Only a Lumenera Ethernet device hands back a bitmap directly; for any other device a
            // grab is requested and null is returned, so the caller gets no frame from that call.
            if (tempConsole.ImbadaController.getDevice(tempConsole.ImbadaController.ActiveCameraName) is LumeneraEtherNetCameraDevice)
            {
                tempBitmap = ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).getCurrentBitmap();
            }
            else
            {
                tempConsole.ImbadaController.GrabImage(tempConsole.ImbadaController.ActiveCameraName);
                return null;
            }
            
            
            // padBitamp returns a new, larger bitmap; for example a 640x480 frame with 10 pixels
            // on every side becomes 660x500.
            if (padding)
            {
                return padBitamp(tempBitmap);
            }
            return tempBitmap;
        }

        public void start()
        {
            startConsoleThread();
        }

        public void stop()
        {
            stopConsoleThread();
        }

        private void setupConsoleThread()
        {
            this.consoleThreadEntryPoint = new ThreadStart(this.ConsoleThread);
            this.consoleThread = new Thread(this.consoleThreadEntryPoint);

            // The apartment state can only be set before Start, so it is done here while the
            // thread is unstarted; the read-back reports the case where the request was not
            // applied.
            this.consoleThread.SetApartmentState(ApartmentState.STA);
            if (this.consoleThread.GetApartmentState() != ApartmentState.STA)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Error,
                    "Could not set Thread ApartmentState to STA.");
            }
            this.consoleThread.Name = "Console";
        }
        private void startConsoleThread()
        {
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Status, 
                "Connecting camera image source.");
            // A Thread object cannot be started twice, so one that has run and stopped (for
            // example after stop) is replaced by a fresh one before Start.
            if (!this.consoleThread.IsAlive)
            {
                if (this.consoleThread.ThreadState == ThreadState.Stopped)
                {
                    setupConsoleThread();
                }
                this.consoleThread.Start();
            }

            // The wait lasts 200 ms plus one second per failed check; the counter passes 10 on the
            // eleventh failure, so the exception comes after about 11.2 seconds.
            int maxWaitcounter = 0;
            System.Threading.Thread.Sleep(200);
            // CameraIsConnected is also false while the console is still null, so this loop covers
            // the console thread's startup as well as the camera's.
            while (!CameraIsConnected)
            {
                maxWaitcounter++;
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Status, 
                    "Waiting for camera to connect.");
                System.Threading.Thread.Sleep(1000);

                if (maxWaitcounter > 10)
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Fatal, 
                        MESSAGE_ERROR_CAMERA_NOT_CONNECTING);
                    throw new ApplicationException(MESSAGE_ERROR_CAMERA_NOT_CONNECTING);
                }
            }

            // Once connected, a Lumenera device is set to save images, put the newest first,
            // create bitmaps and keep a buffer of 10; each setting looks the device up again by
            // name.
            if (tempConsole.ImbadaController.getDevice(tempConsole.ImbadaController.ActiveCameraName) is LumeneraEtherNetCameraDevice)
            {

                ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).SaveImagesToFile = true;
                ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).NewestImageFirst =true;
                ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).CreateBitamp = true;
                ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).StreaminImageBufferSize = 10;

            }

            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Normal, 
                "Camera image source connected.");
        }

        /// <summary>
        /// Has no effect when the active device is not a Lumenera Ethernet camera.
        /// </summary>
        public void saveImages(bool saveOn)
        {
            if (tempConsole.ImbadaController.getDevice(tempConsole.ImbadaController.ActiveCameraName) is LumeneraEtherNetCameraDevice)
            {

                ((LumeneraEtherNetCameraDevice)tempConsole.ImbadaController.getDevice(
                    tempConsole.ImbadaController.ActiveCameraName)).SaveImagesToFile = saveOn;
            }
        }

        public void StartStreaming()
        {
            // Delivered through sendCommand, the same path the shutdown command takes.
            sendCommand("startStream");
        }

        public void StopStreaming()
        {
            sendCommand("stopStream");
        }


        private void stopConsoleThread()
        {
            // The end command is sent first, then the handler is removed and the console stopped,
            // and Join waits for ConsoleThread to return so a later start can build a new thread.
            if (this.consoleThread.IsAlive)
            {
                sendCommand("end");
                if (tempConsole != null)
                {
                    // Removing with a new delegate instance works because delegates compare equal
                    // by target and method.
                    tempConsole.ConsoleEvent -= new ConsoleEventHandler(ConsoleEventHappened);
                    tempConsole.ClearConsoleEventHandler();
                    tempConsole.stopConsole();
                }
                this.consoleThread.Join();
            }
        }

        /// <summary>
        /// Body of the console thread; the thread ends when startConsole returns.
        /// </summary>
        private void ConsoleThread()
        {
            tempConsole = new ImbadaConsole.ImbadaConsole();
            // Subscribing before startConsole lets the earliest WriteLine events reach the
            // callback.
            tempConsole.ConsoleEvent += new ConsoleEventHandler(ConsoleEventHappened);
            
            tempConsole.startConsole();
        }

        public void RegisterForCameraEvent(CameraDeviceEventHandler aCameraDeviceEventHandler)
        {
            // The registration is skipped without notice while the console is null, so it needs to
            // come after start.
            if (tempConsole != null)
            {
                tempConsole.registerForCameraEvent(aCameraDeviceEventHandler);
            }
        }

        public void setMessageSendCallback(MessageSendCallback aConsoleMessageCallBack)
        {
            this.consoleMessageCallBack = aConsoleMessageCallBack;
        }

        public void sendCommand(string aCommand)
        {
            ConsoleEventArgs tempConsoleEventArgs = new ConsoleEventArgs();
            // The command text travels as a ReadLineReturn event fired on the console itself.
            tempConsoleEventArgs.EventType = "ReadLineReturn";
            tempConsoleEventArgs.EventMessage = aCommand;
            tempConsole.FireConsoleEvent(tempConsoleEventArgs);
        }
        #endregion Methods

    }
}
