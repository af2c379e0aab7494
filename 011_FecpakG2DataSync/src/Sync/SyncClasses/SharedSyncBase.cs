/*
 * Points the inherited SyncBase operations at the context from Helper.CreateSharedContext;
 * subclasses still implement download and upload.
 */
using System.Data.Entity;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public abstract class SharedSyncBase<TSource> : SyncBase<TSource> where TSource : class
    {
        protected override DbContext CreateContext()
        {
            return Helper.CreateSharedContext();
        }
    }
}
