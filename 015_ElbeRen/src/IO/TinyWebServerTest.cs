/*
 * Console entry point that configures a TestWebServer, starts it with Run, and keeps it running
 * until Enter is pressed. It then stops the server and closes the MessageHandler singleton.
 */
using System;

namespace ElbeRen.IO
{
    public class TinyWebServerTest
    {
        static TestWebServer testWebServer;

        static void Main(string[] args)
        {
            testWebServer = new TestWebServer
            {
                Port = 888,
                WebRootPath = @"./",
                Templates = @"E:\src\DotNet\WebServer\html",
                DefaultPage = "default.html"
            };

            testWebServer.Run();
            Console.WriteLine("Webserver started on port " + testWebServer.Port);
            // Blocks the main thread until a line is entered, which keeps the server running.
            Console.ReadLine();

            testWebServer.Stop();
            Console.WriteLine("Webserver stopped");

            MessageHandler.Instance.Close();
        }
   
    }
}
