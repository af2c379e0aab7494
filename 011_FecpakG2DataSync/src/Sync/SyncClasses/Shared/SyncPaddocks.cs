/*
 * Keeps paddock lookups in step with the server. DownloadData pulls the paddock list through the
 * base class, keyed on PaddockID. UploadData posts each paddock with an id of -10 or lower and
 * switches it, and every sample that refers to it, to the id the server returns.
 */
using System;
using System.Data.Entity;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncPaddocks : LabLiteSyncBase<PaddockLookup>
    {
        #region Download Methods

        public override void DownloadData()
        {
            DownloadData("Paddocks", "/api/OfflineDataSync/Paddocks", d => d.PaddockID);
        }

        #endregion

        #region Upload Data

        public override void UploadData()
        {
            RaiseMessage("Uploading Paddocks");

            using (var context = CreateContext())
            {
                // Only paddocks with an id of -10 or lower are uploaded.
                var dataList = ReturnData(context).Where(v => v.PaddockID <= -10);

                var num_rows = dataList.Count();
                var currentRow = 1;

                foreach (var data in dataList.ToList())
                {
                    if (data != null)
                    {
                        RaiseSubStep(num_rows, currentRow++);
                        //Upload the data
                        var webClient = WebFactory.ReturnWebClient();
                        // The server replies with the stored paddock, and its PaddockID becomes
                        // the local id.
                        var newData = JsonConvert.DeserializeObject<PaddockLookup>(
                            webClient.UploadString(WebFactory.BuildUri("/api/OfflineDataSync/AddPaddock"),
                                JsonConvert.SerializeObject(data)));
                        // Samples are pointed at the new id before the paddock's own id changes,
                        // because the old id is still needed to find them.
                        SharedSyncData.Instance.UpdateSamplePaddockId(data.PaddockID, newData.PaddockID, context);
                        data.PaddockID = newData.PaddockID;

                        // Saving after each paddock keeps the ids already switched even if a later
                        // upload fails.
                        context.SaveChanges();


                    }
                }
            }

            RaiseSubStep(null, null);
            RaiseMessage("Paddocks Uploaded");
        }

        #endregion
    }
}
