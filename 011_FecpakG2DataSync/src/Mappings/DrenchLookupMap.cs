/*
 * Maps DrenchLookup for NHibernate with an assigned id and a name column.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class DrenchLookupMap : ClassMap<DrenchLookup>
    {
        public DrenchLookupMap()
        {
            Id(x => x.DrenchId).GeneratedBy.Assigned();
            Map(x => x.DrenchName);
        }
    }
}
