/*
 * Downloads the client's properties as a JSON list from the ClientDataSync endpoint and hands them
 * to ApplyInsertUpdateDelete; UploadData is empty, so nothing is sent.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncPropertyLookup : SyncBase<PropertyLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Properties");
            var client = WebFactory.ReturnWebClient();
            string jsonText = client.DownloadString(WebFactory.BuildUri("/api/ClientDataSync/ClientProperties"));

            var data = JsonConvert.DeserializeObject<List<PropertyLookup>>(jsonText);

            // PropertyID is the key selector passed for matching downloaded entries against local
            // ones.
            ApplyInsertUpdateDelete(data, d => d.PropertyID);

            RaiseMessage("Properties Downloaded");
        }

        public override void UploadData() { }
    }
}
