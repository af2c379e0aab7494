/*
 * Holds the desktop client's process-wide web session state and builds configured web clients for
 * the sync API. AppStartup sets environment flags from the deployment activation query or from
 * command-line switches. UrlBase turns those flags, or a configured override, into the base that
 * BuildUri prefixes. ReturnWebClient attaches the TGID token, which the login completion handlers
 * take from response headers and store alongside the deserialized staff, client or rep. Each async
 * call passes its continuation as the WebClient user state, and the matching handler unsubscribes,
 * disposes the client and invokes it.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using DalbeNia.Web.Models;

namespace FecpakG2DataSync.Helpers
{
    public static class WebFactory
    {
        /// <summary>
        /// Must run before any URL is built, because UrlBase reads the flags set here. A
        /// network-deployed run uses only the activation query and ignores command-line arguments.
        /// Otherwise each switch must match exactly, case-insensitively, including its leading
        /// slash. When neither source has values, the flags keep their false defaults.
        /// </summary>
        public static void AppStartup( StartupEventArgs e )
        {
            if ( System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed )
            {
                if ( System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri != null )
                {
                    var query = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
                    if ( !string.IsNullOrWhiteSpace( query ) )
                    {
                        // Matching is by lowercase substring, so one token can set several flags.
                        // A query containing "prerelease" sets IsPreRelease, and "?uat&pilot" sets
                        // both IsUat and IsPilot; UrlBase then picks UAT because it checks UAT
                        // before pilot.
                        query = query.ToLower();
                        IsLocal = query.Contains( "local" );
                        IsDev = query.Contains( "dev" );
                        IsStaging = query.Contains( "stage" );
                        IsPreRelease = query.Contains( "pre" );
                        IsUat = query.Contains( "uat" );
                        IsPilot = query.Contains( "pilot" );
                        ShowImages = query.Contains( "showimages" );
                        SimulateICD = query.Contains( "simulate" );
                    }
                }
            }
            else if ( e.Args.Length > 0 )
            {
                // For example, the arguments /DEV /pilot set IsDev and IsPilot, and UrlBase
                // returns the dev base because dev is checked first. The arguments -dev and
                // /development set nothing.
                IsLocal = e.Args.Where( v => string.Equals( v, "/local", StringComparison.OrdinalIgnoreCase ) ).Any();
                IsDev = e.Args.Where( v => string.Equals( v, "/dev", StringComparison.OrdinalIgnoreCase ) ).Any();
                var staging = e.Args.Where( v => string.Equals( v, "/stage", StringComparison.OrdinalIgnoreCase ) );
                IsStaging = staging.Any();
                var prerelease = e.Args.Where( v => string.Equals( v, "/pre", StringComparison.OrdinalIgnoreCase ) );
                IsPreRelease = prerelease.Any();
                IsUat = e.Args.Where( v => string.Equals( v, "/uat", StringComparison.OrdinalIgnoreCase ) ).Any();
                IsPilot = e.Args.Where( v => string.Equals( v, "/pilot", StringComparison.OrdinalIgnoreCase ) ).Any();
                ShowImages = e.Args.Where( v => string.Equals( v, "/showimages", StringComparison.OrdinalIgnoreCase ) ).Any();
                SimulateICD = e.Args.Where(v => string.Equals(v, "/simulate", StringComparison.OrdinalIgnoreCase)).Any();
            }
        }

        /// <summary>
        /// The API base URL.
        /// </summary>
        public static string UrlBase
        {
            // A base given by the "UrlBase" app setting (or assigned here) wins, so a server on
            // this machine can be used. Otherwise order decides the winner when several flags are
            // set: local, staging, dev, pre-release, UAT, pilot, then production as the default.
            get
            {
                if ( !string.IsNullOrWhiteSpace( _urlBaseSetting ) )
                {
                    return _urlBaseSetting;
                }

                if ( IsLocal )
                {
                    return _localUrlBase;
                }

                if ( IsStaging )
                {
                    return _stagingUrlBase;
                }

                if ( IsDev )
                {
                    return _devUrlBase;
                }

                if ( IsPreRelease )
                {
                    return _preReleaseUrlBase;
                }

                if ( IsUat )
                {
                    return _uatUrlBase;
                }

                if ( IsPilot )
                {
                    return _pilotUrlBase;
                }

                return _prodUrlBase;
            }
            // Assigning a non-blank value overrides every flag, and assigning null or whitespace
            // hands the choice back to the flags.
            set { _urlBaseSetting = value; }
        }

        /// <summary>
        /// Session token: the login handlers set it from the TGID response header, ReturnWebClient
        /// sends it as a TGID request header, and Logout clears it.
        /// </summary>
        public static string TGID
        {
            get { return _TGID; }
            set { _TGID = value; }
        }

        /// <summary>
        /// The client logged in. Only one person can be logged in at a time.
        /// </summary>
        public static ClientAuth Client { get; set; }

        /// <summary>
        /// The rep logged in. Only one person can be logged in at a time.
        /// </summary>
        public static RepInformation Rep { get; set; }

        /// <summary>
        /// For Rep: the selected client id to complete orders for.
        /// </summary>
        public static int RepClientId { get; set; }

        public static StaffInformation Staff { get; set; }
        public static StaffInformation AdminStaff { get; set; }

        /// <summary>
        /// True only when both staff records are set and their ids differ. Right after an admin
        /// login, Staff and AdminStaff are the same object, so this is false.
        /// </summary>
        public static bool IsImpersonating { get { if ( AdminStaff != null && Staff != null ) { return Staff.StaffId != AdminStaff.StaffId; } else { return false; } } }

        public static int? StaffClientId { get; set; }

        /// <summary>
        /// The trainee logged in. Only one person can be logged in at a time.
        /// </summary>
        public static TraineeInformation Trainee { get; set; }

        /// <summary>
        /// Gets the AgentId for the current client.
        /// </summary>
        public static int AgentId
        {
            // Staff wins when it has an agent id; otherwise the client's agent id is used, and 0
            // means neither has one. For example, Staff with a null AgentId and Client with 7
            // gives 7.
            get
            {
                int agentId = 0;
                if ( Staff != null && Staff.AgentId.HasValue )
                {
                    agentId = Staff.AgentId.Value;
                }
                else if ( Client != null )
                {
                    if ( Client.AgentId.HasValue )
                    {
                        agentId = Client.AgentId.Value;
                    }
                }
                return agentId;
            }
        }

        /// <summary>
        /// Disconnects both hub clients before clearing the token and the client, staff, admin and
        /// rep sessions. The next ReturnWebClient call therefore sends no TGID header.
        /// </summary>
        public static void Logout()
        {
            StaffHubClient.Instance.Disconnect();
            NotificationHubClient.Instance.Disconnect();

            TGID = null;
            Client = null;
            Staff = null;
            AdminStaff = null;
            Rep = null;
        }

        /// <summary>
        /// Read once when the type is initialised. It is null when the setting is absent, and
        /// UrlBase then falls back to the flags.
        /// </summary>
        private static string _urlBaseSetting = System.Configuration.ConfigurationManager.AppSettings["UrlBase"];
        private static string _localUrlBase = "https://localhost:44300/";
        private static string _devUrlBase = "https://dev.sync-api.example/";
        private static string _stagingUrlBase = "https://staging.sync-api.example/";
        private static string _preReleaseUrlBase = "https://prerelease.sync-api.example/";
        private static string _uatUrlBase = "https://uat.sync-api.example/";
        private static string _pilotUrlBase = "https://pilot.sync-api.example/";
        private static string _prodUrlBase = "https://sync-api.example/";

        /// <summary>
        /// Controls whether or not app is in LOCAL or PROD mode.
        /// </summary>
        public static bool IsLocal = false;
        /// <summary>
        /// Controls whether or not app is in DEV or PROD mode.
        /// </summary>
        public static bool IsDev = false;
        /// <summary>
        /// Controls whether or not app is in STAGE or PROD mode.
        /// </summary>
        public static bool IsStaging = false;
        /// <summary>
        /// Controls whether or not app is in PROD or PREPROD mode to validate APIs before release.
        /// </summary>
        public static bool IsPreRelease = false;
        public static bool IsUat = false;
        public static bool IsPilot = false;
        public static bool ShowImages = false;
        public static bool SimulateICD = false;
        /// <summary>
        /// For debugging purpose - store image byte array in disk
        /// </summary>
        public static bool SaveRawImages = false;

        private static string _TGID = null;

        /// <summary>
        /// Return a configured WebClient.
        /// </summary>
        /// <returns></returns>
        public static CysavelWebClient ReturnWebClient()
        {
            // Resolves the base host up front. Any failure here, including an invalid UrlBase, is
            // swallowed, so a web client is still returned.
            try
            {
                var uri = new Uri( UrlBase );
                Dns.GetHostEntry( uri.Host );
            }
            catch { }

            // A process-wide limit on connections per host, set again on every call.
            ServicePointManager.DefaultConnectionLimit = 15;

            // The caller owns the returned client; the completion handlers in this class dispose
            // it after use.
            var wc = new CysavelWebClient();
            wc.Headers.Add( "Content-Type", "application/json" );
            // UTF-8 is used for the string bodies sent and received by the UploadString and
            // DownloadString calls.
            wc.Encoding = System.Text.Encoding.UTF8;
            if ( !string.IsNullOrWhiteSpace( TGID ) )
            {
                wc.Headers.Add( "TGID", TGID );
            }

            return wc;
        }

        /// <summary>
        /// Build a URI from a relative address and replaceable parameters.
        /// </summary>
        /// <param name="relativeAddress">The relative address.</param>
        /// <param name="args">The replaceable parameters.</param>
        /// <returns></returns>
        public static Uri BuildUri( string relativeAddress, params object[] args )
        {
            // string.Format fills the placeholders in relativeAddress, so literal braces must be
            // doubled, and a placeholder index beyond args throws FormatException.
            return BuildUri( string.Format( relativeAddress, args ) );
        }

        /// <summary>
        /// Build a URI from a relative address.
        /// </summary>
        /// <param name="relativeAddress"></param>
        /// <returns></returns>
        public static Uri BuildUri( string relativeAddress )
        {
            // Plain concatenation, and the built-in bases end in a slash, so relative addresses
            // should not start with one. "api/x" yields the base followed by api/x, while "/api/x"
            // yields a double slash.
            return new Uri( UrlBase + relativeAddress );
        }

        /// <summary>
        /// Issues a GET to the staff reset endpoint with the username escaped. The continuation is
        /// passed as UserState so the shared completion handler can reach it.
        /// </summary>
        public static void ForgotPasswordStaff( string username, Action<bool, Exception> continuation )
        {
            WebClient wc = ReturnWebClient();
            wc.DownloadStringCompleted += ForgotPassword_wcStaff_DownloadStringCompleted;
            wc.DownloadStringAsync( BuildUri( "api/accountapi/ForgotPasswordStaff/?staffUsername=" + Uri.EscapeDataString( username ) ), continuation );
        }
        /// <summary>
        /// Unsubscribes first and reads the JSON boolean body only when no error occurred. It then
        /// disposes the client and calls the continuation with (false, error) on failure or
        /// (result, null) on success.
        /// </summary>
        static void ForgotPassword_wcStaff_DownloadStringCompleted( object sender, DownloadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ForgotPassword_wcStaff_DownloadStringCompleted;

            bool forgot = false;

            if ( e.Error == null )
            {
                forgot = JsonConvert.DeserializeObject<bool>( e.Result );
            }

            wc.Dispose();

            ((Action<bool, Exception>)e.UserState)( forgot, e.Error );
        }

        /// <summary>
        /// Same flow as ForgotPasswordStaff, but keyed by the client's email.
        /// </summary>
        public static void ForgotPasswordClient( string email, Action<bool, Exception> continuation )
        {
            WebClient wc = ReturnWebClient();
            wc.DownloadStringCompleted += ForgotPassword_wcClient_DownloadStringCompleted;
            wc.DownloadStringAsync( BuildUri( "api/accountapi/ForgotPasswordClient/?clientemail=" + Uri.EscapeDataString( email ) ), continuation );
        }
        static void ForgotPassword_wcClient_DownloadStringCompleted( object sender, DownloadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ForgotPassword_wcClient_DownloadStringCompleted;

            bool forgot = false;

            if ( e.Error == null )
            {
                forgot = JsonConvert.DeserializeObject<bool>( e.Result );
            }

            wc.Dispose();

            ((Action<bool, Exception>)e.UserState)( forgot, e.Error );
        }

        /// <summary>
        /// Same flow, with the value sent as the rep username query parameter.
        /// </summary>
        public static void ForgotPasswordRep( string email, Action<bool, Exception> continuation )
        {
            WebClient wc = ReturnWebClient();
            wc.DownloadStringCompleted += ForgotPassword_wcRep_DownloadStringCompleted;
            wc.DownloadStringAsync( BuildUri( "api/accountapi/ForgotPasswordRep/?repusername=" + Uri.EscapeDataString( email ) ), continuation );
        }
        static void ForgotPassword_wcRep_DownloadStringCompleted( object sender, DownloadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.DownloadStringCompleted -= ForgotPassword_wcRep_DownloadStringCompleted;

            bool forgot = false;

            if ( e.Error == null )
            {
                forgot = JsonConvert.DeserializeObject<bool>( e.Result );
            }

            wc.Dispose();

            ((Action<bool, Exception>)e.UserState)( forgot, e.Error );
        }

        /// <summary>
        /// Handles a staff login POST whose UserState is an Action&lt;bool, bool, Exception&gt;
        /// receiving (login succeeded, password step passed, error).
        /// </summary>
        static void WcStaff_UploadStringCompleted( object sender, UploadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= WcStaff_UploadStringCompleted;

            bool success = false;

            if ( e.Error == null )
            {
                // TGID is overwritten even when the header is missing, so a failed login clears
                // any earlier token. A login counts as successful only when the header is
                // non-blank.
                TGID = wc.ResponseHeaders.Get( "TGID" );
                if ( !string.IsNullOrWhiteSpace( TGID ) )
                {
                    Staff = JsonConvert.DeserializeObject<StaffInformation>( e.Result );
                    // An admin login stores the same object as AdminStaff, which IsImpersonating
                    // compares against Staff; a non-admin login clears AdminStaff.
                    if ( Staff.IsAdmin )
                    {
                        AdminStaff = Staff;
                    }
                    else
                    {
                        AdminStaff = null;
                    }
                    success = true;
                    ShowImages = true;
                }
            }

            wc.Dispose();

            // Staff is checked again because a response body of JSON null deserializes to null.
            if ( success && Staff != null )
            {
                if ( Staff.MustChangePassword )
                {
                    EventHandler cpwClosed = null;
                    cpwClosed = ( s, ev ) =>
                    {
                        Window tw = (s as Window);
                        tw.Closed -= cpwClosed;

                        bool returnSuccess = true;
                        if ( !tw.DialogResult.HasValue || !tw.DialogResult.Value )
                        {
                            returnSuccess = false;
                            MessageBox.Show( "Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password." );
                        }
                        ((Action<bool, bool, Exception>)e.UserState)( success, returnSuccess, null );

                        // Connect to SignalR
                        StaffHubClient.Instance.Connect();
                        NotificationHubClient.Instance.Connect();
                    };

                    DoChangePassword();
                }
                else
                {
                    ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );

                    // Connect to SignalR
                    StaffHubClient.Instance.Connect();
                    // The hubs connect only after a successful staff login, and only once the
                    // continuation has run; Logout disconnects them.
                    NotificationHubClient.Instance.Connect();
                }
            }
            else
            {

                ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );
            }
        }

        static void DoChangePassword()
        {
        }

        /// <summary>
        /// Same flow as the staff handler, but for a client login. It sets Client, leaves
        /// ShowImages and AdminStaff untouched and connects no hubs.
        /// </summary>
        static void WcClient_UploadStringCompleted( object sender, UploadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= WcClient_UploadStringCompleted;

            bool success = false;

            if ( e.Error == null )
            {
                // As with staff, a missing header clears the earlier token and fails the login.
                TGID = wc.ResponseHeaders.Get( "TGID" );
                if ( !string.IsNullOrWhiteSpace( TGID ) )
                {
                    Client = JsonConvert.DeserializeObject<ClientAuth>( e.Result );
                    success = true;
                }
            }

            wc.Dispose();

            if ( success && Client != null )
            {
                if ( Client.MustChangePassword )
                {
                    EventHandler cpwClosed = null;
                    cpwClosed = ( s, ev ) =>
                    {
                        Window tw = (s as Window);
                        tw.Closed -= cpwClosed;

                        bool returnSuccess = true;
                        if ( !tw.DialogResult.HasValue || !tw.DialogResult.Value )
                        {
                            returnSuccess = false;
                            MessageBox.Show( "Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password." );
                        }

                        ((Action<bool, bool, Exception>)e.UserState)( success, returnSuccess, null );
                    };

                    DoChangePassword();
                }
                else
                {
                    ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );
                }
            }
            else
            {

                ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );
            }
        }

        /// <summary>
        /// Wraps the credentials in a LoginModel and hands off to the overload below.
        /// </summary>
        public static void LoginRep( string username, string password, Action<bool, bool, Exception> continuation )
        {
            LoginRep( new LoginModel() { UserName = username, Password = password }, continuation );
        }
        /// <summary>
        /// POSTs the model as JSON. The continuation travels as UserState to
        /// WcRep_UploadStringCompleted, which reads it back once the response arrives.
        /// </summary>
        public static void LoginRep( LoginModel loginModel, Action<bool, bool, Exception> continuation )
        {
            WebClient wc = ReturnWebClient();
            wc.UploadStringCompleted += WcRep_UploadStringCompleted;
            wc.UploadStringAsync( BuildUri( "api/accountapi/loginrep" ), "POST", JsonConvert.SerializeObject( loginModel ), continuation );
        }
        /// <summary>
        /// Rep variant of the login handler: it stores Rep on success and connects no hubs. On
        /// failure the continuation receives (false, true, error), where error is null when only
        /// the TGID header was missing.
        /// </summary>
        static void WcRep_UploadStringCompleted( object sender, UploadStringCompletedEventArgs e )
        {
            var wc = (WebClient)sender;
            wc.UploadStringCompleted -= WcRep_UploadStringCompleted;

            bool success = false;

            if ( e.Error == null )
            {
                TGID = wc.ResponseHeaders.Get( "TGID" );
                if ( !string.IsNullOrWhiteSpace( TGID ) )
                {
                    Rep = JsonConvert.DeserializeObject<RepInformation>( e.Result );
                    success = true;
                }
            }

            wc.Dispose();

            if ( success && Rep != null )
            {
                if ( Rep.MustChangePassword )
                {
                    EventHandler cpwClosed = null;
                    cpwClosed = ( s, ev ) =>
                    {
                        Window tw = (s as Window);
                        tw.Closed -= cpwClosed;

                        bool returnSuccess = true;
                        if ( !tw.DialogResult.HasValue || !tw.DialogResult.Value )
                        {
                            returnSuccess = false;
                            MessageBox.Show( "Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password." );
                        }

                        ((Action<bool, bool, Exception>)e.UserState)( success, returnSuccess, null );
                    };

                    DoChangePassword();
                }
                else
                {
                    ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );
                }
            }
            else
            {

                ((Action<bool, bool, Exception>)e.UserState)( success, true, e.Error );
            }
        }

        /// <summary>
        /// Uses Json.NET default settings, the same ones the login handlers use to read responses.
        /// </summary>
        public static string SerializeObject( object value )
        {
            return JsonConvert.SerializeObject( value );
        }

        /// <summary>
        /// Throws on malformed JSON, and JSON null yields the default value of TResult.
        /// </summary>
        public static TResult DeserializeObject<TResult>( string value )
        {
            return JsonConvert.DeserializeObject<TResult>( value );
        }
    }
}
