/*
 * Staff contact row with a name and an email; its CysavelIdentifier-marked Id is nullable, so a
 * row can exist without one.
 */
using FecpakG2DataSync.Helpers;
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities.Shared
{
    /// <summary>
    /// Client manager staff info
    /// </summary>
    public class ClientManagerStaff
    {
        [Key]
        public int KeyId { get; set; }

        [CysavelIdentifier]
        public virtual int? Id { get; set; }

        public string Name { get; set; }

        public string Email { get; set; }
    }
}
