/*
 * Keeps a single, lazily created client that connects to a SignalR hub and turns its pushes into
 * an observable list of NotificationMessage items for the UI. A hub event either inserts a
 * short-lived text message or starts WebClient requests for sample counts. The completion handlers
 * for those requests add, update or remove one notification per count. The rejected and referred
 * counts each own a single message field, while ready-for-markup counts are kept per product,
 * client flag and agent in a dictionary. Work triggered by hub events and timers is queued onto
 * the WPF dispatcher and is skipped when no Application exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using FecpakG2DataSync.Helpers;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System.Net;
using System.Timers;
using System.Windows;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;

namespace FecpakG2DataSync.Shared
{
    public class NotificationHubClient
    {
        private static NotificationHubClient _instance;
        /// <summary>
        /// Runs LoadSamplesReadyForMarkUp after five minutes; each load restarts it and Disconnect
        /// stops it.
        /// </summary>
        private DelayHelper srmDelay;
        private HubConnection connection;
        private IHubProxy myHub;

        private ObservableCollection<NotificationMessage> _Notifications = new ObservableCollection<NotificationMessage>();
        private NotificationMessage RejectedNotification;
        private NotificationMessage ReferredNotification;
        /// <summary>
        /// Ready-for-markup messages keyed as "ProductId~CreatedByClient~AgentName", for example
        /// "7~True~X"; an entry can stay here while hidden from Notifications because its count is
        /// zero.
        /// </summary>
        private Dictionary<string,NotificationMessage> SamplesReadyNotifications = new Dictionary<string,NotificationMessage>();

        private NotificationHubClient()
        {
            srmDelay = DelayHelper.DelayAction(LoadSamplesReadyForMarkUp,TimeSpan.FromMinutes(5));
        }

        public static NotificationHubClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NotificationHubClient();
                }
                return _instance;
            }
        }

        public ObservableCollection<NotificationMessage> Notifications
        {
            get { return _Notifications; }
        }

        /// <summary>
        /// Queues a request for the per-product ready-for-markup counts, whose reply is handled by
        /// wcSamplesReady_DownloadStringCompleted. The delay is restarted inside the queued action,
        /// so the next timed refresh is measured from this request, whether it came from the timer
        /// or from a SampleReadyForMarkup push. Without an Application, nothing is requested and
        /// the delay is not restarted.
        /// </summary>
        private void LoadSamplesReadyForMarkUp()
        {
            Action action = () =>
            {
                var wc = WebFactory.ReturnWebClient();
                wc.DownloadStringCompleted += wcSamplesReady_DownloadStringCompleted ;
                wc.DownloadStringAsync(WebFactory.BuildUri(@"api/SampleStatus/SamplesReadyForMarkupCount"));

                srmDelay.RestartDelay();
            };
            if (Application.Current != null)
            {
                Application.Current.Dispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Opens the hub connection once; while a connection object exists, further calls do
        /// nothing. Handlers are registered on the new proxy before Start, because the SignalR
        /// client needs them then in order to subscribe to the hub. Start is waited on
        /// synchronously, so the caller blocks until the connection succeeds or fails.
        /// </summary>
        public void Connect()
        {
            if (connection == null)
            {
                connection = new HubConnection(WebFactory.UrlBase);
                connection.Proxy = CysavelWebClient.GetProxy();
                const string hubName = "NotificationHub";
                if (myHub == null)
                {
                    myHub = connection.CreateHubProxy(hubName);
                    myHub.On<string>("Notification", (aMessage) =>
                    {
                        Action action = () =>
                        {
                            // The pushed text serves as both the singular and the plural format
                            // with a count of zero, and the newest message goes to the top of the
                            // list.
                            var notificationMessage = new NotificationMessage(aMessage);
                            Notifications.Insert(0,notificationMessage);

                            // Each pushed message gets its own timer. The interval is set to
                            // 180000 ms before the timer is enabled, so the message is removed
                            // after three minutes, not after the 5000 ms given to the constructor.
                            var timer = new Timer(5000);
                            // Declared as null first so the lambda can refer to itself and unhook
                            // from its timer when it fires, leaving the timer disabled and without
                            // a handler after one run.
                            ElapsedEventHandler expiryAction = null;
                            expiryAction = (s, ea) =>
                            {
                                Timer t = s as Timer;
                                if (t != null)
                                {
                                    t.Enabled = false;
                                    if (expiryAction != null)
                                    {
                                        t.Elapsed -= expiryAction;
                                    }
                                }
                                // Elapsed runs off the UI thread, so the removal is queued on the
                                // dispatcher instead of changing the bound collection directly.
                                Action removeAction = () =>
                                {
                                    Notifications.Remove(notificationMessage);
                                };
                                if (Application.Current != null)
                                {
                                    Application.Current.Dispatcher.BeginInvoke(removeAction);
                                }
                            };
                            timer.Elapsed += expiryAction;
                            timer.Interval = 180000;
                            timer.Enabled = true;
                        };
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action);
                        }
                    });

                    // A resolved issue only changes the rejected count, so only that count is
                    // fetched again.
                    myHub.On("IssueResolved", () =>
                    {
                        Action action = () =>
                        {
                            var wc = WebFactory.ReturnWebClient();
                            wc.DownloadStringCompleted += wcRejected_DownloadStringCompleted;
                            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/SampleStatus/RejectedSampleCount"));
                        };
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action);
                        }
                    });

                    myHub.On("SampleReferred", () =>
                    {
                        Action action = () =>
                        {
                            var wc = WebFactory.ReturnWebClient();
                            wc.DownloadStringCompleted += wcReferred_DownloadStringCompleted;
                            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/SampleStatus/ReferredSampleCount"));
                        };
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action);
                        }
                    });

                    // A rejection can also change the referred count, so both counts are fetched
                    // again, each with its own client.
                    myHub.On("SampleRejected", () =>
                    {
                        Action action = () =>
                        {
                            var wc = WebFactory.ReturnWebClient();
                            wc.DownloadStringCompleted += wcRejected_DownloadStringCompleted;
                            wc.DownloadStringAsync(WebFactory.BuildUri(@"api/SampleStatus/RejectedSampleCount"));

                            var wcReferred = WebFactory.ReturnWebClient();
                            wcReferred.DownloadStringCompleted += wcReferred_DownloadStringCompleted;
                            wcReferred.DownloadStringAsync(WebFactory.BuildUri(@"api/SampleStatus/ReferredSampleCount"));
                        };
                        if (Application.Current != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(action);
                        }
                    });

                    myHub.On("SampleReadyForMarkup", () =>
                    {
                        LoadSamplesReadyForMarkUp();
                    });

                }

                // The TGID value from WebFactory is attached as a cookie for the hub base URI
                // before Start, so it is sent with the connection requests.
                connection.CookieContainer = new CookieContainer();
                connection.CookieContainer.Add(new Uri(WebFactory.UrlBase), new Cookie("TGID", WebFactory.TGID));

                try
                {
                    connection.Start().Wait();
                }
                catch
                {
                    // Both fields are reset so that the next Connect builds a new connection and
                    // proxy. The exception is rethrown to the caller, wrapped in an
                    // AggregateException by Wait.
                    connection = null;
                    myHub = null;
                    throw;
                }
            }
        }

        /// <summary>
        /// Reconciles the dictionary and Notifications with the server's list of counts; a failed
        /// or cancelled download leaves both unchanged.
        /// </summary>
        private void wcSamplesReady_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            var counts = JsonConvert.DeserializeObject<List<ProductSampleReadyForMarkupCount>>(e.Result);

            // Entries whose key no longer appears in the response are dropped from both
            // collections; ToList copies the matches first, so the dictionary is not changed while
            // it is being enumerated.
            foreach (var notifyItem in SamplesReadyNotifications.Where(v =>
                 counts.All(c => 
                     $"{c.ProductId}~{c.CreatedByClient}~{c.AgentName}" != v.Key)).ToList())
            {
                SamplesReadyNotifications.Remove(notifyItem.Key);
                Notifications.Remove(notifyItem.Value);
            }

            foreach (var sampleCount in counts)
            {
                NotificationMessage notifcation = null;
                var key = $"{sampleCount.ProductId}~{sampleCount.CreatedByClient}~{sampleCount.AgentName}";
                if (!SamplesReadyNotifications.ContainsKey(key))
                {
                    // For product "Sheep", agent "X" and CreatedByClient false, the singular
                    // format becomes "{0} Sheep sample ready for markup (X)". The plural, made by
                    // replacing "sample", reads "3 Sheep samples ready for markup (X)" at a count
                    // of 3.
                    var sampleReadyForMarkupMessage = new StringBuilder();
                    sampleReadyForMarkupMessage.Append("{0} ");
                    if (sampleCount.CreatedByClient)
                    {
                        sampleReadyForMarkupMessage.Append("END User ");
                    }
                    sampleReadyForMarkupMessage.Append($"{sampleCount.ProductName}");
                    sampleReadyForMarkupMessage.Append(@" sample ready for markup");
                    sampleReadyForMarkupMessage.Append($" ({sampleCount.AgentName})");
                    notifcation = new NotificationMessage(sampleReadyForMarkupMessage.ToString(), sampleReadyForMarkupMessage.ToString().Replace(@"sample", @"samples"));
                    SamplesReadyNotifications.Add(key, notifcation);
                    Notifications.Add(notifcation);
                }
                else
                {
                    notifcation = SamplesReadyNotifications[key];
                }
                notifcation.SampleCount = sampleCount.SamplesCount;

                // An entry with zero samples is taken off the screen but kept in the dictionary,
                // so a later count reuses it and adds it back to the visible list.
                if (notifcation.SampleCount == 0)
                {
                    Notifications.Remove(notifcation);
                }
                else if (!Notifications.Contains(notifcation))
                {
                    Notifications.Add(notifcation);
                }
            }
        }

        /// <summary>
        /// Keeps at most one rejected-count message: a count of 0 removes it, a positive count
        /// creates it if it is missing, and the count is then copied in. For example, 0 followed by
        /// 2 adds "There are 2 samples with issues", and a later 1 updates the same item to "There
        /// is 1 sample with issues".
        /// </summary>
        private void wcRejected_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            var count = JsonConvert.DeserializeObject<int>(e.Result);
            if (RejectedNotification != null && count == 0)
            {
                Notifications.Remove(RejectedNotification);
                RejectedNotification = null;
            }

            if (RejectedNotification == null && count > 0)
            {
                RejectedNotification = new NotificationMessage(@"There is {0} sample with issues",@"There are {0} samples with issues");
                Notifications.Add(RejectedNotification);
            }
            if (RejectedNotification != null)
            {
                RejectedNotification.SampleCount = count;
            }
        }

        /// <summary>
        /// Follows the same add, update and remove rules as the rejected handler, applied to
        /// ReferredNotification.
        /// </summary>
        private void wcReferred_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error != null || e.Cancelled)
            {
                return;
            }
            var count = JsonConvert.DeserializeObject<int>(e.Result);
            if (ReferredNotification != null && count == 0)
            {
                Notifications.Remove(ReferredNotification);
                ReferredNotification = null;
            }

            if (ReferredNotification == null && count > 0)
            {
                ReferredNotification = new NotificationMessage(@"There is {0} referred sample",@"There are {0} referred samples");
                Notifications.Add(ReferredNotification);
            }
            if (ReferredNotification != null)
            {
                ReferredNotification.SampleCount = count;
            }
        }

        /// <summary>
        /// Can be called without a connection; the notification state is cleared and the markup
        /// delay stopped either way, so a later Connect starts from an empty list.
        /// </summary>
        public void Disconnect()
        {
            if (connection != null)
            {
                // Stop the connection
                connection.Stop();
                // Remove the connection to the Hub
                myHub = null;
                connection = null;
            }

            SamplesReadyNotifications.Clear();
            Notifications.Clear();
            RejectedNotification = null;
            ReferredNotification = null;
            srmDelay.StopDelay();
        }
    }
}
