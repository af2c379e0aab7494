/*
 * Staff authentication sync whose behaviour comes entirely from AuthSyncBase.
 */
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace FecpakG2DataSync.Sync.SyncClasses.Shared
{
	public class SyncStaffAuth : AuthSyncBase<StaffAuth>
	{

	}
}
