/*
 * Drives the change-password and contact-us view models against the local server in api and checks
 * the requests they post. Each constructor points the static WebFactory.UrlBase at its own server.
 * That is why the class joins the "WebFactory.UrlBase" collection: xunit runs a collection's
 * classes one at a time, so they cannot overwrite the address under each other. The commands run
 * inside QueueingContext.Under, so completions posted back to that context are held and not run.
 */
using System;
using Newtonsoft.Json.Linq;
using RalreTra.ViewModels;
using Xunit;

namespace Enterprise.Tests.Part033
{
	/// <summary>
	/// Change password and contact us post their forms to the lab web API (stand-in). Their
	/// completion shows WPF message boxes, so it is held back on a stand-in UI context.
	/// </summary>
	[Collection("WebFactory.UrlBase")]
	public class AccountFormTests : IDisposable
	{
		private readonly LabApiStandIn api = new LabApiStandIn();

		public AccountFormTests()
		{
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;
		}

		public void Dispose()
		{
			// xunit builds a new instance for each test, so every test gets a fresh server, and
			// this ends it.
			api.Dispose();
		}

		[Fact]
		public void Change_password_posts_the_new_password_for_the_account_type()
		{
			// The answer body is the JSON literal null.
			api.On("api/AccountApi/ChangePasswordRep", "null");
			var vm = QueueingContext.Under(() =>
			{
				// 'R' picks the account type whose endpoint, ChangePasswordRep, is asserted below.
				// The two password fields match, so the form is sent.
				var m = new ChangePasswordViewModel('R', false, null) { Password = "N3w-pass", ConfirmPassword = "N3w-pass" };
				m.ChangePasswordCommand.Execute();
				return m;
			});

			// Next waits for the request that arrived, so the asserts read what was actually sent.
			var request = api.Next();
			Assert.Equal("api/AccountApi/ChangePasswordRep", request.Path);
			Assert.Equal("N3w-pass", (string)JObject.Parse(request.Body)["NewPass"]);
			// Expected to stay true because the completion that would end the change was held by
			// QueueingContext.
			Assert.True(vm.ChangingPassword);
		}

		[Fact]
		public void Contact_us_posts_the_form_on_the_staff_address()
		{
			api.On("api/contactus/sendmessagestaff", "{\"Data\":{},\"Message\":null}");
			QueueingContext.Under(() =>
			{
				// true selects the staff form, matching the sendmessagestaff path asserted below.
				var m = new ContactUsViewModel(true);
				m.ContactUs.Name = "Lab One";
				m.ContactUs.Message = "The capture device is offline.";
				m.SendCommand.Execute();
				return m;
			});

			var request = api.Next();
			Assert.Equal("POST", request.Method);
			Assert.Equal("api/contactus/sendmessagestaff", request.Path);
			var sent = JObject.Parse(request.Body);
			Assert.Equal("Lab One", (string)sent["Name"]);
			Assert.Equal("The capture device is offline.", (string)sent["Message"]);
		}
	}
}
