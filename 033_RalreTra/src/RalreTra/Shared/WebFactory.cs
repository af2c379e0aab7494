/*
 * Sets up process-wide networking and culture settings at startup and reads environment and
 * diagnostic flags from either the ClickOnce activation query or the command line. Most properties
 * forward to the static state held by FecpakG2DataSync.Helpers.WebFactory, so the sync code and
 * this UI layer see the same session. Staff, client, rep and trainee sign-in, and the
 * forgot-password calls, each create a web client, attach a one-shot completion handler and pass
 * the caller's continuation as the request's user state. Each completion handler detaches itself,
 * parses the reply, stores the identity and TGID, and may cache credentials for offline use, run
 * database migrations or show a change-password dialog before calling the continuation. A refused
 * sign-in whose 403 reply carries a set marker message ends the process.
 */
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.MigrationUpdater;
using FecpakG2DataSync.Shared;
using FecpakG2DataSync.Sync;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Markup;
using DalbeNia.Web.Models;
using ObvoTia.Helpers;
using RalreTra.Login;
using RalreTra.Models;

namespace RalreTra.Shared
{
	public static class WebFactory
	{

		/// <summary>
		/// Local copy of the session token; the TGID setter writes both this field and the helper,
		/// and the getter reads only this field.
		/// </summary>
		private static string _TGID;
		/// <summary>
		/// Runs three steps in order: forcing TLS 1.2, fixing the WPF language, then setting the
		/// flags. Flags are assigned only when there is a non-blank activation query or at least
		/// one command-line argument; otherwise they keep whatever values they had.
		/// </summary>
		public static void AppStartup(StartupEventArgs e)
		{
			// Process-wide and affects every later ServicePointManager connection, so it must run
			// before the first request is made.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
			// WPF elements otherwise default to en-US for binding formats; this makes dates and
			// numbers follow the user's current culture.
			FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
			// A network-deployed (ClickOnce) app takes its flags from the query string of the URL
			// it was launched from, not from command-line arguments.
			if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
			{
				if (System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri != null)
				{
					var append = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.ActivationUri.Query;
					if (!string.IsNullOrWhiteSpace(append))
					{
						// Lowercasing makes the checks case-insensitive, and the checks below use
						// substring matching, so one word can set several flags. For example, a
						// query containing "predev" sets both IsPreRelease and IsDev.
						append = append.ToLower();
						FecpakG2DataSync.Helpers.WebFactory.IsLocal = append.Contains("local");
						FecpakG2DataSync.Helpers.WebFactory.IsDev = append.Contains("dev");
						FecpakG2DataSync.Helpers.WebFactory.IsStaging = append.Contains("stage");
						FecpakG2DataSync.Helpers.WebFactory.IsPreRelease = append.Contains("pre");
						FecpakG2DataSync.Helpers.WebFactory.IsUat = append.Contains("uat");
						FecpakG2DataSync.Helpers.WebFactory.IsPilot = append.Contains("pilot");
						FecpakG2DataSync.Helpers.WebFactory.ShowImages = append.Contains("showimages");
						FecpakG2DataSync.Helpers.WebFactory.SimulateICD = append.Contains("simulate");
						FecpakG2DataSync.Helpers.WebFactory.SaveRawImages = append.Contains("saverawimages");
					}
				}
			}
			else
			{
				// Command-line flags must match a whole argument including the slash, ignoring
				// case, so "/DEV" sets IsDev but "dev" does not. Every flag is reassigned, true or
				// false, once any argument is present.
				if (e.Args.Length > 0)
				{
					FecpakG2DataSync.Helpers.WebFactory.IsLocal = e.Args.Where((v) => string.Equals(v, "/local", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.IsDev = e.Args.Where((v) => string.Equals(v, "/dev", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.IsStaging = e.Args.Where((v) => string.Equals(v, "/stage", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.IsPreRelease = e.Args.Where((v) => string.Equals(v, "/pre", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.IsUat = e.Args.Where((v) => string.Equals(v, "/uat", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.IsPilot = e.Args.Where((v) => string.Equals(v, "/pilot", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.ShowImages = e.Args.Where((v) => string.Equals(v, "/showimages", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.SimulateICD = e.Args.Where((v) => string.Equals(v, "/simulate", StringComparison.OrdinalIgnoreCase)).Any();
					FecpakG2DataSync.Helpers.WebFactory.SaveRawImages = e.Args.Where((v) => string.Equals(v, "/saverawimages", StringComparison.OrdinalIgnoreCase)).Any();
				}
			}
		}

		/// <summary>
		/// Read-only; BuildUri prefixes every relative address with this value.
		/// </summary>
		public static string UrlBase
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.UrlBase; }
		}

		/// <summary>
		/// This and the flag properties below hold no state of their own: setting one changes the
		/// shared helper's value, which the sync code also reads.
		/// </summary>
		public static bool IsLocal
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsLocal; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsLocal = value; }
		}

		public static bool IsDev
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsDev; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsDev = value; }
		}

		public static bool IsStaging
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsStaging; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsStaging = value; }
		}

		public static bool IsPreRelease
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsPreRelease; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsPreRelease = value; }
		}

		public static bool IsUat
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsUat; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsUat = value; }
		}

		public static bool IsPilot
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsPilot; }
			set { FecpakG2DataSync.Helpers.WebFactory.IsPilot = value; }
		}

