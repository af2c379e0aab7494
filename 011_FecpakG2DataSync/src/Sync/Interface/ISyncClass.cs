using System;
using System.Collections.Generic;
using System.Data.Entity;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Sync.Interface
{
    /// <summary>
    /// One synced table as the sync coordinators see it: download and upload against the web API,
    /// local reads and writes, and the checksum that tells whether the table changed.
    /// </summary>
    public interface ISyncClass<TSource> where TSource : class
    {
        void DownloadData();
        void UploadData();

        void AddRecord(TSource data);
        void AddRecord(TSource data, DbContext context);
        void RemoveRecord(TSource data);
        void RemoveRecord(TSource data, DbContext context);

        IList<TSource> ReturnData();
        IList<TSource> ReturnData(DbContext context);
        IList<TSource> ReturnNewData();

        string GenerateChecksum();

        event EventHandler<MessageEventArgs> MessageRaised;
        event EventHandler<MessageEventArgs> SubStep;
    }
}
