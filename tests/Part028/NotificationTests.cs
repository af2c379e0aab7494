using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Enterprise.Tests.Part017;
using NorvoVio.Models;
using NotificationMessageModule.Data;
using NotificationMessageModule.Model;
using NotificationMessageModule.ViewModels;
using NotificationMessageModule.ViewModels.ItemViewModels;
using Xunit;

namespace Enterprise.Tests.Part028
{
	// Notifications: messages per agent, their schedules and recipients, through 028's loaders and
	// view models against a stand-in of the lab web API that keeps what is saved. The windows
	// (WPF) do not run here; the view model paths that show a message box are left out.
	[Collection("WebFactory.UrlBase")]
	public class NotificationTests : IDisposable
	{
		private readonly LabApiStandIn api = new LabApiStandIn();
		/// <summary>
		/// These tables are what the handlers serve and change; tests seed rows straight into them
		/// or read them afterwards to check what a save sent.
		/// </summary>
		private readonly List<NotificationMessage> messages = new List<NotificationMessage>();
		private readonly List<NotificationMessageSchedule> schedules = new List<NotificationMessageSchedule>();
		private readonly List<NotificationMessageRecipient> recipients = new List<NotificationMessageRecipient>();
		/// <summary>
		/// Interlocked.Increment returns the new value, so the first stored row gets id 101, clear
		/// of the ids 1 to 50 that tests seed by hand.
		/// </summary>
		private int nextId = 100;

		public NotificationTests()
		{
			FecpakG2DataSync.Helpers.WebFactory.UrlBase = api.UrlBase;

			const string root = "api/NotificationMessage/";
			api.On(root + "NotificationMessageAgents", r => Json(new[]
			{
				new AgentTree { AgentID = 3, Name = "North" },
				new AgentTree { AgentID = 4, Name = "South" }
			}));
			// With agentId=3 and includeClientNotifications=false, only unflagged messages of
			// agent 3 match; a true flag adds the SetupByClient ones.
			api.On(root + "NotificationMessages", r => Json(messages.Where(m => m.AgentId == int.Parse(r.Query("agentId"))
				&& (bool.Parse(r.Query("includeClientNotifications")) || !m.SetupByClient))));
			// The trailing path segment is the id; Single throws when no message, or more than
			// one, has it.
			api.On(root + "NotificationMessage/*", r => Json(messages.Single(m => m.Id == LastId(r))));
			api.On(root + "SaveNotificationMessage", r => Json(Store(messages, Read<NotificationMessage>(r), m => m.Id, (m, id) => m.Id = id)));
			api.On(root + "NotificationMessageSchedules", r => Json(schedules.Where(s => s.MessageId == int.Parse(r.Query("messageid")))));
			api.On(root + "SaveNotificationMessageSchedule", r => Json(Store(schedules, Read<NotificationMessageSchedule>(r), s => s.Id, (s, id) => s.Id = id)));
			// The body is a list; each entry is stored in turn, and the list comes back with the
			// ids filled in.
			api.On(root + "SaveNotificationMessageRecipients", r => Json(Read<List<NotificationMessageRecipient>>(r)
				.Select(x => Store(recipients, x, v => v.Id, (v, id) => v.Id = id)).ToList()));
			// Views are derived on each request, so IsEmail is true exactly when the stored
			// recipient has an address.
			api.On(root + "NotificationMessageRecipientViews", r => Json(recipients.Where(x => x.ScheduleId == int.Parse(r.Query("scheduleid")))
				.Select(x => new NotificationMessageRecipientView { Id = x.Id, Email = x.Email, IsEmail = x.Email != null, ClientId = x.ClientId, StaffId = x.StaffId })));
			api.On(root + "NotificationMessageRecipient/*", r => Json(recipients.Single(x => x.Id == LastId(r))));
		}

		public void Dispose()
		{
			// The search hooks are static on the view model, so leaving them set would carry one
			// test's fakes into later tests.
			api.Dispose();
			NotificationMessageRecipientsViewModel.SearchClientFunction = null;
			NotificationMessageRecipientsViewModel.SearchStaffFunction = null;
			NotificationMessageRecipientsViewModel.SearchStaffEmail = null;
		}

		private static string Json(object value)
		{
			return JsonConvert.SerializeObject(value);
		}

		private static T Read<T>(LabApiStandIn.Request r)
		{
			// Deserializes the request body as T; the routes that save depend on it.
			return JsonConvert.DeserializeObject<T>(r.Body);
		}