		public static bool ShowImages
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.ShowImages; }
			set { FecpakG2DataSync.Helpers.WebFactory.ShowImages = value; }
		}

		public static bool SimulateICD
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.SimulateICD; }
			set { FecpakG2DataSync.Helpers.WebFactory.SimulateICD = value; }
		}

		public static bool SaveRawImages
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.SaveRawImages; }
			set { FecpakG2DataSync.Helpers.WebFactory.SaveRawImages = value; }
		}

		/// <summary>
		/// The private setter means only sign-in and Logout code in this class can change the
		/// token. Setting it also pushes the value into the shared helper for use on later
		/// requests.
		/// </summary>
		public static string TGID { get { return _TGID; } private set { _TGID = value; FecpakG2DataSync.Helpers.WebFactory.TGID = value; } }

		/// <summary>
		/// Identity properties with private setters are written only by the login handlers and
		/// Logout below.
		/// </summary>
		public static ClientAuth Client
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.Client; }
			private set { FecpakG2DataSync.Helpers.WebFactory.Client = value; }
		}

		public static RepInformation Rep
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.Rep; }
			private set { FecpakG2DataSync.Helpers.WebFactory.Rep = value; }
		}

		/// <summary>
		/// Publicly settable, unlike the identity properties, and stored in the shared helper.
		/// </summary>
		public static int RepClientId
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.RepClientId; }
			set { FecpakG2DataSync.Helpers.WebFactory.RepClientId = value; }
		}

		public static StaffInformation Staff
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.Staff; }
			private set { FecpakG2DataSync.Helpers.WebFactory.Staff = value; }
		}

		public static StaffInformation AdminStaff
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.AdminStaff; }
			private set { FecpakG2DataSync.Helpers.WebFactory.AdminStaff = value; }
		}

		/// <summary>
		/// Read-only here; its value is determined entirely by the shared helper.
		/// </summary>
		public static bool IsImpersonating
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.IsImpersonating; }
		}

		public static TraineeInformation Trainee
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.Trainee; }
			private set { FecpakG2DataSync.Helpers.WebFactory.Trainee = value; }
		}

		/// <summary>
		/// Nullable and publicly settable, forwarded to the shared helper.
		/// </summary>
		public static int? StaffClientId
		{
			get { return FecpakG2DataSync.Helpers.WebFactory.StaffClientId; }
			set { FecpakG2DataSync.Helpers.WebFactory.StaffClientId = value; }
		}

		/// <summary>
		/// Disconnects both hubs before clearing the token, client, staff, admin staff and rep.
		/// Trainee, RepClientId and StaffClientId are not changed here.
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
		/// The callers in this class cast the result to WebClient, attach their own completion
		/// handler and dispose it in that handler.
		/// </summary>
		public static CysavelWebClient ReturnWebClient()
		{
			return FecpakG2DataSync.Helpers.WebFactory.ReturnWebClient();
		}

		/// <summary>
		/// Formats first, then prefixes. For example, ("api/x/{0}", 5) yields UrlBase + "api/x/5".
		/// The arguments are inserted as given, without escaping.
		/// </summary>
		public static Uri BuildUri(string relativeAddress, params object[] args)
		{
			return BuildUri(string.Format(relativeAddress, args));
		}

		public static Uri BuildUri(string relativeAddress)
		{
			// Plain string concatenation. The addresses used here have no leading slash, so the
			// result is only a well-formed path when UrlBase ends with "/".
			return new Uri(UrlBase + relativeAddress);
		}

		// The dialogs are made in methods of their own, so the sign-in code around them runs
		// (e.g. under test) where the window types cannot be loaded.
		private static void ShowConnectMessage()
		{
			// Modal; blocks the calling thread until the user dismisses it.
			MessageBox.Show("Please connect to the internet to Login", "Connect to the Internet");
		}

		/// <summary>
		/// The closed handler is attached before ShowDialog because ShowDialog blocks until the
		/// window closes. The login handlers pass 'S', 'C', 'R' or 'T' as userType.
		/// </summary>
		private static void ShowChangePassword(char userType, bool allowOfflineLogin, ClientAuth clientAuth, EventHandler closed)
		{
			Window cpw = new ChangePasswordWindow(userType, allowOfflineLogin, clientAuth);
			cpw.Closed += closed;
			cpw.ShowDialog();
		}

		#region water/virtual staff login, forgot password
		/// <summary>
		/// Forgot password for water staff
		/// </summary>
		/// <param name="username"></param>
		/// <param name="continuation">parameter one indicates if email was sent, parameter two indicates if there is an error with the email address, if the email is not already associated, it is an error</param>
		public static void ForgotPasswordStaff(string username, Action<bool, Exception> continuation)
		{
			// A null username is sent as an empty string, and the value is escaped for the query.
			// The continuation travels as UserState so the completion handler can reach it.
			var wc = (WebClient)ReturnWebClient();
			wc.DownloadStringCompleted += ForgotPassword_wcStaff_DownloadStringCompleted;
			wc.DownloadStringAsync(BuildUri($"api/accountapi/ForgotPasswordStaff/?staffUsername={Uri.EscapeDataString(username ?? string.Empty)}"), continuation);
		}

		/// <summary>
		/// Reads the reply body as a JSON bool only when the request succeeded, so on error the
		/// continuation gets (false, error). The client is disposed before the continuation runs.
		/// </summary>
		private static void ForgotPassword_wcStaff_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= ForgotPassword_wcStaff_DownloadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				success = JsonConvert.DeserializeObject<bool>(e.Result);
			}
			wc.Dispose();
			((Action<bool, Exception>)e.UserState)?.Invoke(success, e.Error);
		}

		/// <summary>
		/// Forgot password for water clients
		/// </summary>
		/// <param name="email"></param>
		/// <param name="continuation">parameter one indicates if email was sent, parameter two indicates if there is an error with the email address, if the email is not already associated, it is an error</param>
		public static void ForgotPasswordClient(string email, Action<bool, Exception> continuation)
		{
			// Same pattern as ForgotPasswordStaff, but sends the value as the clientemail query
			// parameter to the client endpoint.
			var wc = (WebClient)ReturnWebClient();
			wc.DownloadStringCompleted += ForgotPassword_wcClient_DownloadStringCompleted;
			wc.DownloadStringAsync(BuildUri($"api/accountapi/ForgotPasswordClient/?clientemail={Uri.EscapeDataString(email ?? string.Empty)}"), continuation);
		}

		/// <summary>
		/// Mirrors the staff handler: one-shot unsubscribe, a bool parsed only on success,
		/// disposal, then the continuation.
		/// </summary>
		private static void ForgotPassword_wcClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= ForgotPassword_wcClient_DownloadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				success = JsonConvert.DeserializeObject<bool>(e.Result);
			}
			wc.Dispose();
			((Action<bool, Exception>)e.UserState)?.Invoke(success, e.Error);
		}

		/// <summary>
		/// Forgot password for virtual reps
		/// </summary>
		/// <param name="email"></param>
		/// <param name="continuation">parameter one indicates if email was sent, parameter two indicates if there is an error with the email address, if the email is not already associated, it is an error</param>
		public static void ForgotPasswordRep(string email, Action<bool, Exception> continuation)
		{
			// The email argument is sent as the repusername query parameter.
			var wc = (WebClient)ReturnWebClient();
			wc.DownloadStringCompleted += ForgotPassword_wcRep_DownloadStringCompleted;
			wc.DownloadStringAsync(BuildUri($"api/accountapi/ForgotPasswordRep/?repusername={Uri.EscapeDataString(email ?? string.Empty)}"), continuation);
		}

		/// <summary>
		/// Same completion logic as the staff and client forgot-password handlers.
		/// </summary>
		private static void ForgotPassword_wcRep_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.DownloadStringCompleted -= ForgotPassword_wcRep_DownloadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				success = JsonConvert.DeserializeObject<bool>(e.Result);
			}
			wc.Dispose();
			((Action<bool, Exception>)e.UserState)?.Invoke(success, e.Error);
		}

		/// <summary>
		/// Login staff with credentials
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginStaff(string username, string password, Action<bool, bool, Exception> continuation, bool allowOfflineLogin)
		{
			// Wraps the credentials in a LoginModel; RememberMe keeps its default value.
			LoginStaff(new LoginModel() { UserName = username, Password = password }, continuation, allowOfflineLogin);
		}

		/// <summary>
		/// Login staff with credentials
		/// </summary>
		/// <param name="loginModel"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginStaff(LoginModel loginModel, Action<bool, bool, Exception> continuation, bool allowOfflineLogin)
		{
			// Offline sign-in is tried only when there is no connection and the caller allows it.
			// If no stored staff record matches the username and password, control falls through
			// to the connectivity check below, which fails the sign-in.
			if (!ConnectionChecker.IsConnectedToInternet() && allowOfflineLogin)
			{
				// A stored record matching the username and password restores the session without
				// any network call.
				var stored_sa = SharedSyncData.Instance.ReturnStaffAuth(loginModel.UserName, loginModel.Password);
				if (stored_sa != null)
				{
					TGID = stored_sa.TGID;
					Staff = stored_sa;
					// AdminStaff mirrors Staff only for admins and is cleared otherwise, so a
					// previous admin session cannot linger.
					if (Staff.IsAdmin)
					{
						AdminStaff = Staff;
					}
					else
					{
						AdminStaff = null;
					}
					// The main database is migrated only if its file already exists, while the
					// shared sync database is always migrated.
					if (File.Exists(Helper.DbFile))
					{
						MigrationUpdater.UpdateMainDatabase();
					}
					MigrationUpdater.UpdateSharedDataSyncDatabase();
					if (continuation != null)
					{
						// Called synchronously, before LoginStaff returns, unlike the online path.
						continuation(true, true, null);
					}
					return;
				}
			}

			// Reached when offline and either offline login is disallowed or no stored match was
			// found. The user sees a message and the continuation gets (false, false, null).
			if (!ConnectionChecker.IsConnectedToInternet())
			{
				ShowConnectMessage();
				if (continuation != null)
				{
					continuation(false, false, null);
				}
				return;
			}

			var wc = (WebClient)ReturnWebClient();
			// The handler reads this list by position, so the order continuation, loginModel,
			// allowOfflineLogin must be kept in step with WcStaff_UploadStringCompleted.
			var lParams = new List<object>() { continuation, loginModel, allowOfflineLogin };
			wc.UploadStringCompleted += WcStaff_UploadStringCompleted;
			// POSTs the LoginModel as JSON; the reply is handled in WcStaff_UploadStringCompleted.
			wc.UploadStringAsync(BuildUri("api/accountapi/loginstaff"), "POST", JsonConvert.SerializeObject(loginModel), lParams);
		}

		/// <summary>
		/// Login client with credentials
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginClient(string username, string password, Action<bool, bool, Exception> continuation, bool allowOfflineLogin)
		{
			LoginClient(new LoginModel() { UserName = username, Password = password }, continuation, allowOfflineLogin);
		}

		/// <summary>
		/// Login client with credentials
		/// </summary>
		/// <param name="loginModel"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginClient(LoginModel loginModel, Action<bool, bool, Exception> continuation, bool allowOfflineLogin)
		{
			// Same offline fallback as staff, but both databases are migrated unconditionally.
			if (!ConnectionChecker.IsConnectedToInternet() && allowOfflineLogin)
			{
				var stored_ca = ClientSyncData.Instance.ReturnClientAuth(loginModel.UserName, loginModel.Password);
				if (stored_ca != null)
				{
					TGID = stored_ca.TGID;
					Client = stored_ca;
					MigrationUpdater.UpdateMainDatabase();
					MigrationUpdater.UpdateSharedDataSyncDatabase();
					if (continuation != null)
					{
						continuation(true, true, null);
					}
					return;
				}
			}

			if (!ConnectionChecker.IsConnectedToInternet())
			{
				ShowConnectMessage();
				if (continuation != null)
				{
					continuation(false, false, null);
				}
				return;
			}

			var wc = (WebClient)ReturnWebClient();
			wc.UploadStringCompleted += WcClient_UploadStringCompleted;
			// Same positional order as the staff list and read the same way by
			// WcClient_UploadStringCompleted.
			var lParams = new List<object>() { continuation, loginModel, allowOfflineLogin };
			wc.UploadStringAsync(BuildUri("api/accountapi/loginclient"), "POST", JsonConvert.SerializeObject(loginModel), lParams);
		}

		/// <summary>
		/// Restores a session from a ClientAuth the caller already holds, with no network call.
		/// When clientAuth is null nothing happens and the continuation is not called.
		/// </summary>
		public static void LoginClientRemembered(ClientAuth clientAuth, Action<bool, bool, Exception> continuation)
		{
			if (clientAuth != null)
			{
				TGID = clientAuth.TGID;
				Client = clientAuth;
				MigrationUpdater.UpdateMainDatabase();
				MigrationUpdater.UpdateSharedDataSyncDatabase();
				if (continuation != null)
				{
					continuation(true, true, null);
				}
				return;
			}
		}

		/// <summary>
		/// Completes the online staff sign-in. Success requires no transport error and a non-blank
		/// TGID response header.
		/// </summary>
		private static void WcStaff_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.UploadStringCompleted -= WcStaff_UploadStringCompleted;
			var l = (List<object>)e.UserState;
			Action<bool, bool, Exception> continuation = (Action<bool, bool, Exception>)l[0];
			LoginModel loginModel = (LoginModel)l[1];
			bool allowOfflineLogin = (bool)l[2];
			bool success = false;
			if (e.Error == null)
			{
				// Assigned before the blank check, so a reply without the header still replaces
				// any earlier token with null or empty.
				TGID = wc.ResponseHeaders.Get("TGID");
				if (!string.IsNullOrWhiteSpace(TGID))
				{
					var res = JsonConvert.DeserializeObject<StaffAuth>(e.Result);
					Staff = res;
					if (Staff.IsAdmin)
					{
						AdminStaff = Staff;
					}
					else
					{
						AdminStaff = null;
					}
					MigrationUpdater.UpdateSharedDataSyncDatabase();
					success = true;
					// A successful online staff sign-in always turns ShowImages on, whatever the
					// startup flags said.
					ShowImages = true;
					// Credentials are cached only when no password change is pending and offline
					// login is allowed. The username and TGID are copied into the record first so
					// a later offline sign-in can restore the token from it.
					if (!Staff.MustChangePassword)
					{
						if (allowOfflineLogin)
						{
							res.Username = loginModel.UserName;
							res.TGID = TGID;
							SharedSyncData.Instance.StoreStaffAuth(loginModel.Password, res);
							if (File.Exists(Helper.DbFile))
							{
								MigrationUpdater.UpdateMainDatabase();
							}
							MigrationUpdater.UpdateSharedDataSyncDatabase();
						}
					}
				}
			}

			if (success && Staff != null)
			{
				if (Staff.MustChangePassword)
				{
					// Declared as null first so the lambda can refer to itself and detach from the
					// window's Closed event.
					EventHandler cpwClosed = null;
					cpwClosed = (s, ev) =>
					{
						Window w = (Window)s;
						w.Closed -= cpwClosed;
						bool doReturn = true;
						// A null or false DialogResult means the password was not changed. The
						// continuation then gets success true with false as its second argument,
						// and the hubs are still connected.
						if (!w.DialogResult.HasValue || !w.DialogResult.Value)
						{
							doReturn = false;
							MessageBox.Show("Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password.");
						}
						continuation?.Invoke(success, doReturn, null);
						StaffHubClient.Instance.Connect();
						NotificationHubClient.Instance.Connect();
					};
					ShowChangePassword('S', false, null, cpwClosed);
				}
				else
				{
					// e.Error is null on this branch, so the continuation gets (true, true, null).
					continuation?.Invoke(success, true, e.Error);
					StaffHubClient.Instance.Connect();
					NotificationHubClient.Instance.Connect();
				}
			}
			else
			{
				// If the error is the end-of-life marker the process exits here, so the
				// continuation never runs.
				CheckForEOLMessage(e.Error);
				continuation?.Invoke(success, true, e.Error);
			}
			// Runs after the continuation and, when the dialog was shown, after it closed, because
			// ShowDialog blocks.
			wc.Dispose();
		}

		/// <summary>
		/// Acts only on a 403 protocol error whose JSON body has a Message equal to the marker,
		/// ignoring case; then it exits with code 0. Any other error, including a body that is not
		/// valid JSON, returns without effect.
		/// </summary>
		private static void CheckForEOLMessage(Exception ex)
		{
			if (ex == null)
			{
				return;
			}
			WebException webEx = ex as WebException;
			if (webEx != null)
			{
				if (webEx.Status == WebExceptionStatus.ProtocolError)
				{
					var response = webEx.Response as HttpWebResponse;
					if (response != null)
					{
						if (response.StatusCode == HttpStatusCode.Forbidden)
						{
							var stream = response.GetResponseStream();
							byte[] data;
							using (MemoryStream ms = new MemoryStream())
							{
								stream.CopyTo(ms);
								data = ms.ToArray();
							}

							// The body is decoded as UTF-8 before parsing.
							var json = new UTF8Encoding().GetString(data);

							HttpErrorMessage m = null;
							try
							{
								m = JsonConvert.DeserializeObject<HttpErrorMessage>(json);
							}
							catch { }
							if (m != null)
							{
								if (String.Equals(m.Message, "~APPEOL~", StringComparison.OrdinalIgnoreCase))
								{
									Environment.Exit(0);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the user-state list before detaching. Unlike staff, the header TGID is always
		/// written into the parsed ClientAuth, and the whole record is assigned to Client.
		/// </summary>
		private static void WcClient_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			var l = (List<object>)e.UserState;
			Action<bool, bool, Exception> continuation = (Action<bool, bool, Exception>)l[0];
			LoginModel loginModel = (LoginModel)l[1];
			bool allowOfflineLogin = (bool)l[2];
			var wc = (WebClient)sender;
			wc.UploadStringCompleted -= WcClient_UploadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				TGID = wc.ResponseHeaders.Get("TGID");
				if (!string.IsNullOrWhiteSpace(TGID))
				{
					var res = JsonConvert.DeserializeObject<ClientAuth>(e.Result);
					res.TGID = TGID;
					Client = res;
					success = true;
					// The change-password flag is read through ClientInformation.
					if (!((ClientInformation)Client).MustChangePassword)
					{
						if (allowOfflineLogin)
						{
							res.Username = loginModel.UserName;
							// RememberMe is stored with the cached credentials. The main database
							// is migrated here without the file-existence check used for staff.
							res.RememberMe = loginModel.RememberMe;
							ClientSyncData.Instance.StoreClientAuth(loginModel.Password, res);
							MigrationUpdater.UpdateMainDatabase();
							MigrationUpdater.UpdateSharedDataSyncDatabase();
						}
					}
				}
			}

			if (success && Client != null)
			{
				if (((ClientInformation)Client).MustChangePassword)
				{
					EventHandler cpwClosed = null;
					cpwClosed = (s, ev) =>
					{
						Window w = (Window)s;
						w.Closed -= cpwClosed;
						bool doReturn = true;
						if (!w.DialogResult.HasValue || !w.DialogResult.Value)
						{
							doReturn = false;
							MessageBox.Show("Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password.");
						}
						continuation(success, doReturn, null);
					};
					// The username and token are filled in so the change-password dialog receives
					// a complete ClientAuth along with the offline-login setting.
					Client.Username = loginModel.UserName;
					Client.TGID = TGID;
					ShowChangePassword('C', allowOfflineLogin, Client, cpwClosed);
				}
				else
				{
					continuation?.Invoke(success, true, e.Error);
				}
			}
			else
			{
				CheckForEOLMessage(e.Error);
				continuation?.Invoke(success, true, e.Error);
			}
			wc.Dispose();
		}

		/// <summary>
		/// Login rep with credentials
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginRep(string username, string password, Action<bool, bool, Exception> continuation)
		{
			LoginRep(new LoginModel() { UserName = username, Password = password }, continuation);
		}

		/// <summary>
		/// Login rep with credentials
		/// </summary>
		/// <param name="loginModel"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginRep(LoginModel loginModel, Action<bool, bool, Exception> continuation)
		{
			// Unlike staff and client, there is no connectivity check and no offline path. The
			// continuation itself, not a list, is the user state.
			var wc = (WebClient)ReturnWebClient();
			wc.UploadStringCompleted += WcRep_UploadStringCompleted;
			wc.UploadStringAsync(BuildUri("api/accountapi/loginrep"), "POST", JsonConvert.SerializeObject(loginModel), continuation);
		}

		private static void WcRep_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			var wc = (WebClient)sender;
			wc.UploadStringCompleted -= WcRep_UploadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				TGID = wc.ResponseHeaders.Get("TGID");
				if (!string.IsNullOrWhiteSpace(TGID))
				{
					// Only Rep and TGID are set: no credentials are cached, no migrations run and
					// no hubs are connected.
					Rep = JsonConvert.DeserializeObject<RepInformation>(e.Result);
					success = true;
				}
			}

			// Disposed before the continuation or dialog runs, unlike the staff, client and
			// trainee handlers.
			wc.Dispose();

			if (success && Rep != null)
			{
				if (Rep.MustChangePassword)
				{
					EventHandler cpwClosed = null;
					cpwClosed = (s, ev) =>
					{
						Window w = (Window)s;
						w.Closed -= cpwClosed;
						bool doReturn = true;
						if (!w.DialogResult.HasValue || !w.DialogResult.Value)
						{
							doReturn = false;
							MessageBox.Show("Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password.");
						}
						((Action<bool, bool, Exception>)e.UserState).Invoke(success, doReturn, null);
					};
					// The dialog is given no ClientAuth, and offline login is off.
					ShowChangePassword('R', false, null, cpwClosed);
				}
				else
				{
					((Action<bool, bool, Exception>)e.UserState)?.Invoke(success, true, e.Error);
				}
			}
			else
			{
				CheckForEOLMessage(e.Error);
				((Action<bool, bool, Exception>)e.UserState)?.Invoke(success, true, e.Error);
			}
		}

		/// <summary>
		/// Login trainee with credentials
		/// </summary>
		/// <param name="username"></param>
		/// <param name="password"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginTrainee(string username, string password, Action<bool, bool, Exception> continuation)
		{
			LoginTrainee(new LoginModel() { UserName = username, Password = password }, continuation);
		}

		/// <summary>
		/// Login trainee with credentials
		/// </summary>
		/// <param name="loginModel"></param>
		/// <param name="continuation">parameter one indicates if login was successful, parameter two indicates if error is to be displayed</param>
		public static void LoginTrainee(LoginModel loginModel, Action<bool, bool, Exception> continuation)
		{
			// The user state is a two-item list, continuation then loginModel, read by position in
			// WcTrainee_UploadStringCompleted.
			var wc = (WebClient)ReturnWebClient();
			wc.UploadStringCompleted += WcTrainee_UploadStringCompleted;
			var lParams = new List<object>() { continuation, loginModel };
			wc.UploadStringAsync(BuildUri("api/accountapi/logintrainee"), "POST", JsonConvert.SerializeObject(loginModel), lParams);
		}

		/// <summary>
		/// Same success rule as the others: no transport error and a non-blank TGID header.
		/// </summary>
		private static void WcTrainee_UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
		{
			var l = (List<object>)e.UserState;
			Action<bool, bool, Exception> continuation = (Action<bool, bool, Exception>)l[0];
			LoginModel loginModel = (LoginModel)l[1];
			var wc = (WebClient)sender;
			wc.UploadStringCompleted -= WcTrainee_UploadStringCompleted;
			bool success = false;
			if (e.Error == null)
			{
				TGID = wc.ResponseHeaders.Get("TGID");
				if (!string.IsNullOrWhiteSpace(TGID))
				{
					// Only Trainee and TGID are stored: there is no credential caching, migration
					// or hub connection.
					var res = JsonConvert.DeserializeObject<TraineeInformation>(e.Result);
					Trainee = res;
					success = true;
				}
			}

			if (success && Trainee != null)
			{
				if (Trainee.MustChangePassword)
				{
					EventHandler cpwClosed = null;
					cpwClosed = (s, ev) =>
					{
						Window w = (Window)s;
						w.Closed -= cpwClosed;
						bool doReturn = true;
						if (!w.DialogResult.HasValue || !w.DialogResult.Value)
						{
							doReturn = false;
							MessageBox.Show("Your password must be changed." + Environment.NewLine + "Please sign-in again and change your password.");
						}
						continuation(success, doReturn, null);
					};
					// Uses the same cancel handling as the other roles: a cancelled dialog yields
					// (true, false, null).
					ShowChangePassword('T', false, null, cpwClosed);
				}
				else
				{
					continuation?.Invoke(success, true, e.Error);
				}
			}
			else
			{
				CheckForEOLMessage(e.Error);
				continuation?.Invoke(success, true, e.Error);
			}
			// Disposed last, after the continuation or the closed dialog.
			wc.Dispose();
		}
		#endregion
	}
}
