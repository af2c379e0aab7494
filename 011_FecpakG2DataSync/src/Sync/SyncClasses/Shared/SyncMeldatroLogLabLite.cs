/*
 * Uploads MeldatroLog rows whose Id is -10 or lower as plain text to the web API, one request per
 * log, and then removes each uploaded row. A log body longer than 5 MiB plus the notice's length
 * is cut to that size, and its last bytes are overwritten with a UTF-8 truncation notice. Nothing
 * is downloaded.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using System.Linq;
using System.Text;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncMeldatroLogLabLite : LabLiteSyncBase<MeldatroLog>
    {
        #region Download Data

        public override void DownloadData()
        {
            
        }

        #endregion


        #region Upload Data

        public override void UploadData()
        {
            RaiseMessage("Uploading Log Files");

            using (var context = CreateContext())
            {
                // Only rows with an Id of -10 or lower are uploaded.
                var logList = ReturnData(context).Where(v => v.Id <= -10);

                var num_logs = logList.Count();
                var currentLog = 1;

                foreach (var log in logList.ToList())
                {
                    // Progress counts from 1, so the first log is reported as 1 of the total.
                    RaiseSubStep(num_logs, currentLog++);

                    var webClient = WebFactory.ReturnWebClient();
                    webClient.Headers["Content-Type"] = "text/plain";
                    byte[] logData;
                    var logLength = 5*1024*1024;
                    // The notice reports the original length, so the server can see how much of
                    // the log was dropped.
                    var truncateStatement = string.Format("{0}{0}--------------------------------{0}Log file truncated to {1}B from {2}B",
                        System.Environment.NewLine, logLength, log.LogData.Length);
                    var truncateBytes = new UTF8Encoding().GetBytes(truncateStatement);
                    // Logs up to 5,242,880 bytes plus the notice length are sent unchanged. Longer
                    // logs keep their first 5,242,880 bytes and end with the notice.
                    if (log.LogData.Length > logLength + truncateBytes.Length)
                    {
                        logData = log.LogData.Take(logLength + truncateBytes.Length).ToArray();
                        for (int i = logLength; i < logData.Length; i++)
                        {
                            var pos = i - logLength;
                            logData[i] = truncateBytes[pos];
                        }
                    }
                    else
                    {
                        logData = log.LogData;
                    }

                    var result = webClient.UploadData(WebFactory.BuildUri("api/ICD/LogICDCaptureLog/?sampleId=" + log.SampleId + "&aborted=" + log.Aborted), "POST", logData);

                    // Each log is removed and saved right after its upload, so logs already sent
                    // are not uploaded again if a later one fails.
                    RemoveRecord(log, context);
                    context.SaveChanges();
                }
            }

            RaiseSubStep(null, null);
            RaiseMessage("Log Files Uploaded");
        }

        #endregion

    }
}
