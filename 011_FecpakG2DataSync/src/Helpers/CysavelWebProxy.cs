/*
 * IWebProxy wrapping a WebProxy that is built once from an InternetProxySetting, using the server,
 * an optional port, and the stored username and password as credentials.
 */
using System;
using System.Net;
using FecpakG2DataSync.Entities;

namespace FecpakG2DataSync.Helpers
{
    public class CysavelWebProxy : IWebProxy
    {
        readonly WebProxy webProxy;

        public CysavelWebProxy(InternetProxySetting settings)
        {
            if (settings.Port.HasValue)
                this.webProxy = new WebProxy(settings.ServerIP, settings.Port.Value);
            else
                this.webProxy = new WebProxy(settings.ServerIP);

            this.webProxy.Credentials = new NetworkCredential(settings.Username, settings.Password);
            // With local bypass off, requests to local addresses also go through the proxy.
            this.webProxy.BypassProxyOnLocal = false;
        }

        public ICredentials Credentials
        {
            get { return this.webProxy.Credentials; }
            // Assignments are ignored, so the credentials always stay the ones built from the
            // settings.
            set { /*DO nothig set through constructor*/ }
        }

        public Uri GetProxy(Uri destination)
        {
            return this.webProxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return this.webProxy.IsBypassed(host);
        }
    }
}
