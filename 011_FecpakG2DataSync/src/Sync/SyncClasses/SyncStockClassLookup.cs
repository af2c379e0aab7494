/*
 * Download-only sync of stock class lookups, reconciled into the local table by StockClassId;
 * uploads do nothing.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncStockClassLookup : SyncBase<StockClassLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Stock Classes");
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/StockClasses"));
            List<StockClassLookup> newData = JsonConvert.DeserializeObject<List<StockClassLookup>>(data);
            // Downloaded rows whose StockClassId matches a local row update it in place rather
            // than being added again.
            ApplyInsertUpdateDelete(newData, d => d.StockClassId);
            RaiseMessage("Stock Classes Downloaded");
        }

        public override void UploadData()
        {
            //NoOp
        }
    }
}