		private static int LastId(LabApiStandIn.Request r)
		{
			// Takes the text after the last slash, for example
			// ".../NotificationMessageRecipient/103" gives 103; a non-numeric tail makes int.Parse
			// throw.
			return int.Parse(r.Path.Substring(r.Path.LastIndexOf('/') + 1));
		}

		/// <summary>
		/// An item with id 0 counts as new and gets the next id first. RemoveAll then drops any row
		/// with that id, so a re-save replaces its row and moves it to the end. The lock serialises
		/// handlers that touch the same table.
		/// </summary>
		private T Store<T>(List<T> table, T item, Func<T, int> id, Action<T, int> setId)
		{
			lock (table)
			{
				if (id(item) == 0)
					setId(item, Interlocked.Increment(ref nextId));
				table.RemoveAll(x => id(x) == id(item));
				table.Add(item);
			}
			return item;
		}

		/// <summary>
		/// Runs a loader call and waits for its result callback.
		/// </summary>
		private static T Call<T>(Action<Action<T>> call) where T : class
		{
			// The loaders' callbacks complete on the thread pool here.
			SynchronizationContext.SetSynchronizationContext(null);
			// Written by the callback before done.Set, so it holds the loader's answer once Wait
			// returns true.
			T result = null;
			using (var done = new ManualResetEventSlim())
			{
				call(r => { result = r; done.Set(); });
				// A loader that never calls back fails the test after 20 seconds instead of
				// hanging it.
				Assert.True(done.Wait(20000), "the loader got no answer");
			}
			return result;
		}

		[Fact]
		public void The_messages_window_lists_the_first_agents_messages_and_client_ones_on_request()
		{
			UiThread.Start();
			// Only message 1 should show at first: message 2 is set up by a client and message 3
			// belongs to agent 4.
			messages.Add(new NotificationMessage { Id = 1, AgentId = 3, Active = true, Subject = "Drench reminder" });
			messages.Add(new NotificationMessage { Id = 2, AgentId = 3, Active = true, Subject = "Set up by a client", SetupByClient = true });
			messages.Add(new NotificationMessage { Id = 3, AgentId = 4, Active = true, Subject = "Other agent" });

			var vm = new NotificationMessagesViewModel();
			UiThread.PumpUntil(() => vm.NotificationMessages != null, "no messages were listed");

			Assert.Equal(new[] { "North", "South" }, vm.Agents.Select(a => a.Name));
			// The first agent is chosen and marked selected without any user action, and its first
			// message becomes the selection.
			Assert.Equal(3, vm.SelectedAgent.AgentID);
			Assert.True(vm.SelectedAgent.IsSelected);
			Assert.Equal(new[] { "Drench reminder" }, vm.NotificationMessages.Select(m => m.Subject));
			Assert.Equal(1, vm.SelectedMessage.Id);

			// Turning the flag on re-queries with includeClientNotifications=true, which adds
			// message 2.
			vm.ShowClientNotifications = true;
			UiThread.PumpUntil(() => vm.NotificationMessages.Count == 2, "client notifications were not added");

			// Choosing the second agent reloads the list with agentId=4.
			vm.SelectedAgent = vm.Agents[1];
			UiThread.PumpUntil(() => vm.NotificationMessages.All(m => m.AgentId == 4), "the second agent's messages were not listed");
			Assert.Equal("Other agent", vm.NotificationMessages.Single().Subject);
		}

