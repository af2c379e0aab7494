/*
 * Link record joining a property id to a contact id. It also holds primary and receives-results
 * flags and a relationship text that ValidatePropertyContact requires.
 */
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class PropertyContact : BaseDataError, IDataClass
    {
        public int Id { get; set; }

        public int PropertyId { get; set; }

        public int ContactId { get; set; }

        public bool IsPrimary { get; set; }

        public bool ReceivesResults { get; set; }

        public string ContactRelationship { get; set; }
    }
}
