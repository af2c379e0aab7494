/*
 * Tests LoginViewModel against the local server in api, with the session kept in the static
 * RalreTra WebFactory. Each constructor points the UrlBase of the other WebFactory, in the Helpers
 * namespace, at this test's server. Run subscribes to Completed, runs a command and waits up to
 * fifteen seconds; most tests finish the asynchronous login or forgot-password call this way. The
 * cases are client and staff sign-ins that succeed and store the TGID response header as the
 * session token, refusals answered 401 and 403 with the messages shown, a missing password that
 * sends nothing, and a forgotten-password request whose username must be escaped in the query.
 */
using System;
using System.Threading;
using Newtonsoft.Json.Linq;
using RalreTra.ViewModels;
using Xunit;
using WebFactory = RalreTra.Shared.WebFactory;

namespace Enterprise.Tests.Part033
{
	/// <summary>
	/// Sign-in of the lab program (LoginViewModel over RalreTra's WebFactory) against a stand-in
	/// of the lab web API.
	/// </summary>
	[Collection("WebFactory.UrlBase")]
	public class SignInTests : IDisposable
	{
		private readonly LabApiStandIn api = new LabApiStandIn();

		public SignInTests()
		{
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
		}

		public void Dispose()
		{
			// Signs out (closing the hub connections) while the stand-in still answers.
			WebFactory.Logout();
			api.Dispose();
		}

		/// <summary>
		/// Subscribes before running the command, and the event stays set once raised, so a
		/// Completed raised before the wait starts is not missed. Returns false if nothing
		/// completes within fifteen seconds.
		/// </summary>
		private static bool Run(LoginViewModel vm, Action command)
		{
			using (var done = new ManualResetEventSlim())
			{
				vm.Completed += (s, e) => done.Set();
				command();
				return done.Wait(15000);
			}
		}

		[Fact]
		public void A_client_signs_in_with_the_right_password_and_the_session_token_is_kept()
		{
			// The TGID response header carries the token that WebFactory.TGID is expected to hold
			// afterwards.
			api.On("api/accountapi/loginclient", r => new LabApiStandIn.Answer { Body = "{\"ClientID\":42,\"ClientName\":\"Hill Farm\",\"MustChangePassword\":false}", Headers = { { "TGID", "tg-42" } } });
			// false as the first argument gives the client sign-in, which posts to loginclient;
			// the staff tests pass true and post to loginstaff.
			var vm = new LoginViewModel(false, false) { UserName = "hill", Password = "s3cret" };
			bool loggedIn = false;
			vm.LoggedIn += (s, e) => loggedIn = true;

			Assert.True(Run(vm, vm.LoginCommand.Execute));

			var request = api.Next();
			Assert.Equal("POST", request.Method);
			var sent = JObject.Parse(request.Body);
			Assert.Equal("hill", (string)sent["UserName"]);
			Assert.Equal("s3cret", (string)sent["Password"]);
			Assert.True(loggedIn);
			// A successful sign-in leaves no message.
			Assert.Null(vm.Message);
			Assert.Equal("tg-42", WebFactory.TGID);
			Assert.Equal(42, WebFactory.Client.ClientID);
		}

		[Fact]
		public void Lab_staff_sign_in_with_the_right_password_and_go_on_to_the_program()
		{
			// Registers answers for the hub connections a staff sign-in opens; the client test
			// above does not need them.
			api.OnSignalR();
			api.On("api/accountapi/loginstaff", r => new LabApiStandIn.Answer { Body = "{\"StaffId\":7,\"IsAdmin\":false,\"MustChangePassword\":false}", Headers = { { "TGID", "tg-7" } } });
			var vm = new LoginViewModel(true, false) { UserName = "lab7", Password = "right" };
			bool loggedIn = false;
			vm.LoggedIn += (s, e) => loggedIn = true;

			Assert.True(Run(vm, vm.LoginCommand.Execute));

			Assert.True(loggedIn);
			Assert.Equal("tg-7", WebFactory.TGID);
			Assert.Equal(7, WebFactory.Staff.StaffId);
			// IsAdmin false in the answer leaves AdminStaff null.
			Assert.Null(WebFactory.AdminStaff);
		}

