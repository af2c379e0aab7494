/*
 * Upload-only sync that sends every stored error log to the server and deletes it locally;
 * downloads do nothing.
 */
using Newtonsoft.Json;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncErrorLog : SyncBase<ErrorLogSync>
    {
        public override void DownloadData()
        {
            //NoOp
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Error Logs");
            using (var context = CreateContext())
            {
                foreach (var errorLog in ReturnData(context).ToList())
                {
                    WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("api/ErrorLog/Log/"), JsonConvert.SerializeObject(errorLog));
                    // Each log is deleted and saved right after its post succeeds, so a failed
                    // post stops the loop with already-sent logs gone and the rest kept.
                    RemoveRecord(errorLog, context);
                    context.SaveChanges();
                }
            }
            RaiseMessage("Error Logs Uploaded");
        }
    }
}
