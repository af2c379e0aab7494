/*
 * Two-way sync of drench lookups. Download reconciles the local table with the server list keyed
 * by DrenchId; upload posts each row whose DrenchId is at or below -10, takes the server's id from
 * the response and rewrites submissions that referenced the old id. Each row is saved as soon as
 * it is renumbered.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using System.Linq;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncDrenchLookup : SyncBase<DrenchLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Drenches");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/Drench"));
            List<DrenchLookup> newData = JsonConvert.DeserializeObject<List<DrenchLookup>>(data);
            ApplyInsertUpdateDelete(newData, d => d.DrenchId);
            RaiseMessage("Drenches Downloaded");
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Drenches");
            using (var context = CreateContext())
            {
                foreach (var drench in ReturnData(context).Where(v => v.DrenchId <= -10).ToList())
                {
                    var data = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/ClientDataSync/AddDrench"), JsonConvert.SerializeObject(drench));
                    var newDrench = JsonConvert.DeserializeObject<DrenchLookup>(data);
                    // Submissions are updated before the drench's own id changes, while the old id
                    // is still at hand; both changes go out in one SaveChanges.
                    ClientSyncData.Instance.UpdateSubmissionDrenchId(drench.DrenchId, newDrench.DrenchId, context);
                    drench.DrenchId = newDrench.DrenchId;
                    context.SaveChanges();
                }
            }
            RaiseMessage("Drenches Uploaded");
        }
    }
}