		[Fact]
		public void A_wrong_staff_password_is_refused_and_the_user_is_told()
		{
			// Answered with status 401. The view model is expected to show its own wording, not
			// the server's Message.
			api.On("api/accountapi/loginstaff", "{\"Message\":\"Authorization has been denied\"}", 401);
			var vm = new LoginViewModel(true, false) { UserName = "lab1", Password = "wrong" };
			bool loggedIn = false;
			vm.LoggedIn += (s, e) => loggedIn = true;

			Assert.True(Run(vm, vm.LoginCommand.Execute));

			Assert.Equal("api/accountapi/loginstaff", api.Next().Path);
			Assert.False(loggedIn);
			// IsBusy is cleared after a refusal too, so the form can be used again.
			Assert.False(vm.IsBusy);
			Assert.Equal("Incorrect username or password.", vm.Message);
		}

		[Fact]
		public void A_staff_sign_in_answered_403_tells_the_user_and_throws_nothing()
		{
			// A 403 takes another branch than the 401: the message is expected to start with
			// "Unable to sign in:" instead of the wrong-password text.
			api.On("api/accountapi/loginstaff", "{\"Message\":\"This account is disabled.\"}", 403);
			var vm = new LoginViewModel(true, false) { UserName = "lab1", Password = "right" };
			// The completion is posted to this context, which runs it at once and records any
			// exception instead of letting it escape.
			var ui = new CatchingContext();
			// Done is set either by Completed on a normal run or by CatchingContext when the
			// completion throws, so the wait below ends in both cases.
			vm.Completed += (s, e) => ui.Done.Set();
			var previous = SynchronizationContext.Current;
			SynchronizationContext.SetSynchronizationContext(ui);
			// The context is current only around Execute, long enough for the command to capture
			// it for its completion.
			try { vm.LoginCommand.Execute(); }
			finally { SynchronizationContext.SetSynchronizationContext(previous); }

			Assert.True(ui.Done.Wait(15000));
			// Null means the completion ran without throwing.
			Assert.Null(ui.Error);
			Assert.False(vm.IsBusy);
			Assert.StartsWith("Unable to sign in:", vm.Message);
		}

		/// <summary>
		/// Runs the web client's completion as a window's UI thread would, keeping what it throws.
		/// </summary>
		private sealed class CatchingContext : SynchronizationContext
		{
			public readonly ManualResetEventSlim Done = new ManualResetEventSlim();
			/// <summary>
			/// The exception thrown by a posted callback; it stays null when none threw.
			/// </summary>
			public Exception Error;

			public override void Post(SendOrPostCallback d, object state)
			{
				// Runs the callback inline on the posting thread instead of queuing it.
				try { d(state); }
				catch (Exception ex) { Error = ex; Done.Set(); }
			}
		}

		[Fact]
		public void A_sign_in_without_username_or_password_sends_nothing()
		{
			var vm = new LoginViewModel(true, false) { UserName = "lab1" };

			// Read straight after Execute without waiting, so the missing-field message is
			// expected to be set before any request.
			vm.LoginCommand.Execute();

			Assert.Equal("Please enter your username and password.", vm.Message);
			// Next(300) waits 300 ms and returns null when no request arrived.
			Assert.Null(api.Next(300));
		}

		[Fact]
		public void A_forgotten_staff_password_is_sent_for_the_username()
		{
			api.On("api/accountapi/ForgotPasswordStaff", "true");
			// The ampersand checks escaping: it must arrive as %26 rather than split the query.
			var vm = new LoginViewModel(true, false) { UserName = "lab&1" };

			Assert.True(Run(vm, vm.ForgotPasswordCommand.Execute));

			var request = api.Next();
			Assert.EndsWith("?staffUsername=lab%261", request.PathAndQuery);
			Assert.Equal("A new password has been sent to your email address.", vm.Message);
		}
	}
}
