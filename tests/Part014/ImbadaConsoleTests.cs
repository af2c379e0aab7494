/*
 * Drives ImbadaConsole through its event protocol. The console raises ReadLine and the host
 * answers by firing ReadLineReturn with the typed text, while WriteLine events carry output. Run
 * scripts the typed lines and runs startConsole on its own thread, joined with a time limit. Once
 * the script runs out it answers "quit", so the console ends. Frames and file-camera settings come
 * from the Part006 ControllerTests helpers and go into a temporary directory for each test, which
 * Dispose removes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ElbeRen;
using Enterprise.Tests.Part006;
using Xunit;

namespace Enterprise.Tests.Part014
{
    /// <summary>
    /// The collection keeps these tests from running at the same time as others that touch the
    /// ElbeRen singletons.
    /// </summary>
    [Collection("ElbeRen singletons")]
    public class ImbadaConsoleTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test gets its own directory.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "Part014_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // A directory that was never created throws DirectoryNotFoundException, an
            // IOException, which is ignored here along with files still in use.
            try { Directory.Delete(directory, true); } catch (IOException) { }
        }

        /// <summary>
        /// Runs the console on its own thread: each ReadLine it raises is answered with the next
        /// typed line; every WriteLine is collected.
        /// </summary>
        private static List<string> Run(ImbadaConsole.ImbadaConsole console, params string[] typed)
        {
            Queue<string> input = new Queue<string>(typed);
            List<string> output = new List<string>();
            console.ConsoleEvent += (sender, e) =>
            {
                // WriteLine events arrive on the console thread, so adds are locked. Each ReadLine
                // is answered from inside its own handler, before the console's read returns.
                if (e.EventType == "WriteLine")
                    lock (output) output.Add(e.EventMessage);
                else if (e.EventType == "ReadLine")
                    console.FireConsoleEvent(new Interfaces.ConsoleEventArgs { EventType = "ReadLineReturn", EventMessage = input.Count > 0 ? input.Dequeue() : "quit" });
            };
            Thread thread = new Thread(console.startConsole);
            thread.Start();
            // The timed Join makes a console that never quits fail the test instead of blocking
            // the run.
            Assert.True(thread.Join(20000), "console did not quit");
            return output;
        }

        [Fact]
        public void TypedCommandsActOnTheController()
        {
            string imageDir = Path.Combine(directory, "images");
            string otherDir = Path.Combine(directory, "other");
            Directory.CreateDirectory(imageDir);
            Directory.CreateDirectory(otherDir);
            ControllerTests.WriteFrames(imageDir);
            ControllerTests.FileCameraSettings(directory, imageDir, false);

            ImbadaConsole.ImbadaConsole console = new ImbadaConsole.ImbadaConsole();
            ElbeRen.Interfaces.IController controller = console.ImbadaController;
            controller.setSoftCamDir(imageDir);
            // This index is what the "connect" prompt expects as its answer.
            string fileCameraIndex = controller.GetDeviceList().IndexOf(ControllerTests.FileCamera).ToString();

            // Each string is one typed line. The line after "connect" answers its device prompt,
            // and the line after "set SourceDir" answers its path prompt. "frobnicate" is not a
            // command.
            List<string> output = Run(console,
                "devices",
                "connect", fileCameraIndex,
                "TP",
                "StartStream", "StopStream",
                "set SourceDir", otherDir,
                "SourceDir",
                "frobnicate",
                "quit");

            Assert.Equal("Imbada has started...", output[0]);
            Assert.Contains(fileCameraIndex + " : " + ControllerTests.FileCamera, output);
            Assert.Contains("Choose one of the devices:", output);
            Assert.Contains("Enter new path for (SourceDir):", output);
            Assert.Contains("Unknown command (try help).", output);

            // The grab landed in the camera's slot; the bare parameter name shows the path set before.
            Image cameraImage = (Image)controller.DeviceImageTable[ControllerTests.FileCamera];
            // A non-null bitmap shows that TP grabbed a frame into the camera's slot in
            // DeviceImageTable.
            Assert.NotNull(cameraImage.BitmapImage);
            Assert.Contains("SourceDir: " + otherDir, output);
            // quit cleans up: the camera is disconnected.
            Assert.False(controller.isCameraConnected(ControllerTests.FileCamera));
        }

        [Fact]
        public void BadInputToConnectAndListIsRejected()
        {
            string imageDir = Path.Combine(directory, "images");
            Directory.CreateDirectory(imageDir);
            ControllerTests.FileCameraSettings(directory, imageDir, false);

            ImbadaConsole.ImbadaConsole console = new ImbadaConsole.ImbadaConsole();
            // Both "7" and "x" are rejected as device choices. "help" lists the commands, and once
            // the script ends Run answers "quit".
            List<string> output = Run(console, "connect", "7", "connect", "x", "help", "exit");

            // There is one error for each bad answer to connect.
            Assert.Equal(2, output.FindAll(l => l == "Error: not a valid input.").Count);
            Assert.Contains("9 : quit", output);
            Assert.False(console.ImbadaController.isCameraConnected(ControllerTests.FileCamera));
        }

        [Fact]
        public void StoppingWhileACommandIsAwaitedDoesNotRunThePreviousCommandAgain()
        {
            string imageDir = Path.Combine(directory, "images");
            Directory.CreateDirectory(imageDir);
            ControllerTests.FileCameraSettings(directory, imageDir, false);

            ImbadaConsole.ImbadaConsole console = new ImbadaConsole.ImbadaConsole();
            List<string> output = new List<string>();
            // This counts ReadLine events so the handler can tell the first read from the second.
            int reads = 0;
            // The host answers the first read with "help" and stops the console at the second.
            console.ConsoleEvent += (sender, e) =>
            {
                if (e.EventType == "WriteLine")
                    lock (output) output.Add(e.EventMessage);
                else if (e.EventType == "ReadLine" && ++reads == 1)
                    console.FireConsoleEvent(new Interfaces.ConsoleEventArgs { EventType = "ReadLineReturn", EventMessage = "help" });
                else if (e.EventType == "ReadLine")
                    console.stopConsole();
            };
            Thread thread = new Thread(console.startConsole);
            thread.Start();
            Assert.True(thread.Join(20000), "console did not stop");

            // This line appears exactly once, so "help" ran only once.
            Assert.Single(output.FindAll(l => l == "You whish  :P"));
        }
    }
}