		[Fact]
		public void A_new_message_is_saved_then_scheduled_monthly_and_its_recipients_listed()
		{
			// With nextId at 100, this save gets id 101; the schedule below gets 102 and the two
			// recipients 103 and 104.
			var message = Call<NotificationMessage>(done => NotificationMessageLoader.SaveNotificationMessage(
				new NotificationMessage { AgentId = 3, Active = true, Subject = "Autumn drench check", Body = "<p>Time to test.</p>" }, done));
			Assert.True(message.Id > 0);
			Assert.Equal("Autumn drench check", Call<NotificationMessage>(done => NotificationMessageLoader.LoadNotificationMessage(message.Id, done)).Subject);

			// As the schedule window makes a new schedule and saves it.
			var schedule = new NotificationMessageScheduleItemViewModel(new NotificationMessageSchedule
			{
				MessageId = message.Id,
				ScheduleStartDate = new DateTime(2026, 3, 5, 14, 30, 0),
				Active = true
			});
			Assert.True(schedule.IsNew);
			// The 14:30 set here is dropped by the view model, as the stored date checked below
			// shows.
			schedule.ScheduleStartDate = new DateTime(2026, 3, 5, 14, 30, 0);
			schedule.SendMonthly = true;
			// UpdateData takes the stored copy, which now carries an id, so IsNew turns false.
			schedule.UpdateData(Call<NotificationMessageSchedule>(done => NotificationMessageScheduleLoader.SaveNotificationMessageSchedule(schedule.Data, done)));
			Assert.False(schedule.IsNew);
			var stored = schedules.Single();
			Assert.Equal(message.Id, stored.MessageId);
			Assert.True(stored.SendMonthly && !stored.SendWeekly && !stored.SendAnnually);
			Assert.Equal(new DateTime(2026, 3, 5), stored.ScheduleStartDate);
			Assert.Single(Call<IEnumerable<NotificationMessageSchedule>>(done => NotificationMessageScheduleLoader.LoadNotificationMessageSchedules(message.Id, done)));

			// Typed-in addresses go in one call; the recipients window then lists them.
			var saved = Call<IEnumerable<NotificationMessageRecipient>>(done => NotificationMessageRecipientLoader.SaveNotificationMessageRecipients(new[]
			{
				new NotificationMessageRecipient { ScheduleId = stored.Id, Email = "farm@mail.example" },
				new NotificationMessageRecipient { ScheduleId = stored.Id, Email = "vet@mail.example" }
			}, done)).ToList();
			// Each recipient in the single batch call got its own id from Store.
			Assert.All(saved, r => Assert.True(r.Id > 0));

			UiThread.Start();
			var vm = new NotificationMessageRecipientsViewModel();
			// Setting ScheduleId makes the view model load that schedule's recipient views; the
			// first one listed becomes CurrentRecipient.
			vm.ScheduleId = stored.Id;
			UiThread.PumpUntil(() => vm.CurrentRecipient != null, "the recipients were not listed");
			Assert.Equal(new[] { "farm@mail.example", "vet@mail.example" }, vm.Recipients.Select(r => r.Email));
			Assert.All(vm.Recipients, r => Assert.True(r.IsEmail));
			Assert.Equal(saved[0].Id, vm.CurrentRecipient.Data.Id);
			Assert.Equal("farm@mail.example", vm.CurrentRecipient.Email);
		}

		[Fact]
		public void A_schedule_sends_at_exactly_one_frequency_and_undo_restores_it()
		{
			// Starts annual, so the frequency changes below can be traced against it.
			var schedule = new NotificationMessageScheduleItemViewModel(new NotificationMessageSchedule { Id = 7, SendAnnually = true });
			Assert.False(schedule.SendOnce);

			schedule.SendWeekly = true;
			Assert.True(schedule.SendWeekly);
			Assert.False(schedule.SendAnnually || schedule.SendMonthly || schedule.SendOnce);

			// Unticking the one that is set does not leave the schedule without a frequency.
			schedule.SendWeekly = false;
			// Unticking the only frequency that is set leaves it set.
			Assert.True(schedule.SendWeekly);

			schedule.SendOnce = true;
			// SendOnce is stored as having none of the three recurring flags.
			Assert.False(schedule.Data.SendWeekly || schedule.Data.SendMonthly || schedule.Data.SendAnnually);

			schedule.ScheduleEndDate = new DateTime(2027, 1, 2, 8, 0, 0);
			// The end date keeps only its date part.
			Assert.Equal(new DateTime(2027, 1, 2), schedule.Data.ScheduleEndDate);

			Assert.True(schedule.HasChanges);
			// Undo brings back the schedule as constructed: annual, not once, no end date.
			schedule.UndoChanges();
			Assert.True(schedule.SendAnnually);
			Assert.False(schedule.SendOnce);
			Assert.Null(schedule.ScheduleEndDate);
		}

		[Fact]
		public void A_recipient_is_one_kind_only()
		{
			var recipient = new NotificationMessageRecipientItemViewModel(new NotificationMessageRecipient { Email = "a@mail.example" });

			// A recipient is an address, a client or a staff member; setting one kind clears the
			// others.
			recipient.ClientId = 12;
			Assert.Null(recipient.Email);

			recipient.StaffId = 5;
			Assert.Null(recipient.ClientId);

			// Even an empty address counts as choosing the address kind and clears StaffId and
			// RepId.
			recipient.Email = "";
			Assert.Null(recipient.StaffId);
			Assert.Null(recipient.RepId);
		}

		[Fact]
		public void A_recipient_made_a_client_tells_its_view_the_address_is_gone()
		{
			var recipient = new NotificationMessageRecipientItemViewModel(new NotificationMessageRecipient { Email = "a@mail.example" });
			var changed = new List<string>();
			recipient.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

			recipient.ClientId = 12;

			// The view model raises ClientId first and then Email, so a bound view also drops the
			// address it showed.
			Assert.Equal(new[] { "ClientId", "Email" }, changed);
		}

