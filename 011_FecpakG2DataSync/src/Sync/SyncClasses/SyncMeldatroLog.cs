/*
 * Upload-only sync that posts each stored log with Id at or below -10 as raw bytes to the
 * capture-log endpoint, tagged with its sample id and aborted flag in the query string. Oversized
 * logs are cut down and end with a note giving the limit and the original size. A log is deleted
 * locally only after its post succeeds.
 */
using System;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncMeldatroLog : SyncBase<MeldatroLog>
    {
        public override void DownloadData()
        {
            //NoOp
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Log Files");
            using (var context = CreateContext())
            {
                foreach (var log in ReturnData(context).Where(v => v.Id <= -10).ToList())
                {
                    var client = WebFactory.ReturnWebClient();
                    client.Headers["Content-Type"] = "text/plain";
                    byte[] bytes;
                    var maxSize = 5 * 1024 * 1024;
                    var truncateMessage = $"{Environment.NewLine}{Environment.NewLine}--------------------------------{Environment.NewLine}Log file truncated to {maxSize}B from {log.LogData.Length}B";
                    var truncateBytes = new System.Text.UTF8Encoding().GetBytes(truncateMessage);
                    // Logs longer than maxSize plus the note are cut to exactly that length, and
                    // the note overwrites the bytes from maxSize on; e.g. a 6 MiB log becomes 5
                    // MiB of data followed by the note. A log no longer than that limit is sent
                    // whole.
                    if (log.LogData.Length > maxSize + truncateBytes.Length)
                    {
                        bytes = log.LogData.Take(maxSize + truncateBytes.Length).ToArray();
                        for (var i = maxSize; i < bytes.Length; i++)
                        {
                            var j = i - maxSize;
                            bytes[i] = truncateBytes[j];
                        }
                    }
                    else
                    {
                        bytes = log.LogData;
                    }
                    // A failed upload skips to the next log and keeps this one, so it is retried
                    // at the next sync.
                    try
                    {
                        client.UploadData(WebFactory.BuildUri("api/ICD/LogICDCaptureLog/?sampleId=" + log.SampleId.ToString() + "&aborted=" + log.Aborted.ToString()), "POST", bytes);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    RemoveRecord(log, context);
                    context.SaveChanges();
                }
            }
            RaiseMessage("Log Files Uploaded");
        }
    }
}
