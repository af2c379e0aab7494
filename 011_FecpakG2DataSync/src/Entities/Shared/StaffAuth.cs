/*
 * Staff record extending StaffInformation with TGID, Username and PassAuth bytes, keyed by KeyId;
 * unlike the other entities it has no identifier mark.
 */
using System.ComponentModel.DataAnnotations;
using DalbeNia.Web.Models;
using DalbeNia.Context;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class StaffAuth : StaffInformation
    {
        [Key]
        public int KeyId { get; set; }
        public virtual string TGID { get; set; }
        public virtual string Username { get; set; }
        public virtual byte[] PassAuth { get; set; }
    }
}
