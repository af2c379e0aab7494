/*
 * Generic base that syncs one entity table between a local Entity Framework context and a web API.
 * Subclasses implement DownloadData and UploadData; downloads typically deserialize a JSON list
 * and hand it to ApplyInsertUpdateDelete. Each parameterless helper opens and disposes its own
 * context from CreateContext, while the overloads taking a context let a caller stage several
 * changes for one SaveChanges. Identifiers at or below -10 mark rows as new.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;
using Newtonsoft.Json;
using ObvoTia.Helpers;

namespace FecpakG2DataSync.Sync.SyncClasses
{
    public abstract class SyncBase<TSource> : ISyncClass<TSource> where TSource : class
    {
        public abstract void DownloadData();
        public abstract void UploadData();

        /// <summary>
        /// Overridden by the intermediate bases to target another database.
        /// </summary>
        protected virtual DbContext CreateContext()
        {
            return Helper.CreateContext();
        }

        /// <summary>
        /// Downloading and deserializing finish before the local table is touched, so a web or JSON
        /// error leaves it unchanged.
        /// </summary>
        protected void DownloadData(string dataName, string address, Func<TSource, int?> keyDelegate)
        {
            RaiseMessage(string.Format("Downloading {0}", dataName));
            var data = WebFactory.ReturnWebClient().DownloadString(WebFactory.BuildUri(address));
            List<TSource> newData = JsonConvert.DeserializeObject<List<TSource>>(data);
            ApplyInsertUpdateDelete(newData, keyDelegate);
            RaiseMessage(string.Format("{0} Downloaded", dataName));
        }

        public virtual void AddRecord(TSource data)
        {
            using (var context = CreateContext())
            {
                AddRecord(data, context);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Only stages the add, so the caller must call SaveChanges; a null context makes the call
        /// do nothing.
        /// </summary>
        public void AddRecord(TSource data, DbContext context)
        {
            context?.Set<TSource>().Add(data);
        }

        public void RemoveRecord(TSource data)
        {
            using (var context = CreateContext())
            {
                RemoveRecord(data, context);
                context.SaveChanges();
            }
        }

        public void RemoveRecord(TSource data, DbContext context)
        {
            context?.Set<TSource>().Remove(data);
        }

        public IList<TSource> ReturnData()
        {
            using (var context = CreateContext())
            {
                return ReturnData(context);
            }
        }

        /// <summary>
        /// Rows are tracked by the given context, so edits to them are saved with that context's
        /// SaveChanges.
        /// </summary>
        public IList<TSource> ReturnData(DbContext context)
        {
            return context.Set<TSource>().ToList();
        }

        /// <summary>
        /// Keys only in newData are added, keys in both are updated by passing the downloaded row
        /// and the tracked local row to ChangeTrackingHelper.Clone, and keys only found locally are
        /// removed unless null or not above zero. Example: local keys 3, 5 and -12 with downloaded
        /// keys 5 and 7 add 7, update 5, remove 3 and keep -12.
        /// </summary>
        protected void ApplyInsertUpdateDelete(IEnumerable<TSource> newData, Func<TSource, int?> keyDelegate)
        {
            using (var context = CreateContext())
            {
                var currentData = ReturnData(context);
                var recordsToAdd = newData.Where(v => !currentData.Select(keyDelegate).Contains(keyDelegate(v)));
                var recordsToUpdate = currentData.Where(v => newData.Select(keyDelegate).Contains(keyDelegate(v)));
                var recordsToRemove = currentData.Where(v => !newData.Select(keyDelegate).Contains(keyDelegate(v)) && keyDelegate(v) != null && keyDelegate(v) > 0);
                // All three queries read the snapshot currentData, so the loops' own changes do
                // not alter which rows are picked.
                foreach (var addRecord in recordsToAdd.ToList())
                {
                    AddRecord(addRecord, context);
                }
                foreach (var updateRecord in recordsToUpdate.ToList())
                {
                    var key = keyDelegate(updateRecord);
                    // If newData holds the same key twice, the first such row wins.
                    ChangeTrackingHelper.Clone(newData.Where(d => Equals(keyDelegate(d), key)).First(), updateRecord);
                }
                foreach (var removeRecord in recordsToRemove.ToList())
                {
                    RemoveRecord(removeRecord, context);
                }
                context.SaveChanges();
            }
        }

        public event EventHandler<MessageEventArgs> MessageRaised;
        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        protected void RaiseMessage(string message)
        {
            MessageRaised?.Invoke(this, new MessageEventArgs(message));
        }

        public event EventHandler<MessageEventArgs> SubStep;
        protected void RaiseSubStep(int? totalSteps, int? stepsComplete)
        {
            SubStep?.Invoke(this, new MessageEventArgs(totalSteps, stepsComplete));
        }
        /// <summary>
        /// Clears the sub-step progress (no total, none complete).
        /// </summary>
        protected void RaiseSubStep()
        {
            RaiseSubStep(null, null);
        }

        /// <summary>
        /// Rows counted as new by ReturnNotNewData's rule are left out of the checksum.
        /// </summary>
        public string GenerateChecksum()
        {
            return ChecksumHelper.CreateChecksum(ReturnNotNewData());
        }

        public IList<TSource> ReturnNotNewData()
        {
            // Only the first property marked CysavelIdentifierAttribute is checked; with none,
            // every row counts.
            var props = typeof(TSource).GetProperties().Where(v => v.GetCustomAttributes(typeof(CysavelIdentifierAttribute), false).Any());
            if (props.Any())
            {
                var p = props.First();
                Func<TSource, bool> identifierValueNotNew = v =>
                {
                    // A null or non-int value counts as not new; an identifier of -9 is kept, -10
                    // is dropped.
                    var value = p.GetValue(v, null) as int?;
                    if (value == null)
                        return true;
                    return value.Value > -10;
                };
                return ReturnData().Where(v => identifierValueNotNew(v)).ToList();
            }
            return ReturnData();
        }

        public IList<TSource> ReturnNewData()
        {
            var props = typeof(TSource).GetProperties().Where(v => v.GetCustomAttributes(typeof(CysavelIdentifierAttribute), false).Any());
            if (props.Any())
            {
                var p = props.First();
                Func<TSource, bool> identifierValueNew = v =>
                {
                    var value = p.GetValue(v, null) as int?;
                    if (value == null)
                        return true;
                    // A null identifier also returns true here, so such rows appear in both lists.
                    return value.Value <= -10;
                };
                return ReturnData().Where(v => identifierValueNew(v)).ToList();
            }
            return ReturnData();
        }
    }
}
