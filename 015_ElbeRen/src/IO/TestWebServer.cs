/*
 * Echoes the request's arguments back to the client, HTML-encoded, one per line, and also prints
 * them to the console. It overrides the GET handler of the base server.
 */
using System;
using System.Net;

namespace ElbeRen.IO
{
    public class TestWebServer : TinyWebServer
    {
        protected override void DoGet(string argument)
        {
            Console.WriteLine("Argument: " + argument);
            string [] arguments = UrlArgs(argument);
            SendOk();
            foreach (string arg in arguments)
            {
                // Encoding makes argument text show as literal text in the page instead of being
                // read as HTML markup.
                SendString(WebUtility.HtmlEncode(arg) + "<br> \r\n");
            }

            Console.WriteLine("Parameters:");
            foreach (string param in arguments)
            {
                Console.WriteLine(param);
            }

        }


    }
}
