/*
 * Maps ClientIcdParameter for NHibernate, with an assigned Id and one column for each imaging
 * setting.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class ClientIcdParameterMap : ClassMap<ClientIcdParameter>
    {
        public ClientIcdParameterMap()
        {
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.AnimalTypeId);
            Map(x => x.CameraExposureAuto);
            Map(x => x.CameraExposureValue);
            Map(x => x.IlluminationValue);
            // Stored as the raw text value; any parsing into a list happens outside this mapping.
            Map(x => x.ManualFocusHeights);
            Map(x => x.WaitAfterMoveSec);
            Map(x => x.WaitBeforeInitialSec);
            // The lower-case u matches the entity property, and the column name follows it.
            Map(x => x.uEyeParameters);
            Map(x => x.UEyeWellSearchExposure);
        }
    }
}
