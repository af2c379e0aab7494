/*
 * Maps MeldatroLog for NHibernate with an assigned Id, the abort flag, the log data and the sample
 * id.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class MeldatroLogMap : ClassMap<MeldatroLog>
    {
        public MeldatroLogMap()
        {
            Id(x => x.Id).GeneratedBy.Assigned();
            Map(x => x.Aborted);
            Map(x => x.LogData);
            Map(x => x.SampleId);
        }
    }
}
