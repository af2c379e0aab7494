/*
 * Static entry points that ask the markup API for the next piece of work and open a modal
 * MarkupWindow for it. The work is a locked sample for markup, the next training test, or a sample
 * to audit for the agent in AuditAgentId. Each call uses its own WebClient for an async string
 * download. The matching handler unhooks itself, shows a message when nothing is available,
 * otherwise opens the window, and finally disposes the client. AuditAgentId must be set before an
 * audit request.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Windows;
using NorvoVio.Models;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Shared;

namespace MarkupWindowLibrary.Markup
{
    public static class SampleMarkupManager
    {
        /// <summary>
        /// Raised with a null sender after an audit window opened by this class has closed.
        /// </summary>
        public static event EventHandler AuditClosed;

        /// <summary>
        /// These are shared application-wide because the class is static. AuditAgentId gates audit
        /// requests. CurrentAuditId holds the last audit lock received and is null when none was
        /// available.
        /// </summary>
        public static int? AuditAgentId, CurrentAuditId;

        public static void AutoRetrieveSampleMarkup(object parameter = null)
        {
            WebClient wcSampleLock = WebFactory.ReturnWebClient();
            wcSampleLock.DownloadStringCompleted += sampleLock_wc_DownloadStringCompleted;

            Uri uri = WebFactory.BuildUri("api/markup/retrievesamplelock/");
            // The optional parameter travels as the async user state and is passed unchanged to
            // the MarkupWindow constructor.
            wcSampleLock.DownloadStringAsync(uri, parameter);
        }

        private static void sampleLock_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient web = (WebClient)sender;

            web.DownloadStringCompleted -= sampleLock_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                int sampleId = JsonConvert.DeserializeObject<int>(e.Result);

                // The server answers -1 when no sample is free for markup.
                if (sampleId == -1)
                    MessageBox.Show("There are currently no samples available for markup.");

                else
                {
                    MarkupWindow mw = new MarkupWindow(sampleId, false, false, e.UserState);
                    // ShowDialog blocks until the window closes, and the client is disposed after
                    // that.
                    mw.ShowDialog();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }

        public static void GetNextTrainingTest()
        {
            WebClient wcSampleLock = WebFactory.ReturnWebClient();
            wcSampleLock.DownloadStringCompleted += trainingSample_wc_DownloadStringCompleted;

            Uri uri = WebFactory.BuildUri("api/markuptraining/getNextTrainingSample/");
            wcSampleLock.DownloadStringAsync(uri);
        }

        private static void trainingSample_wc_DownloadStringCompleted(
            object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient web = (WebClient)sender;

            web.DownloadStringCompleted -= trainingSample_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                // A bare "0" response means no tests remain. Any other response is deserialized as
                // a training sample.
                if (string.Equals(e.Result, "0"))
                {
                    MessageBox.Show(
                        "            Congratulations" +
                        Environment.NewLine +
                        "You have completed all tests");
                    // This return skips web.Dispose, unlike the other paths.
                    return;
                }

                else
                {
                    var result = JsonConvert.DeserializeObject<CyneRex.Models.TrainingSample>(
                        e.Result);
                    MarkupWindow mw = new MarkupWindow(result, false);
                    mw.ShowDialog();
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }

        public static void AutoRetrieveSampleAuditMarkup()
        {
            // Without a selected agent, no request is made.
            if (!AuditAgentId.HasValue)
                return;

            WebClient wcAuditLock = WebFactory.ReturnWebClient();
            wcAuditLock.DownloadStringCompleted += auditLock_wc_DownloadStringCompleted;

            Uri uri = WebFactory.BuildUri(
                string.Format("api/markupaudit/RetrieveAuditLock/?agentid={0}", AuditAgentId));
            wcAuditLock.DownloadStringAsync(uri);
        }

        private static void auditLock_wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient web = (WebClient)sender;

            web.DownloadStringCompleted -= auditLock_wc_DownloadStringCompleted;

            if (e.Error == null)
            {
                AuditDetail ad = JsonConvert.DeserializeObject<AuditDetail>(e.Result);

                // An AuditId of -1 means there is nothing to audit for this agent. CurrentAuditId
                // is cleared so it does not keep an earlier audit.
                if (ad.AuditId == -1)
                {
                    CurrentAuditId = null;
                    MessageBox.Show("There are currently no samples available for audit for the selected agent.");
                }
                else
                {
                    CurrentAuditId = ad.AuditId;
                    MarkupWindow mw = new MarkupWindow(ad.SampleId, false, true);

                    mw.ShowDialog();

                    // This fires only after the modal audit window returns, and only when one was
                    // opened.
                    if (AuditClosed != null)
                        AuditClosed(null, System.EventArgs.Empty);
                }
            }
            else
                WebErrorHelper.ProcessWebError(e.Error);

            web.Dispose();
        }
    }
}
