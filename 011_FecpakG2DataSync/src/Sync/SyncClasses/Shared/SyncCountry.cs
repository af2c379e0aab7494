/*
 * Downloads country records from the offline sync endpoint, keyed by Id.
 */
using FecpakG2DataSync.Entities.Shared;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncCountry : LabLiteSyncBase<Country>
	{
		public override void DownloadData()
		{
			DownloadData("Country", "/api/OfflineDataSync/Countries", d => d.Id);
		}

		/// <summary>
		/// Empty, so nothing is uploaded.
		/// </summary>
		public override void UploadData()
		{
		}
	}
}
