using System;
using System.Net;
using System.Net.NetworkInformation;

namespace ObvoTia.Helpers
{
    /// <summary>
    /// Checks whether the web can be reached before an online call is tried.
    /// </summary>
    public static class ConnectionChecker
    {
        /// <summary>
        /// Without an address: whether any network connection is up. With an address: whether that
        /// server answers at all (any HTTP reply, error statuses included, counts as connected).
        /// </summary>
        public static bool IsConnectedToInternet(string url = null)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return NetworkInterface.GetIsNetworkAvailable();
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "HEAD";
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                if (ex.Response != null)
                {
                    ex.Response.Dispose();
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
