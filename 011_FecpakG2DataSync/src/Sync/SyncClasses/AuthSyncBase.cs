/*
 * Base for entity tables in the database from AuthHelper.CreateContext; downloads and uploads do
 * nothing, so only SyncBase's local record helpers apply.
 */
using System.Data.Entity;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public abstract class AuthSyncBase<TSource> : SyncBase<TSource> where TSource : class
    {
        public override void DownloadData()
        {
            //NoOp
        }

        public override void UploadData()
        {
            //NoOp
        }

        protected override DbContext CreateContext()
        {
            return AuthHelper.CreateContext();
        }
    }
}
