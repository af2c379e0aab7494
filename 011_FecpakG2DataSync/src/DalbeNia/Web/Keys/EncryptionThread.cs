using System;
using System.Text;

namespace DalbeNia.Web.Keys
{
    /// <summary>
    /// Stand-in for the lab web API's token encryption, whose key scheme is not in this
    /// repository. Turns an id into the same URL-safe token every time, which is what the offline
    /// sign-in (TGID "C"/"S" + token) relies on.
    /// </summary>
    public static class EncryptionThread
    {
        public static string RunEncrypt(string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? string.Empty)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
