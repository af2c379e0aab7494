/*
 * A validatable record linking a paddock name and ID to a client, with an optional Propertyid.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class Paddock : BaseValidate
    {
        public int ClientID { get; set; }
        public Nullable<int> Propertyid { get; set; }

        public string PaddockName { get; set; }
        public int PaddockID { get; set; }
    }
}
