/*
 * Maps MobLookup for NHibernate with an assigned id and a name column.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class MobLookupMap : ClassMap<MobLookup>
    {
        public MobLookupMap()
        {
            Id(x => x.MobId).GeneratedBy.Assigned();
            Map(x => x.MobName);
        }
    }
}
