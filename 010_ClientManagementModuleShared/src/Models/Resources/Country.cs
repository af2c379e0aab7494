/*
 * Lookup record of a country's id, ISO code and display name.
 */
using LorvaTec.Shared.Data;

namespace ClientManagementModule.Shared.Models.Resources
{
    public class Country : IDataClass
    {
        public int Id { get; set; }

        public string IsoCode { get; set; }

        public string CountryName { get; set; }
    }
}
