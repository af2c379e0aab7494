/*
 * Maps PropertyLookup for NHibernate. The application assigns PropertyID, and the contact details,
 * the active flag and ClientID are plain columns.
 */
using FecpakG2DataSync.Entities;
using FluentNHibernate.Mapping;

namespace FecpakG2DataSync.Mappings
{
    public class PropertyLookupMap : ClassMap<PropertyLookup>
    {
        public PropertyLookupMap()
        {
            Id(x => x.PropertyID).GeneratedBy.Assigned();
            Map(x => x.Active);
            // An integer column rather than a reference, so loading a property does not load its
            // client.
            Map(x => x.ClientID);
            Map(x => x.MainContact);
            Map(x => x.PropertyAddress);
            Map(x => x.PropertyEmail);
            Map(x => x.PropertyMobilephone);
            Map(x => x.PropertyName);
            Map(x => x.PropertyPhone);
        }
    }
}
