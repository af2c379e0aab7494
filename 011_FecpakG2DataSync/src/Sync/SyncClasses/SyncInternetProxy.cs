using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    /// <summary>
    /// Proxy settings stay local; all behaviour comes from the base.
    /// </summary>
    public class SyncInternetProxy : InternetProxySyncBase<InternetProxySetting>
    {

    }
}
