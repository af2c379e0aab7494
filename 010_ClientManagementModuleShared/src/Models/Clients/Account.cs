/*
 * Holds one account record that Json.NET can serialize: three readonly fields fixed at
 * construction, plus settable contact, login, manager, billing-address and client links and an
 * Active flag. Validation errors travel with the object through BaseDataError.
 */
using Newtonsoft.Json;
using LorvaTec.Shared.Data;
using LorvaTec.Shared.Validation;

namespace ClientManagementModule.Shared.Models.Clients
{
    public class Account : BaseDataError, IDataClass
    {
        /// <summary>
        /// These three fields are readonly, so in C# code only a constructor can set them. The
        /// parameterless constructor leaves them at 0, null and 0.
        /// </summary>
        [JsonProperty]
        public readonly int BillingInformationId;
        [JsonProperty]
        public readonly string Username;
        [JsonProperty]
        public readonly int LaboratoryId;

        // Parameterless constructor for JsonDotNet
        public Account()
        {
        }

        /// <summary>
        /// The only constructor that fills the readonly username, billing-information id and
        /// laboratory id. Every other property starts at its default until set.
        /// </summary>
        public Account(string Username, int BillingInformationId, int LaboratoryId)
        {
            this.Username = Username;
            this.BillingInformationId = BillingInformationId;
            this.LaboratoryId = LaboratoryId;
        }

        public int Id
        {
            get;
            set;
        }

        public int ContactId
        {
            get;
            set;
        }

        public string ContactRelationship
        {
            get;
            set;
        }

        public int LoginId
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an account may have no client manager at all, unlike the plain int link
        /// ids.
        /// </summary>
        public int? ClientManagerId
        {
            get;
            set;
        }

        public string BillingAddress
        {
            get;
            set;
        }

        public string BillingSuburb
        {
            get;
            set;
        }

        public string BillingCity
        {
            get;
            set;
        }

        public string BillingPostCode
        {
            get;
            set;
        }

        public string BillingRegion
        {
            get;
            set;
        }

        public int BillingCountryId
        {
            get;
            set;
        }

        public bool BillingRuralDelivery
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an account can exist without a client id.
        /// </summary>
        public int? ClientId
        {
            get;
            set;
        }

        public bool Active
        {
            get;
            set;
        }
    }
}
