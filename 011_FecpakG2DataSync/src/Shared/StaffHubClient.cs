/*
 * Keeps one lazily created SignalR client for the staff hub, which mirrors the server's
 * active-staff list in an observable collection for the UI. Each entry pairs a string key with a
 * two-string tuple. The hub can replace the whole list, add one entry or remove one by key, and
 * each change is queued on the WPF dispatcher. Connect builds the connection once and resets both
 * fields when Start fails. Disconnect stops the connection but leaves the collections as they are.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.AspNet.SignalR.Client;
using System.Net;
using FecpakG2DataSync.Helpers;
using App = System.Windows.Application;

namespace FecpakG2DataSync.Shared
{
    public class StaffHubClient
    {
        private static StaffHubClient _instance;
        private HubConnection connection;
        private IHubProxy myHub;

        private ObservableCollection<KeyValuePair<string,Tuple<string,string>>> _ActiveStaff = new ObservableCollection<KeyValuePair<string,Tuple<string, string>>>();
        private ObservableCollection<KeyValuePair<string, string>> _Notifications = new ObservableCollection<KeyValuePair<string, string>>();

        private StaffHubClient()
        {

        }

        public static StaffHubClient Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StaffHubClient();
                }
                return _instance;
            }
        }

        public ObservableCollection<KeyValuePair<string,Tuple<string, string>>> ActiveStaff
        {
            get { return _ActiveStaff; }
        }

        public ObservableCollection<KeyValuePair<string, string>> Notfications
        {
            get { return _Notifications; }
        }

        public void Connect()
        {
            if (connection == null)
            {
                connection = new HubConnection(WebFactory.UrlBase);
                connection.Proxy = CysavelWebClient.GetProxy();
                const string hubName = "StaffHub";

                if (myHub == null)
                {
                    myHub = connection.CreateHubProxy(hubName);

                    // Entries are appended as received, without checking whether the key is
                    // already present.
                    myHub.On<KeyValuePair<string,Tuple<string,string>>>("newActiveStaff", (aMessage) =>
                    {
                        Action action = () =>
                        {
                            ActiveStaff.Add(aMessage);
                        };
                        App.Current.Dispatcher.BeginInvoke(action);
                    });

                    myHub.On<string>("removeActiveStaff", (aMessage) =>
                    {
                        Action action = () =>
                        {
                            // Only the first entry with the given key is removed; an unknown key
                            // leaves the list unchanged.
                            var users = ActiveStaff.Where(v => v.Key == aMessage);
                            if (users.Any())
                            {
                                ActiveStaff.Remove(users.First());
                            }
                        };
                        App.Current.Dispatcher.BeginInvoke(action);
                    });

                    // A full snapshot: the list is cleared and refilled from the dictionary inside
                    // one dispatcher action, so the old and new lists are never interleaved with
                    // other queued changes.
                    myHub.On<IDictionary<string, Tuple<string,string>>>("activeStaff", (aMessage) =>
                    {
                        Action action = () =>
                        {
                            ActiveStaff.Clear();
                            foreach (var staff in aMessage)
                            {
                                ActiveStaff.Add(staff);
                            }
                        };
                        App.Current.Dispatcher.BeginInvoke(action);
                    });
                }

                // The TGID value from WebFactory is sent as a cookie for the hub base URI, set
                // before Start.
                connection.CookieContainer = new CookieContainer();
                connection.CookieContainer.Add(new Uri(WebFactory.UrlBase), new Cookie("TGID", WebFactory.TGID));

                try
                {
                    connection.Start().Wait();
                }
                catch
                {
                    myHub = null;
                    connection = null;
                    throw;
                }
            }
        }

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
        }
    }
}
