/*
 * Maps PaddockLookup for NHibernate with an assigned id, a name, and PropertyID as a plain column.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class PaddockLookupMap : ClassMap<PaddockLookup>
    {
        public PaddockLookupMap()
        {
            Id(x => x.PaddockID).GeneratedBy.Assigned();
            Map(x => x.PaddockName);
            Map(x => x.PropertyID);
        }
    }
}
