/*
 * Points the inherited SyncBase operations at the context from Helper.CreateLabLiteContext;
 * subclasses still implement download and upload.
 */
using System.Data.Entity;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public abstract class LabLiteSyncBase<TSource> : SyncBase<TSource> where TSource : class
    {
        protected override DbContext CreateContext()
        {
            return Helper.CreateLabLiteContext();
        }
    }
}
