/*
 * Download-only sync of ClientMicroIOverrideParameter rows from the OfflineDataSync endpoint,
 * reconciled into the local table by Id; uploads do nothing.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncClientMicroIOverrideParameters : SyncBase<ClientMicroIOverrideParameter>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Client MICRO-I Override Settings");
            // A failed request or bad JSON throws here, before the local table is touched, and the
            // completion message is not raised.
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/OfflineDataSync/ClientMicroIOverrideParameters"));
            List<ClientMicroIOverrideParameter> newData = JsonConvert.DeserializeObject<List<ClientMicroIOverrideParameter>>(data);
            ApplyInsertUpdateDelete(newData, d => d.Id);
            RaiseMessage("Client MICRO-I Override Settings Downloaded");
        }

        public override void UploadData()
        {
            //NoOp
        }
    }
}
