/*
 * Uploads locally stored error logs one at a time, deleting each from the local database once it
 * has been posted; nothing is downloaded.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.EntityFramework;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;
using System.Data.Entity;
using System.Linq;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncErrorLogLabLite : LabLiteSyncBase<ErrorLogSync>
	{
		public override void DownloadData()
		{

		}

		public override void UploadData()
		{
			RaiseMessage("Uploading Error Logs");
			using (var db = CreateContext())
			{
				var items = ReturnData(db);
				int total = items.Count;
				// Starts at 1, so each sub-step reports the item being sent, e.g. (3, 1) for the
				// first of three.
				int done = 1;
				// Iterates a copy so records can be removed inside the loop.
				foreach (var item in items.ToList())
				{
					RaiseSubStep(total, done++);
					WebFactory.ReturnWebClient().UploadString(WebFactory.BuildUri("api/ErrorLog/Log/"), JsonConvert.SerializeObject(item));
					RemoveRecord(item, db);
					// Saved per item, so logs sent before a failure stay deleted.
					db.SaveChanges();
				}
			}

			RaiseSubStep(null, null);
			RaiseMessage("Error Logs Uploaded");
		}
	}
}
