/*
 * Downloads animal type sample type records from the offline sync endpoint, keyed by Id.
 */
using FecpakG2DataSync.Entities.Shared;
using System;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncAnimalTypeSampleType : LabLiteSyncBase<AnimalTypeSampleType>
	{
		public override void DownloadData()
		{
			DownloadData("Animal Type Sample Type", "/api/OfflineDataSync/AnimalTypeSampleTypes", d => d.Id);
		}

		/// <summary>
		/// Empty, so this type is only ever downloaded.
		/// </summary>
		public override void UploadData()
		{
		}
	}
}
