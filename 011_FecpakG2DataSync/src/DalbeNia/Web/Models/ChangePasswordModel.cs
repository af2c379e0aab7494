/*
 * Holds the new password string for a password change.
 */
namespace DalbeNia.Web.Models
{
    public class ChangePasswordModel
    {
        public string NewPass { get; set; }
    }
}
