/*
 * Maps MeldatroStatus for NHibernate with the device serial, the firmware, PCB and software
 * versions, the camera type, the temperature and the log path.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class MeldatroStatusMap : ClassMap<MeldatroStatus>
    {
        public MeldatroStatusMap()
        {
            // Ids come from NHibernate's in-process increment, not from the caller.
            Id(x => x.Id).GeneratedBy.Increment();
            Map(x => x.LogPath);
            Map(x => x.MeldatroSerial);
            Map(x => x.MicroFirmware);
            Map(x => x.PcbVersion);
            // Keeps the entity's spelling, so the column name uses it too.
            Map(x => x.SoftwareVerison);
            Map(x => x.CameraType);
            Map(x => x.Temperature);
        }
    }
}
