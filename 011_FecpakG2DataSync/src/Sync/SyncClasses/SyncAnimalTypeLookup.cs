/*
 * Downloads animal types as a JSON list from the ClientDataSync endpoint and passes them to
 * ApplyInsertUpdateDelete with AnimalTypeId as the key, raising a status message before and after;
 * UploadData is empty, so nothing is sent.
 */
using System.Collections.Generic;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncAnimalTypeLookup : SyncBase<AnimalTypeLookup>
    {
        public override void DownloadData()
        {
            RaiseMessage("Downloading Animal Types");
            string jsonText = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri("/api/ClientDataSync/animaltypes"));

            List<AnimalTypeLookup> data = JsonConvert.DeserializeObject<List<AnimalTypeLookup>>(jsonText);

            ApplyInsertUpdateDelete(data, d => d.AnimalTypeId);
            RaiseMessage("Animal Types Downloaded");
        }

        public override void UploadData()
        {

        }
    }
}
