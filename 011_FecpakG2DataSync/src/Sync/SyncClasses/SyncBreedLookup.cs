/*
 * Syncs breeds both ways: download fetches the server list and applies it keyed on BreedId, while
 * upload posts locally created breeds one at a time and adopts the id the server returns.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncBreedLookup : SyncBase<BreedLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Breeds");
            string jsonText = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/Breeds"));

            List<BreedLookup> data = JsonConvert.DeserializeObject<List<BreedLookup>>(jsonText);

            ApplyInsertUpdateDelete(data, d => d.BreedId);
            RaiseMessage("Breeds Downloaded");
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Breeds");
            using (var ctx = CreateContext())
            {
                // Locally created breeds are those with BreedId at or below -10, so -10 and -12
                // are sent but -9 and 5 are not; ToList loads them before any id changes inside
                // the loop.
                foreach (var item in ReturnData(ctx).Where(v => v.BreedId <= -10).ToList())
                {
                    string jsonString = JsonConvert.SerializeObject(item);
                    string jsonResult = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/ClientDataSync/AddBreed"), jsonString);
                    BreedLookup b = JsonConvert.DeserializeObject<BreedLookup>(jsonResult);

                    // Submissions are re-pointed first, while item.BreedId still holds the old
                    // local id.
                    ClientSyncData.Instance.UpdateSubmissionBreedId(item.BreedId, b.BreedId, ctx);
                    
                    item.BreedId = b.BreedId;
                    // Saving after each breed keeps the breeds already uploaded renumbered if a
                    // later upload throws.
                    ctx.SaveChanges();
                }
            }
            RaiseMessage("Breeds Uploaded");
        }
    }
}
