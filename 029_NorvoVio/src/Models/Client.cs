/*
 * Client record on the validation base. Most members are auto-properties. ClientName is the one
 * computed member, and it joins the first and last names.
 */
using System.Linq;
using System.Text;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Client : BaseValidate
    {
        public int ClientID { get; set; }
        public string PropertyName { get; set; }
        public string ClientPhone { get; set; }
        public string ClientAddress { get; set; }
        public string FarmLocation { get; set; }
        public string Country { get; set; }
        public string ClientEmail { get; set; }
        public string ClientFax { get; set; }
        public string ClientComments { get; set; }
        public int? StaffID { get; set; }
        public bool CanAccessPortal { get; set; }
        public bool HasReporting { get; set; }
        public bool Active { get; set; }
        public int AgentID { get; set; }
        public bool MustChangePassword { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string ClientUsername { get; set; }
        public bool UseTestICDParameters { get; set; }
        /// <summary>
        /// Read-only and rebuilt on each get. A null part is skipped, and a space is added only
        /// when text already precedes Lastname.
        /// </summary>
        public string ClientName
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                if (Firstname!=null)
                {
                    builder.Append(Firstname);
                }
                if (Lastname!=null)
                {
                    // Example: Firstname "First" and Lastname "Last" give "First Last". With
                    // Firstname null the result is "Last", and with both null it is an empty
                    // string.
                    if (builder.Length>0)
                    {
                        builder.Append(" ");
                    }
                    builder.Append(Lastname);
                }
                return builder.ToString();
            }
        }
        /// <summary>
        /// CountryID and RataCreated are nullable, so a client can carry no country id and no value
        /// for that flag.
        /// </summary>
        public int? CountryID { get; set; }
        public string PostCode { get; set; }
        public bool? RataCreated { get; set; }
    }
}
