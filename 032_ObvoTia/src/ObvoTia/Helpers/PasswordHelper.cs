using System.Security.Cryptography;
using System.Text;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Hashes a password for the offline login stores, which compare the stored bytes with the
    /// hash of the password typed in.
    /// </summary>
    public static class PasswordHelper
    {
        /// <summary>
        /// SHA-256 of the UTF-8 password; null when it cannot be hashed (e.g. a null password).
        /// </summary>
        public static byte[] HashPassword(string password)
        {
            if (password == null)
            {
                return null;
            }
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(password));
            }
        }
    }
}
