/*
 * Sends MicroIRecord rows whose Id is -10 or lower to the web API as JSON, adding the local
 * machine name to each record. Each row is removed and saved right after its post, so a failure
 * partway leaves only the records not yet sent. Nothing is downloaded.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System.Linq;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncMicroIRecordLabLite : LabLiteSyncBase<MicroIRecord>
    {
        #region Download Data

        public override void DownloadData()
        {
            
        }

        #endregion


        #region Upload Data

        public override void UploadData()
        {
            RaiseMessage("Recording MICRO-I Usage");

            using (var context = CreateContext())
            {
                var records = ReturnData(context).Where(v => v.Id <= -10).ToList();

                foreach (var record in records)
                {
                    var localMachineName = System.Environment.MachineName;
                    // The record is wrapped together with this computer's name before it is
                    // serialised.
                    var extendedRecord = new MicroIRecordExtended(record, localMachineName);

                    var wc = WebFactory.ReturnWebClient();
                    wc.UploadString(WebFactory.BuildUri("api/ICD/SaveMicroIUsage/"), "POST", JsonConvert.SerializeObject(extendedRecord));


                    RemoveRecord(record, context);
                    context.SaveChanges();
                }
            }

            RaiseMessage("MICRO-I Usage Recorded");
        }
        #endregion
    }
}
