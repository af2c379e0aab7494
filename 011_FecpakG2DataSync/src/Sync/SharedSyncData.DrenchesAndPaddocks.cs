/*
 * Provides lookups for sample types, drenches, paddocks and stock conditions, and creates new
 * drench and mob records. Most lookups come in pairs: one takes a caller's DbContext, and the
 * other opens a LabLite context through Helper and disposes it when it returns. The by-submission
 * methods resolve a lab id through ReturnSubmission and return null when it is unknown. They then
 * filter by the submission's animal type, or by its client and property. The save methods reuse a
 * record whose name matches, ignoring case. Otherwise they add one under a fresh negative Id.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync.Interface;

namespace FecpakG2DataSync.Sync
{
    public partial class SharedSyncData
    {
        private IEnumerable<SampleType> ReturnSampleTypes()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnSampleTypes(context).Select(v => v);
            }
        }

        public IEnumerable<SampleType> ReturnSampleTypesBySubmission(int labId)
        {
            var submission = ReturnSubmission(labId);
            if (submission == null)
                return null;
            using (var context = Helper.CreateLabLiteContext())
            {
                // Inner join of sample types to their animal-type links, kept where the link names
                // the submission's animal type. A sample type comes back once per matching link
                // row, and one with no link to that animal type is left out.
                return ReturnSampleTypes(context).Join(ReturnAnimalTypeSampleTypes(context),
                    st => st.Id,
                    atsl => atsl.SampleTypeId,
                    (st, atsl) => new { st, atsl })
                                       .Where(c => c.atsl.AnimalTypeId == submission.AnimalTypeId)
                                       .Select(c => c.st);
            }

        }

        public IEnumerable<SampleType> ReturnSampleTypesBySubmissionExclFecFscSplit(int labId)
        {
            // Keeps only sample types not flagged for splitting into FEC and FSC. The null result
            // for an unknown labId becomes an empty sequence here.
            return (ReturnSampleTypesBySubmission(labId) ?? Enumerable.Empty<SampleType>())
                .Where(v => v.SplitToFecFsc == false);
        }

        public SampleType ReturnSampleType(int id)
        {
            IEnumerable<SampleType> sampleTypes = ReturnSampleTypes().Where(v => v.Id == id);
            // Returns the first sample type with this Id, or null when none matches.
            if (sampleTypes.Any())
                return sampleTypes.First();
            return null;
        }

        private IEnumerable<AnimalTypeSampleType> ReturnAnimalTypeSampleTypes(DbContext context)
        {
            return animalTypeSampleTypeSync.ReturnData(context).Select(v => v);
        }

        private IEnumerable<AnimalTypeSampleType> ReturnAnimalTypeSampleTypes()
        {
           using (var context = Helper.CreateLabLiteContext())
           {
               return ReturnAnimalTypeSampleTypes(context).Select(v => v);
           }
        }

        public IEnumerable<Drench> ReturnDrenches(DbContext context)
        {
            // The list is built first so the placeholder can be put in front of the synced rows.
            List<Drench> result =
                (from v in drenchSync.ReturnData(context) select v).ToList();
            // Every drench list from this method starts with an "N/A" entry whose Id is null, so
            // callers get a "no drench" choice.
            result.Insert(0, new Drench
                                     {
                                         Id = null,
                                         Name = "N/A"
                                     });
            return result;
        }

        public IEnumerable<Drench> ReturnDrenches()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnDrenches(context);
            }
        }

        public IEnumerable<Drench> ReturnDrench()
        {
          
           using (var context = Helper.CreateLabLiteContext())
           {
               return ReturnDrenches(context).Select(v => v);
           }
        }

        public Drench ReturnDrench(DbContext context, int id)
        {
            // The N/A placeholder never matches, because its null Id is never equal to an int, so
            // an unknown id gives null.
            IEnumerable<Drench> drenches = ReturnDrenches(context).Where(v => v.Id == id);
            if (drenches.Any())
                return drenches.First();
            return null;
        }

        public Drench ReturnDrench(int id)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnDrench(context, id);
            }
        }

        public IEnumerable<Drench> ReturnDrenchesByAnimalType(DbContext context, int animalTypeId)
        {
            // Left join of drenches to their animal-type links. DefaultIfEmpty gives an unlinked
            // drench one row with a null link, and the Where then drops it.
            return ReturnDrenches(context)
                        .GroupJoin(ReturnAnimalTypeDrenches(context),
                                    v => v.Id,
                                    atd => atd.DrenchID,
                                    (v, gj) => new { v, gj })
                        .SelectMany(c => c.gj.DefaultIfEmpty(),
                                    (c, subAtd) => new { c, subAtd })
                        .Where(c => c.c.v.Id == null || (c.subAtd != null && c.subAtd.AnimalTypeId == animalTypeId))
                        .Select(c => c.c.v);
        }

        public IEnumerable<Drench> ReturnDrenchesByAnimalType(int animalTypeId)
        {
           using (var context = Helper.CreateLabLiteContext())
           {
               return ReturnDrenchesByAnimalType(context, animalTypeId);
           }
        }

        public IEnumerable<Drench> ReturnDrenchesBySubmission(int labId)
        {
            // An unknown lab id gives null rather than an empty list; SaveNewDrench turns that
            // null into an empty sequence.
            TestSubmissionFull ts = ReturnSubmission(labId);
            if (ts == null)
                return null;
            return ReturnDrenchesByAnimalType(ts.AnimalTypeId);
        }

        public IEnumerable<AnimalTypeDrenchLink> ReturnAnimalTypeDrenches(DbContext context)
        {
            return animalTypeDrenchLinkSync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<AnimalTypeDrenchLink> ReturnAnimalTypeDrenches()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnAnimalTypeDrenches(context);
            }
        }

        public IEnumerable<PaddockLookup> ReturnPaddocks(DbContext context)
        {

            return paddockSync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<PaddockLookup> ReturnPaddocks()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnPaddocks(context);
            }
        }

        public IEnumerable<PaddockLookup> ReturnPaddock()
        {

            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnPaddocks(context).Select(v => v);
            }
        }

        public PaddockLookup ReturnPaddock(DbContext context, int id)
        {
            IEnumerable<PaddockLookup> paddocks = ReturnPaddocks(context).Where(v => v.PaddockID == id);
            if (paddocks.Any())
                return paddocks.First();
            return null;
        }

        public PaddockLookup ReturnPaddock(int id)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnPaddock(context, id);
            }
        }

        public IEnumerable<PaddockLookup> ReturnPaddocksByClientProperty(int clientId, int? propertyId)
        {
            // PropertyID is compared with lifted equality, so a null propertyId matches only
            // paddocks whose PropertyID is also null.
            return ReturnPaddocks().Where(v => v.ClientId == clientId
                                               && v.PropertyID == propertyId);
        }

        public IEnumerable<PaddockLookup> ReturnPaddocksBySubmission(int labId)
        {
            // Returns null for an unknown lab id; otherwise filters by the submission's client and
            // property.
            TestSubmissionFull ts = ReturnSubmission(labId);
            if (ts == null)
                return null;
            return ReturnPaddocksByClientProperty(ts.ClientId, ts.PropertyId);
        }

        public IEnumerable<StockConditionLookup> ReturnStockConditions(DbContext context)
        {
            return stockConditionSync.ReturnData(context).Select(v => v);
        }

        public IEnumerable<StockConditionLookup> ReturnStockConditions()
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnStockConditions(context);
            }
        }

        public IEnumerable<StockConditionLookup> ReturnStockCondition()
        {
           using (var context = Helper.CreateLabLiteContext())
           {
               return ReturnStockConditions(context).Select(v => v);
           }
        }

        public StockConditionLookup ReturnStockCondition(DbContext context, int id)
        {
            // Returns the first stock condition with this id, or null when none matches.
            IEnumerable<StockConditionLookup> stockConditions = ReturnStockConditions(context).Where(v => v.StockConditionID == id);
            if (stockConditions.Any())
                return stockConditions.First();
            return null;
        }

        public StockConditionLookup ReturnStockCondition(int id)
        {
            using (var context = Helper.CreateLabLiteContext())
            {
                return ReturnStockCondition(context, id);
            }
        }

        public Drench SaveNewDrench(string newDrenchName, int labId)
        {
            // The candidates include the N/A placeholder, so a name equal to "N/A", ignoring case,
            // returns that placeholder instead of creating a drench.
            IEnumerable<Drench> existDrenches = (ReturnDrenchesBySubmission(labId) ?? Enumerable.Empty<Drench>())
                .Where(v =>
                           string.Equals(v.Name, newDrenchName, StringComparison.OrdinalIgnoreCase));
            if (existDrenches.Any())
                return existDrenches.First();
            // Reached only when no name matched. An unknown lab id stops here with null, before
            // anything is added.
            TestSubmissionFull ts = ReturnSubmission(labId);
            if (ts == null)
                return null;
            var result = new Drench
                {
                    Name = newDrenchName,
                    ClientId = ts.ClientId,
                };
            // Records with a negative Id count as locally created. The placeholder's null Id fails
            // the "< 0" test, and the inner null check keeps Min on non-null values. This scan
            // covers drenches of every client, not just the submission's.
            IEnumerable<Drench> localDrench = ReturnDrenches().Where(v =>
                                                                        v.Id < 0);
            int min = -10;
            if (localDrench.Any())
                min = localDrench.Where(v => v.Id != null).Min(v => v.Id.Value);
            // New Ids stay at or below -11 and below every existing negative Id. With none, min is
            // -10, giving -11. With -11 and -12 present, min is -12, giving -13. With only -3
            // present, min is clamped to -10, giving -11.
            if (min > -10)
                min = -10;
            result.Id = min - 1;
            drenchSync.AddRecord(result);

            // The link ties the new drench to the submission's animal type.
            // ReturnDrenchesByAnimalType joins on this link, and without it the new drench is
            // filtered out of by-submission lists.
            var atdl = new AnimalTypeDrenchLink
                {
                    DrenchID = result.Id.Value,
                    AnimalTypeId = ts.AnimalTypeId
                };
            // Link Ids follow the same scheme as drench Ids, computed over the link table.
            IEnumerable<AnimalTypeDrenchLink> localAtd = ReturnAnimalTypeDrenches().Where(v => v.Id < 0);
            int minAtd = -10;
            if (localAtd.Any())
            {
                minAtd = localAtd.Min(v => v.Id);
            }
            if (minAtd > -10)
                minAtd = -10;
            atdl.Id = minAtd - 1;
            animalTypeDrenchLinkSync.AddRecord(atdl);
            return result;
        }

        public Mob SaveNewMob(string newMobName, int labId)
        {
            // Matches by name ignoring case among the submission's mobs, returning an existing mob
            // instead of adding a duplicate.
            IEnumerable<Mob> existMobs = ReturnMobsBySubmission(labId)
                                       .Where(v =>
                                              string.Equals(v.Name, newMobName, StringComparison.OrdinalIgnoreCase));
            if (existMobs.Any())
                return existMobs.First();
            TestSubmissionFull ts = ReturnSubmission(labId);
            if (ts == null)
                return null;
            var result = new Mob
                {
                    Name = newMobName,
                    ClientId = ts.ClientId,
                };
            // Mob Ids use the same negative-Id scheme as drenches: the lowest local Id, capped at
            // -10, minus one. Mobs have no animal-type link record.
            IEnumerable<Mob> localMobs = ReturnMobs().Where(v => v.Id < 0);
            int min = -10;
            if (localMobs.Any())
                min = localMobs.Min(v => v.Id);
            if (min > -10)
                min = -10;
            result.Id = min - 1;
            mobSync.AddRecord(result);
            return result;
        }
    }
}
