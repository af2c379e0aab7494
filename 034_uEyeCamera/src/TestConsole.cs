/*
 * Drives a uEye camera from the console to check that connecting, exposure, grabbing and binning
 * changes work. It creates the singleton message handler, subscribes InstanceOnMessageEvents to
 * its events, and then reports every step through RaiseMessage. It lists the attached cameras,
 * connects, sets a 10 ms exposure, and grabs three batches of ten images: at full resolution, with
 * 4x binning in both directions, and with binning disabled. Each grabbed image is described in a
 * log message. The camera is disconnected and the handler closed only after Enter is pressed.
 */
using System;
using ElbeRen;
using uEye.Defines;

namespace uEyeCamera
{
    public class TestConsole
    {
        private static void Main(string[] args)
        {
            // setup trace
            Console.WriteLine("TestConsole started.");

            // setup message loging
            // The handler redirects the console to itself when it is created, so it is created
            // before the console is set back to the standard output.
            MessageHandler messageHandler = MessageHandler.Instance;
            MessageHandler.ResetConsolOutput();
            MessageHandler.Instance.MessageEvents += InstanceOnMessageEvents;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "MessageHandler started.");

            // find all cameras
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "Listing all uEye cameras.");
            uEyeCamera.ShowAttachedCameras();

            // connect to the first free camera
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "Connecting to the first free camera.");
            uEyeCamera camera = new uEyeCamera();
            camera.Connect();
            System.Threading.Thread.Sleep(1000);

            camera.SetExposureTimeMs(10.0);

            // grab 10 images at full resolution
            for (int n = 0; n < 10; n++)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "Grabbing image.");
                // The using block disposes each image right after its description is logged, so
                // the thirty grabs never hold more than one image at a time.
                using (var image = camera.GrabImage())
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information,
                        "Grabbed image: " + image.ToNiceString());
                }
            }

            // binning 4x
            camera.ChangeResolutionByBinning(BinningMode.Vertical4X | BinningMode.Horizontal4X);

            // grab another 10 images with lower resolution
            for (int n = 0; n < 10; n++)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "Grabbing image.");
                using (var image = camera.GrabImage())
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information,
                        "Grabbed image: " + image.ToNiceString());
                }
            }


            // restore full resolution
            camera.ChangeResolutionByBinning(BinningMode.Disable);
            for (int n = 0; n < 10; n++)
            {
                MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information, "Grabbing image.");
                using (var image = camera.GrabImage())
                {
                    MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Information,
                        "Grabbed image: " + image.ToNiceString());
                }

            }

            // Waits for Enter with the camera still connected, so the logged output can be read
            // before disconnecting.
            Console.ReadLine();

            camera.Disconnect();

            // close trace
            MessageHandler.Instance.Close();
        }

        /// <summary>
        /// Prints each raised message through args.ToString() to the console, which was set back to
        /// standard output at startup.
        /// </summary>
        private static void InstanceOnMessageEvents(object sender, MessageEventsArgs args)
        {
            Console.WriteLine(args.ToString());
        }
    }
}
