/*
 * Maps LabelLookup for NHibernate with an assigned id, both label names, the animal type, and a
 * Hide flag.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class LabelLookupMap : ClassMap<LabelLookup>
    {
        public LabelLookupMap()
        {
            Id(x => x.LabelId).GeneratedBy.Assigned();
            Map(x => x.AlternativeLabelName);
            Map(x => x.AnimalTypeID);
            Map(x => x.Hide);
            Map(x => x.OriginalLabelName);
        }
    }
}
