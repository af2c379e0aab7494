/*
 * Maps ClientAuth for NHibernate. The application supplies ClientID as the id, and every other
 * property becomes a plain column named after it.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class ClientAuthMap : ClassMap<ClientAuth>
    {
        public ClientAuthMap()
        {
            // Assigned means NHibernate never generates ClientID, so it must be set before the row
            // is saved.
            Id(x => x.ClientID).GeneratedBy.Assigned();
            Map(x => x.ClientAddress);
            Map(x => x.ClientName);
            Map(x => x.ClientPhone);
            Map(x => x.IsActive);
            Map(x => x.MustChangePassword);
            Map(x => x.PassAuth);
            Map(x => x.PropertyName);
            Map(x => x.TGID);
            Map(x => x.UseTestICDParameters);
            Map(x => x.Username);
        }
    }
}
