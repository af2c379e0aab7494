/*
 * Maps BreedLookup for NHibernate with an id the application assigns and plain columns for the
 * breed fields.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class BreedLookupMap : ClassMap<BreedLookup>
    {
        public BreedLookupMap()
        {
            Id(x => x.BreedId).GeneratedBy.Assigned();
            Map(x => x.BreedName);
            Map(x => x.BreedDescription);
            // A plain integer column, not a reference, so NHibernate neither loads nor checks the
            // animal type.
            Map(x => x.AnimalTypeId);
            Map(x => x.IsRecent);
            Map(x => x.IsCommon);
            Map(x => x.IsClientCreated);

        }
    }
}
