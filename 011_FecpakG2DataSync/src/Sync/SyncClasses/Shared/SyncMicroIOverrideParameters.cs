/*
 * Downloads Micro-I override settings through the shared sync base, keyed by Id; UploadData is
 * empty, so nothing is sent back.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Bases;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
    public class SyncMicroIOverrideParameters : SharedSyncBase<MicroIOverrideParameter>
    {
        public override void DownloadData()
        {
            DownloadData(@"Micro-I Override Settings", @"/api/OfflineDataSync/MicroIOverrideParameters", d => d.Id);
        }
    
        public override void UploadData()
        {
            
        }
    }
}
