/*
 * Two-way sync of paddock lookups keyed by PaddockID. Download reconciles the local table with the
 * server list; upload posts each paddock with an id at or below -10, then copies the server's
 * ClientId and PaddockID into it and repoints submissions from the old id.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using System.Linq;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncPaddockLookup : SyncBase<PaddockLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Paddocks");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/Paddocks"));
            List<PaddockLookup> newData = JsonConvert.DeserializeObject<List<PaddockLookup>>(data);
            ApplyInsertUpdateDelete(newData, d => d.PaddockID);
            RaiseMessage("Paddocks Downloaded");
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Paddocks");
            using (var context = CreateContext())
            {
                foreach (var paddock in ReturnData(context).Where(v => v.PaddockID <= -10).ToList())
                {
                    if (paddock != null)
                    {
                        var data = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/ClientDataSync/AddPaddock"), JsonConvert.SerializeObject(paddock));
                        var newPaddock = JsonConvert.DeserializeObject<PaddockLookup>(data);
                        // ClientId is taken from the response, so the local row matches the
                        // server's ClientId as well as its id.
                        paddock.ClientId = newPaddock.ClientId;
                        // Must run before PaddockID is overwritten, as it is given the old id.
                        ClientSyncData.Instance.UpdateSubmissionPaddockId(paddock.PaddockID, newPaddock.PaddockID, context);
                        paddock.PaddockID = newPaddock.PaddockID;
                        context.SaveChanges();
                    }
                }
            }
            RaiseMessage("Paddocks Uploaded");
        }
    }
}
