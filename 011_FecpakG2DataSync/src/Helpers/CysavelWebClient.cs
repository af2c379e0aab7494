/*
 * WebClient whose requests use the stored proxy setting when it is switched on, time out after 120
 * seconds and, for HTTP, use HTTP/1.0 without keep-alive. The most recently created HTTP request
 * is kept for HttpWebReq, and GetProxy repeats the same proxy choice for callers outside a
 * WebClient.
 */
using System;
using System.Net;
using FecpakG2DataSync.Sync;

namespace FecpakG2DataSync.Helpers
{
    public class CysavelWebClient : WebClient
    {
        private HttpWebRequest _HttpWebReq;

        protected override WebRequest GetWebRequest(Uri uri)
        {
            WebRequest wr = base.GetWebRequest(uri);

            var proxySetting = ClientSyncData.Instance.ReturnInternetProxySetting();
            if (proxySetting != null)
            {
                // UseProxy is read through .Value, so a setting that exists must have UseProxy
                // set.
                if (proxySetting.UseProxy.Value)
                {
                    wr.Proxy = new CysavelWebProxy(proxySetting);
                }
            }

            // TimeSpan turns 120 seconds into 120000 milliseconds.
            wr.Timeout = (int)TimeSpan.FromSeconds(120).TotalMilliseconds;

            // Holds null when the request is not an HTTP request, and each new request replaces
            // the previous one.
            _HttpWebReq = wr as HttpWebRequest;
            if (HttpWebReq != null)
            {
                HttpWebReq.KeepAlive = false;
                HttpWebReq.ProtocolVersion = HttpVersion.Version10;

            }
            return wr;

        }

        public HttpWebRequest HttpWebReq
        {
            get { return this._HttpWebReq; }

        }

        public static CysavelWebProxy GetProxy()
        {
            var proxySetting = ClientSyncData.Instance.ReturnInternetProxySetting();
            if (proxySetting != null)
            {
                if (proxySetting.UseProxy.Value)
                {
                    return new CysavelWebProxy(proxySetting);
                }
            }

            return null;
        }
    }
}
