/*
 * Maps IndividualLookup for NHibernate with an assigned id, a name, and MobId as a plain column.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class IndividualLookupMap : ClassMap<IndividualLookup>
    {
        public IndividualLookupMap()
        {
            Id(x => x.IndividualId).GeneratedBy.Assigned();
            Map(x => x.IndividualName);
            Map(x => x.MobId);
        }
    }
}
