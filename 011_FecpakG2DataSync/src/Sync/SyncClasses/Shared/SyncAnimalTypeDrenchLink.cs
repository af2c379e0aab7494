/*
 * Downloads animal type drench links from the offline sync API through the LabLite sync base,
 * keyed by Id.
 */
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Bases;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncAnimalTypeDrenchLink : LabLiteSyncBase<AnimalTypeDrenchLink>
    {
        public override void DownloadData()
        {
            DownloadData(@"Animal Type Drench Links", @"/api/OfflineDataSync/AnimalTypeDrenchLinks", d => d.Id);
        }

        /// <summary>
        /// Empty, so these links are never uploaded.
        /// </summary>
        public override void UploadData()
        {
            
        }
    }
}
