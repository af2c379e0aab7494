/*
 * Sync class for ClientAuth rows, with no download or upload work.
 */
using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public class SyncClientAuth : AuthSyncBase<ClientAuth>
    {

    }
}
