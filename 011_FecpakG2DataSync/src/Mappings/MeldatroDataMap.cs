using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    /// <summary>
    /// Ties each well's images, stacked image and status to a sample.
    /// </summary>
    public class MeldatroDataMap : ClassMap<MeldatroData>
    {
        public MeldatroDataMap()
        {
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.WellPosition);
            References(x => x.FocusStackedImage);
            References(x => x.Status);
            // The collection side owns the foreign key; All cascades saves and deletes to
            // the images.
            HasMany(x => x.Images).Cascade.All();
            Map(x => x.SampleId);
        }
    }
}
