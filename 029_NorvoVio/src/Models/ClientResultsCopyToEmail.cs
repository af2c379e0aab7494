/*
 * Validatable record holding an extra email address linked to a client.
 */
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ClientResultsCopyToEmail : BaseValidate
    {
        public int Id { get; set; }
        public int ClientID { get; set; }
        public string Email { get; set; }
    }
}
