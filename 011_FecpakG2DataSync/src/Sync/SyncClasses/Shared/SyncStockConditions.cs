/*
 * Downloads the stock condition lookup list through the base class, keyed on StockConditionID;
 * nothing is uploaded.
 */
using System.Data.Entity;
using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncStockConditions : LabLiteSyncBase<StockConditionLookup>
    {
        #region Download Data

        public override void DownloadData()
        {
            DownloadData("Stock Conditions", "/api/OfflineDataSync/StockConditions", d => d.StockConditionID);
        }

        #endregion

        #region Upload Data

        public override void UploadData()
        {
            
        }
        #endregion

        

    }
}
