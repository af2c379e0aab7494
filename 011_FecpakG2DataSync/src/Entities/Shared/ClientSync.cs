/*
 * Client record with contact details, farm details and access flags, deriving from BaseValidate.
 * ClientManagerId and CountryId are nullable ids, and FullName builds a display name from the two
 * name fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using ValvaRex.Validation;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class ClientSync : BaseValidate
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int Id { get; set; }
        public virtual String FirstName { get; set; }
        public virtual String LastName { get; set; }
        public virtual String Email { get; set; }
        public virtual String Username { get; set; }
        public virtual String Address { get; set; }
        public virtual String Phone { get; set; }
        public virtual String PropertyName { get; set; }
        public virtual String FarmLocation { get; set; }
        public virtual String Fax { get; set; }
        public virtual String Comments { get; set; }
        public virtual int? ClientManagerId { get; set; }
        public virtual Boolean Active { get; set; }
        public virtual Boolean UseMicroIParameters { get; set; }
        public virtual Boolean CanAccessPortal { get; set; }
        public virtual Boolean HasReporting { get; set; }
        public virtual int? CountryId { get; set; }

        /// <summary>
        /// Adds each name part only when it is not blank, but always writes the single space
        /// between them, and nothing is trimmed: "Ann" and "Lee" give "Ann Lee", a blank FirstName
        /// with "Lee" gives " Lee", and two null names give " ".
        /// </summary>
        public virtual string FullName()
        {
            var uSb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(FirstName)) uSb.Append(FirstName);
            uSb.Append(" ");
            if (!string.IsNullOrWhiteSpace(LastName)) uSb.Append(LastName);
            return uSb.ToString();
        }

        public virtual string PostCode { get; set; }
    }
}
