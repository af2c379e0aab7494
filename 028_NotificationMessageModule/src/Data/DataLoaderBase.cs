/*
 * Shared base for static loader classes that fetch or post JSON and hand the result to callbacks.
 * A load turns a relative path into a Uri through WebFactory.BuildUri. In design mode it calls the
 * callback at once with mock data. Otherwise it starts an asynchronous WebClient download or POST,
 * carrying the callbacks as a DataLoaderAction user state. The completion handler unhooks itself
 * and passes the event args to ProcessResponse, which decodes UTF-8 JSON and calls the result or
 * error callback. One lazily created TLoader instance, used only to reach the overridable mock
 * methods, and one Random are shared per closed generic type.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.ComponentModel;
using ObvoTia.Helpers;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using FecpakG2DataSync.Helpers;

namespace NotificationMessageModule.Data
{
    // https://stackoverflow.com/questions/1156508/is-it-possible-to-use-activator-createinstance-with-new-and-parameters
    // https://stackoverflow.com/questions/732774/how-do-i-use-reflection-to-call-a-generic-method
    // https://stackoverflow.com/questions/4148087/download-data-from-server-using-webclient-class from this builder class for data from web calls
    public abstract class DataLoaderBase<TLoader, TObject> where TLoader : DataLoaderBase<TLoader, TObject>, new()
        where TObject : class, new()
    {
        /// <summary>
        /// One instance per closed generic type, so each loader subclass gets its own; it is needed
        /// only because the mock methods are instance virtuals that static code cannot otherwise
        /// reach.
        /// </summary>
        private static DataLoaderBase<TLoader, TObject> _instance;

        /// <summary>
        /// Shared across all mock objects of this loader type; it supplies the random bool and
        /// DateTime values.
        /// </summary>
        private static readonly Random r = new Random();

        /// <summary>
        /// Fills a new TObject by reflection for design-time display. The value of each writable,
        /// readable property depends on its type, keyed by index: for index 3, strings become "Item
        /// 3 text" and int, long, float and double properties get 3. Bools are random and DateTime
        /// values are random within a fixed tick range. Properties of any other type keep their
        /// default.
        /// </summary>
        private TObject CreateMockObject(int index)
        {
            // Nullable<T> properties are filtered out, so nullable ids and dates stay null on mock
            // objects.
            IEnumerable<PropertyInfo> properties = typeof(TObject).GetProperties().Where(
                v =>
                v.CanWrite && v.CanRead
                &&
                (
                    !v.PropertyType.IsGenericType || v.PropertyType.GetGenericTypeDefinition() != typeof(Nullable<>)
                )
            );

            TObject data = new TObject();

            foreach (PropertyInfo info in properties)
            {
                Type propertyType = info.PropertyType;

                object val = null;

                // http://openbook.galileo-press.de/csharp/app_j_002.htm#mj9fc03f7d0e7f7feb28bcc3189e590402

                if (propertyType == typeof(string))
                {
                    val = string.Format("Item {0} text", index);
                }
                else if (
                        propertyType == typeof(int) ||
                        propertyType == typeof(long) ||
                        propertyType == typeof(float) ||
                        propertyType == typeof(double)
                    )
                {
                    val = index;
                }
                else if (propertyType == typeof(bool))
                {
                    val = r.Next(0, 2) != 0;
                }
                else if (propertyType == typeof(DateTime))
                {
                    val = new DateTime(LongRandom(new DateTime(1990, 1, 1).Ticks, new DateTime(2050, 12, 31).Ticks, r));
                }

                // A null val means the type was not handled, and the property is left as the
                // constructor set it.
                if (val != null)
                {
                    info.SetValue(data, val);
                }
            }

            return data;
        }

        /// <summary>
        /// Default mock list: five objects built with indexes 0 to 4, so their strings read "Item 0
        /// text" through "Item 4 text". Subclasses override this to supply hand-written samples.
        /// </summary>
        virtual protected IEnumerable<TObject> MockCollectionData()
        {
            List<TObject> results = new List<TObject>();

            for (int i = 0; i < 5; i++)
            {
                results.Add(CreateMockObject(i));
            }

            return results;
        }

        /// <summary>
        /// Default single mock object, built with index 1.
        /// </summary>
        virtual protected TObject MockItemData()
        {
            return CreateMockObject(1);
        }

        /// <summary>
        /// Returns a long in [min, max). A random Int64 taken modulo the range falls strictly
        /// between minus and plus the range; Math.Abs maps that to [0, range), and adding min
        /// shifts it up. With min 10 and max 20, a raw value of -27 gives -7, then 7, then 17.
        /// </summary>
        private long LongRandom(long min, long max, Random rand)
        {
            byte[] buf = new byte[8];

            rand.NextBytes(buf);

            return (Math.Abs(BitConverter.ToInt64(buf, 0) % (max - min)) + min);
        }

        // This code is not thread safe
        static private DataLoaderBase<TLoader, TObject> Instance
        {
            // Creates the TLoader on first access through the new() constraint, so the subclass's
            // mock overrides are the ones called.
            get
            {
                if (_instance == null)
                {
                    _instance = new TLoader();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Accepts the AsyncCompletedEventArgs base so that both download and upload completions
        /// come through one path. A failed request reports the error to WebErrorHelper and calls
        /// the error callback. A successful one deserializes the body as T. If the Result property
        /// or its bytes are missing, neither callback runs.
        /// </summary>
        private static void ProcessResponse<T>(AsyncCompletedEventArgs responseArgs) where T : class
        {
            if (responseArgs != null)
            {
                // The DataLoaderAction attached as user state when the request began; the as cast
                // gives null if the state is anything else.
                DataLoaderAction<T> action = responseArgs.UserState as DataLoaderAction<T>;

                if (responseArgs.Error != null)
                {
                    WebErrorHelper.ProcessWebError(responseArgs.Error);

                    if (action != null && action.ErrorAction != null)
                    {
                        action.ErrorAction.Invoke();
                    }
                }
                else if (action != null && action.ResultAction != null)
                {
                    string json;
                    T result = default(T);

                    // Result is read by reflection because it is declared separately on
                    // DownloadDataCompletedEventArgs and UploadDataCompletedEventArgs, not on the
                    // shared base.
                    PropertyInfo resultInfo = responseArgs.GetType().GetProperty("Result");

                    if (resultInfo != null)
                    {
                        byte[] response = resultInfo.GetValue(responseArgs, null) as byte[];

                        if (response != null)
                        {
                            // https://stackoverflow.com/questions/472906/net-string-to-byte-array-c-sharp
                            json = new UTF8Encoding().GetString(response);

                            if (response != null)
                            {
                                try
                                {
                                    // Malformed JSON goes to the error callback and returns early,
                                    // so the result callback is not called with a default value.
                                    result = JsonConvert.DeserializeObject<T>(json);
                                }
                                catch (JsonException)
                                {
                                    if (action.ErrorAction != null)
                                    {
                                        action.ErrorAction.Invoke();
                                    }

                                    return;
                                }
                            }

                            // A body of JSON "null" reaches the result callback as null, since
                            // deserialization succeeds.
                            CallResultAction(action.ResultAction, result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts an asynchronous GET and returns at once; the callbacks run later from the
        /// completion handler, not from this method.
        /// </summary>
        private static void LoadDataFromWeb<T>(Uri address, Action<T> resultAction, Action errorAction)
            where T : class
        {
            WebClient client = WebFactory.ReturnWebClient();

            // The handler is hooked before the request starts, so the completion event cannot be
            // raised with no handler attached.
            client.DownloadDataCompleted += LoadDataFromWeb_DownloadDataCompleted<T>;
            client.DownloadDataAsync(address, new DataLoaderAction<T>(resultAction, errorAction));
        }

        private static void LoadDataFromWeb_DownloadDataCompleted<T>(object sender, DownloadDataCompletedEventArgs e)
            where T : class
        {
            // The handler unhooks itself, so it stays attached to that client for this one request
            // only.
            if (sender as WebClient != null)
            {
                (sender as WebClient).DownloadDataCompleted -= LoadDataFromWeb_DownloadDataCompleted<T>;
            }

            DataLoaderBase<TLoader, TObject>.ProcessResponse<T>(e);
        }

        private static void CallResultAction<T>(Action<T> resultAction, T data)
        {
            if (resultAction != null)
            {
                resultAction(data);
            }
        }

        /// <summary>
        /// Design mode skips the network, and the callback runs synchronously with the mock item;
        /// in that case the address and error callback are ignored.
        /// </summary>
        protected static void LoadData(Uri address, Action<TObject> resultAction, Action errorAction)
        {
            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                DataLoaderBase<TLoader, TObject>.CallResultAction<TObject>(resultAction, Instance.MockItemData());
            }
            else
            {
                DataLoaderBase<TLoader, TObject>.LoadDataFromWeb<TObject>(address, resultAction, errorAction);
            }
        }

        /// <summary>
        /// Collection counterpart of the overload above; in design mode it returns
        /// MockCollectionData.
        /// </summary>
        protected static void LoadData(Uri address, Action<IEnumerable<TObject>> resultAction, Action errorAction)
        {
            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                DataLoaderBase<TLoader, TObject>.CallResultAction<IEnumerable<TObject>>(resultAction, Instance.MockCollectionData());
            }
            else
            {
                DataLoaderBase<TLoader, TObject>.LoadDataFromWeb<IEnumerable<TObject>>(address, resultAction, errorAction);
            }
        }

        /// <summary>
        /// new Uri(string) needs an absolute address here; loaders with server-relative paths use
        /// LoadDataRelative instead.
        /// </summary>
        protected static void LoadData(string address, Action<TObject> resultAction, Action errorAction)
        {
            DataLoaderBase<TLoader, TObject>.LoadData(new Uri(address), resultAction, errorAction);
        }

        protected static void LoadData(string address, Action<IEnumerable<TObject>> resultAction, Action errorAction)
        {
            DataLoaderBase<TLoader, TObject>.LoadData(new Uri(address), resultAction, errorAction);
        }

        /// <summary>
        /// The relative path, such as "api/NotificationMessage/NotificationMessage/5", is resolved
        /// against the base address held by WebFactory.
        /// </summary>
        protected static void LoadDataRelative(string relativeAddress, Action<TObject> resultAction, Action errorAction)
        {
            DataLoaderBase<TLoader, TObject>.LoadData(WebFactory.BuildUri(relativeAddress), resultAction, errorAction);
        }

        protected static void LoadDataRelative(string relativeAddress, Action<IEnumerable<TObject>> resultAction, Action errorAction)
        {
            DataLoaderBase<TLoader, TObject>.LoadData(WebFactory.BuildUri(relativeAddress), resultAction, errorAction);
        }

        #region Upload

        /// <summary>
        /// Serializes data to JSON, encodes it as UTF-8 and POSTs the bytes. The response goes
        /// through the same ProcessResponse path as downloads, deserialized as T.
        /// </summary>
        private static void UploadDataToWeb<T, TData>(Uri address, TData data, Action<T> resultAction, Action errorAction)
            where T : class where TData : class
        {
            string json = JsonConvert.SerializeObject(data);

            byte[] jdata = new UTF8Encoding().GetBytes(json);

            WebClient client = WebFactory.ReturnWebClient();

            client.UploadDataCompleted += UploadDataToWeb_UploadDataCompleted<T>;
            client.UploadDataAsync(address, "POST", jdata, new DataLoaderAction<T>(resultAction, errorAction));
        }

        private static void UploadDataToWeb_UploadDataCompleted<T>(object sender, UploadDataCompletedEventArgs e)
            where T : class
        {
            if (sender as WebClient != null)
            {
                (sender as WebClient).UploadDataCompleted -= UploadDataToWeb_UploadDataCompleted<T>;
            }

            DataLoaderBase<TLoader, TObject>.ProcessResponse<T>(e);
        }

        protected static void UploadData<T, TUpload>(Uri address, TUpload data, Action<T> resultAction, Action errorAction)
            where T : class where TUpload : class
        {
            // In design mode nothing is sent. The uploaded object itself is passed back cast to T,
            // which gives null when the types differ. Any exception from the callback is
            // swallowed.
            if (ObvoTia.Helpers.DesignMode.InDesignMode)
            {
                try
                {
                    resultAction(data as T);
                }
                catch
                {
                }
            }
            else
            {
                DataLoaderBase<TLoader, TObject>.UploadDataToWeb<T, TUpload>(address, data, resultAction, errorAction);
            }
        }

        /// <summary>
        /// Absolute-address form for a single TObject; the upload type is fixed to TObject.
        /// </summary>
        protected static void UploadData<T>(string address, TObject data, Action<T> resultAction, Action errorAction)
            where T : class
        {
            // https://stackoverflow.com/questions/73446/short-form-for-passing-a-lambda-where-an-action-is-expected
            DataLoaderBase<TLoader, TObject>.UploadData<T, TObject>(new Uri(address), data, resultAction, errorAction);
        }

        protected static void UploadData<T>(string address, IEnumerable<TObject> data, Action<T> resultAction, Action errorAction)
            where T : class
        {
            DataLoaderBase<TLoader, TObject>.UploadData<T, IEnumerable<TObject>>(new Uri(address), data, resultAction, errorAction);
        }

        protected static void UploadDataRelative<T>(string relativeAddress, IEnumerable<TObject> data, Action<T> resultAction, Action errorAction)
            where T : class
        {
            DataLoaderBase<TLoader, TObject>.UploadData<T, IEnumerable<TObject>>(WebFactory.BuildUri(relativeAddress), data, resultAction, errorAction);
        }

        /// <summary>
        /// Lets the upload type differ from TObject, as ClientInformationLoader does when it posts
        /// ClientSearchCriteria and receives ClientInformation items.
        /// </summary>
        protected static void UploadDataRelative<T, TUpload>(string relativeAddress, TUpload data, Action<T> resultAction, Action errorAction)
            where T : class where TUpload : class
        {
            DataLoaderBase<TLoader, TObject>.UploadData<T, TUpload>(WebFactory.BuildUri(relativeAddress), data, resultAction, errorAction);
        }

        #endregion
    }
}
