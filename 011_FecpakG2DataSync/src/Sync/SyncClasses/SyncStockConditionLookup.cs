/*
 * Download-only sync of stock condition lookups, reconciled into the local table by
 * StockConditionID; uploads do nothing. The class is internal, unlike the other sync classes here.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using Newtonsoft.Json;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    internal class SyncStockConditionLookup : SyncBase<StockConditionLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Stock Conditions");
            // An empty server list removes every local row whose StockConditionID is above zero.
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/StockConditions"));
            List<StockConditionLookup> newData = JsonConvert.DeserializeObject<List<StockConditionLookup>>(data);
            ApplyInsertUpdateDelete(newData, d => d.StockConditionID);
            RaiseMessage("Stock Conditions Downloaded");
        }

        public override void UploadData()
        {
            //NoOp
        }
    }
}
