/*
 * Download-only sync of label lookups, reconciled into the local table by LabelId; uploads do
 * nothing.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncLabelLookup: SyncBase<LabelLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Labels");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/labels"));
            List<LabelLookup> newData = JsonConvert.DeserializeObject<List<LabelLookup>>(data);
            // Local labels with LabelId null or not above zero are never removed by this
            // reconciliation.
            ApplyInsertUpdateDelete(newData, d => d.LabelId);
            RaiseMessage("Labels Downloaded");
        }

        public override void UploadData()
        {
            //NoOp
        }
    }
}
