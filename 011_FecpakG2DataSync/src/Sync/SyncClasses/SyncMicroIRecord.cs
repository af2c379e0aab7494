/*
 * Upload-only sync that posts each usage record with Id at or below -10, wrapped with this
 * machine's name, and deletes it locally once posted; downloads do nothing.
 */
using System;
using System.Linq;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncMicroIRecord : SyncBase<MicroIRecord>
    {
        public override void DownloadData()
        {
            //NoOp
        }

        public override void UploadData()
        {
            RaiseMessage("Recording MICRO-I Usage");
            using (var context = CreateContext())
            {
                foreach (var microIRecord in ReturnData(context).Where(v => v.Id <= -10).ToList())
                {
                    var extendedMicroIRecord = new MicroIRecordExtended(microIRecord, Environment.MachineName);
                    WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("api/ICD/SaveMicroIUsage/"), "POST", JsonConvert.SerializeObject(extendedMicroIRecord));
                    // The delete is saved per record, so if a later post throws, records already
                    // sent are not sent again.
                    RemoveRecord(microIRecord, context);
                    context.SaveChanges();
                }
            }
            RaiseMessage("MICRO-I Usage Recorded");
        }
    }
}
