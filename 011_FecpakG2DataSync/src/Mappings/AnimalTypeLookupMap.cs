/*
 * Maps AnimalTypeLookup for NHibernate: the application supplies the id, which is never generated,
 * and the animal name is a plain column.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class AnimalTypeLookupMap : ClassMap<AnimalTypeLookup>
    {
        public AnimalTypeLookupMap()
        {
            Id(x => x.AnimalTypeId).GeneratedBy.Assigned();
            Map(x => x.AnimalName);
        }
    }
}
