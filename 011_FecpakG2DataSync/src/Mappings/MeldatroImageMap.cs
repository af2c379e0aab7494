/*
 * Maps MeldatroImage for NHibernate, storing the stepper positions, the illumination intensity and
 * the image bytes.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class MeldatroImageMap : ClassMap<MeldatroImage>
    {
        public MeldatroImageMap()
        {
            // Increment starts from the highest id already in the table and counts up inside this
            // process, instead of using an assigned id.
            Id(x => x.Id).GeneratedBy.Increment();
            Map(x => x.CameraStepperPosition);
            Map(x => x.CassetteStepperPosition);
            Map(x => x.IlluminationIntensity);
            Map(x => x.ImageBytes);
        }
    }
}
