/*
 * Two-way sync of individual lookups keyed by IndividualId. Download reconciles the local table
 * with the server list; upload posts each row with an id at or below -10, adopts the id the server
 * returns and rewrites submission references from the old id to the new one, saving per row.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using System.Linq;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncIndividualLookup : SyncBase<IndividualLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Individuals");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/Individuals"));
            List<IndividualLookup> newData = JsonConvert.DeserializeObject<List<IndividualLookup>>(data);
            ApplyInsertUpdateDelete(newData, d => d.IndividualId);
            RaiseMessage("Individuals Downloaded");
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Individuals");
            using (var context = CreateContext())
            {
                // ToList fixes the set of rows before any id changes, so a renumbered row is not
                // revisited.
                foreach (var individual in ReturnData(context).Where(v => v.IndividualId <= -10).ToList())
                {
                    var data = WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("/api/ClientDataSync/AddIndividual"), JsonConvert.SerializeObject(individual));
                    var newIndividual = JsonConvert.DeserializeObject<IndividualLookup>(data);
                    // Runs before the id is replaced, since it is given the old id.
                    ClientSyncData.Instance.UpdateSubmissionIndividualId(individual.IndividualId, newIndividual.IndividualId, context);
                    individual.IndividualId = newIndividual.IndividualId;
                    context.SaveChanges();
                }
            }
            RaiseMessage("Individuals Uploaded");
        }
    }
}
