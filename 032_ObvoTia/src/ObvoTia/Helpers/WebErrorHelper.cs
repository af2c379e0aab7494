using System;
using System.IO;
using System.Net;
using System.Text;
using System.Windows;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Formats the error of a failed web call and shows it to the user.
    /// </summary>
    public static class WebErrorHelper
    {
        public static void ProcessWebError(Exception error)
        {
            if (error == null)
            {
                return;
            }
            MessageBox.Show(FormatWebError(error), "Web Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// The exception's message; for an HTTP error reply also its status and the body the
        /// server sent.
        /// </summary>
        public static string FormatWebError(Exception error)
        {
            var text = new StringBuilder(error.Message);
            var webError = error as WebException ?? error.InnerException as WebException;
            var response = webError?.Response as HttpWebResponse;
            if (response != null)
            {
                text.AppendLine();
                text.AppendFormat("{0} ({1})", (int)response.StatusCode, response.StatusDescription);
                try
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        var body = reader.ReadToEnd();
                        if (!string.IsNullOrWhiteSpace(body))
                        {
                            text.AppendLine();
                            text.Append(body);
                        }
                    }
                }
                catch (Exception)
                {
                    // The body may already have been read; the status line is enough then.
                }
            }
            return text.ToString();
        }
    }
}
