/*
 * Downloads client manager staff records from the offline sync endpoint, keyed by Id.
 */
using FecpakG2DataSync.Entities.Shared;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncClientManagerStaff : LabLiteSyncBase<ClientManagerStaff>
	{
		public override void DownloadData()
		{
			DownloadData("Client Manager Staff", "/api/OfflineDataSync/ClientManagerStaff", d => d.Id);
		}

		/// <summary>
		/// Empty, so nothing is uploaded.
		/// </summary>
		public override void UploadData()
		{
		}
	}
}
