/*
 * Two-way sync of mob lookups keyed by MobId. Download reconciles the local table with the server
 * list; upload posts each mob with an id at or below -10 and adopts the id the server returns.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using System.Linq;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncMobLookup : SyncBase<MobLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Mobs");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/Mobs"));
            List<MobLookup> newData = JsonConvert.DeserializeObject<List<MobLookup>>(data);
            ApplyInsertUpdateDelete(newData, d => d.MobId);
            RaiseMessage("Mobs Downloaded");
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Mobs");
            using (var context = CreateContext())
            {
                foreach (var mob in ReturnData(context).Where(v => v.MobId <= -10).ToList())
                {
                    var data = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/ClientDataSync/AddMob"), JsonConvert.SerializeObject(mob));
                    var newMob = JsonConvert.DeserializeObject<MobLookup>(data);
                    // Individuals and submissions pointing at the old local id are moved to the
                    // new one before the mob's id changes, and all three changes are saved
                    // together for each mob.
                    ClientSyncData.Instance.UpdateIndividualMobId(mob.MobId, newMob.MobId, context);
                    ClientSyncData.Instance.UpdateSubmissionMobId(mob.MobId, newMob.MobId, context);
                    mob.MobId = newMob.MobId;
                    context.SaveChanges();
                }
            }
            RaiseMessage("Mobs Uploaded");
        }
    }
}