		[Fact]
		public void Recipients_found_by_the_programs_client_and_staff_searches_are_saved_and_listed_once()
		{
			// The lab's records behind a recipient's row: client 12 and staff member 5.
			const string root = "api/NotificationMessage/";
			// These routes are added on top of the constructor's; this one saves a single
			// recipient, and the view route answers the address for client 12 or for staff.
			api.On(root + "SaveNotificationMessageRecipient", r => Json(Store(recipients, Read<NotificationMessageRecipient>(r), x => x.Id, (x, id) => x.Id = id)));
			api.On(root + "NotificationMessageRecipientView/*", r =>
			{
				var recipient = recipients.Single(v => v.Id == LastId(r));
				return Json(new NotificationMessageRecipientView { Id = recipient.Id, ClientId = recipient.ClientId, StaffId = recipient.StaffId, IsClient = recipient.ClientId != null, IsStaff = recipient.StaffId != null,
					Email = recipient.ClientId == 12 ? "farm@mail.example" : "vet@lab.example" });
			});
			// The fakes stand in for the program's search dialogs; the text they return is what
			// the view model parses for the id and the address.
			NotificationMessageRecipientsViewModel.SearchClientFunction = () => "12,farm@mail.example";
			NotificationMessageRecipientsViewModel.SearchStaffFunction = () => 5;
			NotificationMessageRecipientsViewModel.SearchStaffEmail = () => "vet@lab.example,5";

			UiThread.Start();
			var vm = new Recipients { ScheduleId = 40 };
			UiThread.PumpUntil(() => vm.Recipients != null, "the recipients were not listed");
			vm.NewClientRecipientCommand.Execute();
			UiThread.PumpUntil(() => vm.Recipients.Count == 1, "the client was not added");
			vm.NewStaffRecipientCommand.Execute();
			UiThread.PumpUntil(() => vm.Recipients.Count == 2, "the staff member was not added");

			// The same client's address once more is turned away.
			vm.NewClientRecipientCommand.Execute();
			// The repeat is caught before any save, so the stored rows below stay at two.
			Assert.Equal(new[] { "This email address farm@mail.example has already been added for the selected client." }, vm.Messages);

			// A null id prints as empty text, so "12:" is the client-only row and ":5" the
			// staff-only row.
			Assert.Equal(new[] { "12:", ":5" }, recipients.Select(x => x.ClientId + ":" + x.StaffId));
			Assert.All(recipients, x => Assert.Equal(40, x.ScheduleId));
			Assert.Equal(new[] { "farm@mail.example", "vet@lab.example" }, vm.Recipients.Select(x => x.Email));
		}

		[Fact]
		public void A_typed_address_already_listed_is_turned_away_when_typed_after_a_space()
		{
			// Seeds an existing address on schedule 40, so the typed list below repeats it after
			// "; ".
			recipients.Add(new NotificationMessageRecipient { Id = 50, ScheduleId = 40, Email = "farm@mail.example" });
			UiThread.Start();
			var vm = new Recipients { ScheduleId = 40 };
			UiThread.PumpUntil(() => vm.Recipients != null && vm.Recipients.Count == 1, "the recipients were not listed");

			vm.TxtRecipients = "vet@mail.example; farm@mail.example";
			vm.AddNewEmailRecipientsCommand.Execute();
			UiThread.PumpUntil(() => vm.Recipients.Count > 1, "the new address was not added");

			Assert.Single(vm.Messages);
			Assert.Equal(new[] { "farm@mail.example", "vet@mail.example" }, recipients.Select(x => x.Email));
		}

		[Fact]
		public void A_reply_that_is_not_json_goes_to_the_error_callback()
		{
			// Answers the single-message route with HTML, which fails JSON parsing.
			api.On("api/NotificationMessage/NotificationMessage/*", "<html>Service unavailable</html>");
			UiThread.Start();
			bool failed = false, loaded = false;
			NotificationMessageLoader.LoadNotificationMessage(1, m => loaded = true, () => failed = true);
			UiThread.PumpUntil(() => failed, "the error callback did not run");
			Assert.False(loaded);
		}

		/// <summary>
		/// Collects the texts ShowMessage receives instead of showing message boxes, which cannot
		/// run here.
		/// </summary>
		private class Recipients : NotificationMessageRecipientsViewModel
		{
			public readonly List<string> Messages = new List<string>();

			protected override void ShowMessage(string message) { Messages.Add(message); }
		}
	}
}
