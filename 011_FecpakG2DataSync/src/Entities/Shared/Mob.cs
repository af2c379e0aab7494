/*
 * Named mob tied to an optional client; IndividualOnly is a nullable bool, so besides true and
 * false it may be unset.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Mob
    {

        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public int? ClientId { get; set; }
        public virtual bool? IndividualOnly { get; set; }
    }
}
