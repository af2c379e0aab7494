/*
 * Download-only sync that reconciles the local ClientIcdParameter table with the server's list,
 * keyed by Id, through SyncBase; uploads do nothing.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncClientIcdParameters : SyncBase<ClientIcdParameter>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading MICRO-I Settings");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/ClientIcdParameter"));
            List<ClientIcdParameter> newData = JsonConvert.DeserializeObject<List<ClientIcdParameter>>(data);
            // Local rows whose Id is null or not above zero survive even when missing from the
            // download.
            ApplyInsertUpdateDelete(newData, d => d.Id);
            RaiseMessage("MICRO-I Settings Downloaded");
        }

        public override void UploadData()
        {
            //NoOp
        }
    }
}
