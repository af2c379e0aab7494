/*
 * A validatable view of one client's contact details for a product. ClientName is rebuilt from the
 * first and last names on every read.
 */
using System.Linq;
using System.Text;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ProductClientDetailsView : BaseValidate
    {
        public int ClientID { get; set; }
        public int ProductID { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string PropertyName { get; set; }
        public string ClientEmail { get; set; }
        public string ClientPhone { get; set; }
        public string ClientFax { get; set; }
        public string FarmLocation { get; set; }
        public string CompanyName { get; set; }

        public string ClientName
        {
            get
            {
                // Adds the space only when both names add text: "Ann" and "Lee" give "Ann Lee",
                // null and "Lee" give "Lee", and two nulls give an empty string, never null.
                var localPropertyName = new System.Text.StringBuilder();
                if (Firstname != null)
                {
                    localPropertyName.Append(Firstname);
                }
                if (Lastname != null)
                {
                    if (localPropertyName.Length > 0)
                        localPropertyName.Append(" ");
                    localPropertyName.Append(Lastname);
                }
                return localPropertyName.ToString();

            }
        }
    }
}
