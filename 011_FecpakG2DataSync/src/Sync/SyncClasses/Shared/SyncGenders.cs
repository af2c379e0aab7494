/*
 * Downloads gender records from the offline sync endpoint, keyed by Id.
 */
using FecpakG2DataSync.Entities.Shared;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncGenders : LabLiteSyncBase<Gender>
	{
		public override void DownloadData()
		{
			DownloadData("Genders", "/api/OfflineDataSync/Genders", d => d.Id);
		}

		/// <summary>
		/// Empty, so nothing is uploaded.
		/// </summary>
		public override void UploadData()
		{
		}
	}
}
