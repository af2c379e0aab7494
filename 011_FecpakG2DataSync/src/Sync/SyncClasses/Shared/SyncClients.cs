/*
 * Synchronises client records with the server. Download goes through the base DownloadData. Upload
 * posts each locally created client and replaces every listed local reference to its temporary Id
 * with the Id the server returns.
 */
using System;
using System.Data.Entity;
using System.Linq;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Bases;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncClients : LabLiteSyncBase<ClientSync>
    {
        public override void DownloadData()
        {
            DownloadData("Client Info", @"/api/OfflineDataSync/Clients", d => d.Id);
        }

        public override void UploadData()
        {
            RaiseMessage("Uploading Clients");

            using (var context = CreateContext())
            {
                // Only rows with an Id of -10 or lower are sent.
                var newData = ReturnData(context).Where(v => v.Id <= -10).ToList();
                var subsCount = newData.Count();
                var subsStep = 1;
                foreach (var item in newData)
                {
                    // Progress is reported as step 1 to n of n; the later call with nulls clears
                    // it.
                    RaiseSubStep(subsCount, subsStep++);

                    var uri = WebFactory.BuildUri(@"/api/OfflineDataSync/AddClientAsync");

                    var web = WebFactory.ReturnWebClient();
                    var result = web.UploadString(uri, JsonConvert.SerializeObject(item));

                    var newItem = JsonConvert.DeserializeObject<ClientSync>(result);
                    // For example, if local client -12 comes back with Id 345, each listed table's
                    // reference to -12 is changed to 345 before the client row itself. Changes are
                    // saved after each client, so earlier uploads stay recorded if a later one
                    // fails. A null reply skips that client.
                    if (newItem != null)
                    {
                        SharedSyncData.Instance.UpdateSubmissionClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateBreedClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateMobClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateDrenchClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateIndividualClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdatePaddockClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateClientCompanyClientId(item.Id, newItem.Id, context);
                        SharedSyncData.Instance.UpdateClientCompanyRepClientId(item.Id, newItem.Id, context);


                        item.Id = newItem.Id;
                        context.SaveChanges();
                    }
                }
            }

            RaiseSubStep(null, null);
            RaiseMessage(@"Clients Uploaded");
        }
    }
}
