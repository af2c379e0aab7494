/*
 * Shared plumbing for the REST client services. Each derived service's call becomes a URL built
 * from WebFactory.UrlBase, the runtime class name and an action. That URL then drives a JSON
 * download or upload through WebFactory.ReturnWebClient, and the reply is deserialized with
 * Json.NET. Any failure goes to LogErrorEvent and comes back as null, so callers check for null
 * instead of catching. The shorter overloads only forward, with a null suffix and no arguments.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using FecpakG2DataSync.Helpers;
using Newtonsoft.Json;

namespace ClientManagementModule.ClientService
{
    public abstract class BaseClientService
    {
        public delegate void LoggingError(string error);

        /// <summary>
        /// Receives each failure message; with no subscriber, LogError drops it and the caller only
        /// sees a null result.
        /// </summary>
        public event LoggingError LogErrorEvent;

        protected void LogError(string error)
        {
            LogErrorEvent?.Invoke(error);
        }

        protected string UrlBuilder(string actionName)
        {
            return UrlBuilder(actionName, null);
        }

        /// <summary>
        /// The whole joined URL, not just urlItems, is the format string, so base, controller and
        /// action must hold no braces. Example: in ClientExtensionService, action A with urlItems
        /// "?id={0}" and id 5 gives UrlBase + "api/ClientExtensionService/A/?id=5". With null
        /// urlItems and no args, the URL is returned unchanged.
        /// </summary>
        protected string UrlBuilder(string actionName, string urlItems, params object[] args)
        {
            string url = $"{WebFactory.UrlBase}api/{Controller()}/{actionName}";

            string urlFormat = null;

            if (urlItems != null)
            {
                urlFormat = $"{url}/{urlItems}";
            }
            else
            {
                urlFormat = $"{url}";
            }

            return string.Format(urlFormat, args);
        }

        protected string Controller()
        {
            // Uses the runtime type name, so each subclass addresses the controller that shares
            // its class name.
            return GetType().Name;
        }

        protected async Task<T> RunDownloadRequest<T>(string actionName) where T : class
        {
            return await RunDownloadRequest<T>(actionName, null);
        }

        protected async Task<T> RunDownloadRequest<T>(string actionName, string urlItems, params object[] args) where T : class
        {

            string url = UrlBuilder(actionName, urlItems, args);

            // The network call and deserialization both sit inside the try, so an unparsable reply
            // also ends here and yields null.
            try
            {
                return JsonConvert.DeserializeObject<T>(
                (await WebFactory.ReturnWebClient().DownloadStringTaskAsync(url)));
            }
            catch (Exception ex)
            {
                LogError("Cannot access specified url - " + url + ", reason is " + ex.Message);

                return default(T);
            }

        }

        protected async Task<TSourceResult> RunUploadRequest<TSourceResult>(TSourceResult data, string actionName) where TSourceResult : class
        {
            return await RunUploadRequest<TSourceResult, TSourceResult>(data, actionName);
        }

        protected async Task<TSourceResult> RunUploadRequest<TSourceResult>(TSourceResult data, string actionName, string urlItems, params object[] args) where TSourceResult : class
        {
            return await RunUploadRequest<TSourceResult, TSourceResult>(data, actionName, urlItems, args);
        }

        protected async Task<TResult> RunUploadRequest<TSource, TResult>(TSource data, string actionName) where TSource : class where TResult : class
        {
            return await RunUploadRequest<TSource, TResult>(data, actionName, null);
        }

        /// <summary>
        /// Sends data serialized as JSON and parses the reply as TResult, which may differ from
        /// TSource (ContactService sends ids and gets contacts).
        /// </summary>
        protected async Task<TResult> RunUploadRequest<TSource, TResult>(TSource data, string actionName, string urlItems, params object[] args) where TSource : class where TResult : class
        {
            string url = UrlBuilder(actionName,urlItems,args);
            try
            {
                return JsonConvert.DeserializeObject<TResult>((await
                                            WebFactory.ReturnWebClient().UploadStringTaskAsync(url,
                                        JsonConvert.SerializeObject(data))));
            }
            catch (Exception ex)
            {
                LogError("Cannot access specified url - " + url + ", reason is " + ex.Message);

                return default(TResult);
            }
        }
    }
}
