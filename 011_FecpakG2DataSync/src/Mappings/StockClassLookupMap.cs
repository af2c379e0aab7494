/*
 * Maps StockClassLookup for NHibernate with an assigned id, the animal type id, and the stock
 * class name and description.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class StockClassLookupMap : ClassMap<StockClassLookup>
    {
        public StockClassLookupMap()
        {
            Id(x => x.StockClassId).GeneratedBy.Assigned();
            Map(x => x.AnimalTypeID);
            Map(x => x.StockClassDescription);
            Map(x => x.StockClassName);
        }
    }
}
