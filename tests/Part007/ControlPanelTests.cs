/*
 * Builds the client control panel's view models through ViewModelLocator with the web API base
 * pointed at a local HTTP responder. Each test registers canned JSON answers per path, drives
 * commands, and checks both the view-model state and the requests the responder logged. Loading
 * and saving finish off the test thread, so each step polls with WaitFor before asserting. A save
 * counts as done once SaveCommand can no longer execute. The last test subclasses the
 * representatives edit view model so that a scripted sequence of picks replaces the contact
 * selection window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ClientManagementModule.Shared.Models.Contacts;
using ClientManagementModule.ViewModels;
using ClientManagementModule.ViewModels.ItemViewModels;
using FecpakG2DataSync.Helpers;
using Xunit;

namespace Enterprise.Tests.Part007
{
    /// <summary>
    /// The client control panel's view models as the program builds them: through the window's
    /// ViewModelLocator, which registers the lab web API services (008) for [Inject]; the API is
    /// stood in for on 127.0.0.1.
    /// </summary>
    [Collection("WebFactory.UrlBase")]
    public class ControlPanelTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so the responder's UrlBase is
        /// ready to hand to WebFactory.
        /// </summary>
        private readonly LabApiStandIn api = new LabApiStandIn();
        private readonly ViewModelLocator locator;

        public ControlPanelTests()
        {
            // Set before the locator is built, so everything the locator registers already uses
            // the local responder; the collection attribute keeps other classes that set this
            // static from running at the same time.
            WebFactory.UrlBase = api.UrlBase;
            locator = new ViewModelLocator();
        }

        public void Dispose()
        {
            // The locator is disposed first, then the responder, in reverse order of creation.
            locator.Dispose();
            api.Dispose();
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
            // Polls every 20 ms until the condition holds, and fails with the given description
            // after 30 s.
            var until = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void Client_types_are_listed_and_an_edit_is_saved_through_the_injected_service()
        {
            // Two client types come back; the first, id 1, is the one the test expects to be
            // selected.
            api.On("api/ClientTypeService/ReturnClientTypes", "[{\"Id\":1,\"Name\":\"Farmer\"},{\"Id\":2,\"Name\":\"Vet\",\"HasSubscription\":true}]");
            api.On("api/ClientTypeService/SaveChanges", "{\"Id\":1,\"Name\":\"Farmers\"}");

            var vm = locator.ClientTypeViewModel;
            WaitFor(() => vm.DataList != null && vm.DataList.Count == 2 && vm.SelectedItem != null, "the client types");
            Assert.Equal("Farmer", vm.SelectedItem.Data.Name);

            vm.SelectedItem.Data.Name = "Farmers";
            // Changing the name makes the item savable, so the command can now run.
            Assert.True(vm.SaveCommand.CanExecute());
            vm.SaveCommand.Execute();

            // CanExecute turns false again once the saved answer is applied, which is the sign
            // that the save finished.
            WaitFor(() => !vm.SaveCommand.CanExecute(), "the saved answer");
            Assert.Contains(api.Lines, l => l == "POST api/ClientTypeService/SaveChanges");
            // The last request is the save, so its body carries the edited name.
            Assert.Contains("\"Name\":\"Farmers\"", api.Requests.Last().Body);
        }

        [Fact]
        public void A_new_contact_is_saved_and_takes_the_id_the_API_gives_it()
        {
            api.On("api/ContactService/ReturnContacts", "[{\"Id\":5,\"FirstName\":\"Ann\"}]");
            api.On("api/ContactService/SaveChanges", "{\"Id\":12,\"FirstName\":\"Bob\"}");

            var vm = locator.ContactViewModel;
            WaitFor(() => vm.DataList != null && vm.DataList.Count == 1, "the contacts");

            vm.NewCommand.Execute();
            WaitFor(() => vm.DataList.Count == 2 && vm.SelectedItem == vm.DataList[1], "the new contact");
            // An unsaved new contact carries id -1 until a save answer gives it a real one.
            Assert.Equal(-1, vm.SelectedItem.Data.Id);
            vm.SelectedItem.Data.FirstName = "Bob";
            vm.SaveCommand.Execute();

            // Id 12 comes from the SaveChanges answer, while the request itself sent -1, as the
            // next line checks.
            WaitFor(() => vm.SelectedItem.Data.Id == 12, "the saved contact");
            Assert.Contains("\"Id\":-1", api.Requests.Last().Body);
        }

        [Fact]
        public void Subscription_types_and_the_parameters_of_one_type_are_loaded_from_the_API()
        {
            api.On("api/SubscriptionTypeService/ReturnSubscriptionTypes", "[{\"Id\":3,\"Name\":\"Commercial\"}]");
            // The path ends in a slash because the type id is sent in the query string, as checked
            // below.
            api.On("api/SubscriptionTypeParameterService/ReturnSubscriptionTypeParameters/", "[{\"Id\":8,\"SubscriptionTypeId\":3}]");

            var types = locator.SubscriptionTypeViewModel;
            WaitFor(() => types.DataList != null && types.DataList.Count == 1 && types.SelectedItem != null, "the subscription types");
            Assert.Equal("Commercial", types.SelectedItem.Data.Name);

            var parameters = locator.SubscriptionTypeParameterViewModel;
            parameters.LoadParameters(types.SelectedItem.Data.Id);
            WaitFor(() => parameters.DataList != null && parameters.DataList.Count == 1, "the parameters");
            // Each logged line is the method, a space, then path and query; the selected type's id
            // 3 must appear in the query.
            Assert.Contains(api.Lines, l => l.StartsWith("GET api/SubscriptionTypeParameterService/ReturnSubscriptionTypeParameters/?") && l.Contains("=3"));

            // A new parameter belongs to the loaded type.
            parameters.NewCommand.Execute();
            WaitFor(() => parameters.DataList.Count == 2 && parameters.SelectedItem == parameters.DataList[1], "the new parameter");
            // The new parameter takes the type id that was passed to LoadParameters.
            Assert.Equal(3, parameters.SelectedItem.Data.SubscriptionTypeId);
        }

        [Fact]
        public void A_client_s_properties_and_their_contacts_are_loaded_and_saved_property_first()
        {
            api.On("api/CountryService/ReturnCountries", "[{\"Id\":1,\"Name\":\"New Zealand\"}]");
            api.On("api/PropertyService/ReturnClientPropertyExtensions/",
                "[{\"Id\":4,\"ClientId\":7,\"PropertyName\":\"Hill\",\"Address\":\"1 Road\",\"PostCode\":\"9000\",\"Region\":\"Otago\",\"CountryId\":1}]");
            api.On("api/PropertyContactService/ReturnPropertyContacts/", "[{\"Id\":6,\"PropertyId\":4,\"ContactId\":5,\"ContactRelationship\":\"Owner\"}]");
            api.On("api/ContactService/ReturnContact/", "{\"Id\":5,\"FirstName\":\"Ann\"}");
            api.On("api/PropertyService/SaveChanges", "{\"Id\":4,\"ClientId\":7,\"PropertyName\":\"Hill Top\"}");
            api.On("api/PropertyContactService/SaveChanges", "{\"Id\":6,\"PropertyId\":4,\"ContactId\":5,\"IsPrimary\":true}");

            var vm = locator.PropertyViewModel;
            vm.LoadPropertiesForClient(7);
            // Waits for the countries, the single property contact and that contact's details
            // fetched by id; the property-contacts query uses id 4, taken from the loaded
            // property, not from the client id.
            WaitFor(() => vm.Countries != null && vm.PropertyContacts != null && vm.PropertyContacts.Count == 1 && vm.PropertyContacts[0].ContactData != null, "the property contacts");
            Assert.Contains("GET api/PropertyService/ReturnClientPropertyExtensions/?clientId=7", api.Lines);
            Assert.Contains("GET api/PropertyContactService/ReturnPropertyContacts/?propertyId=4", api.Lines);
            Assert.Equal("Ann", vm.PropertyContacts[0].ContactData.FirstName);

            // Both the property and its contact link are edited, so both saves are sent.
            vm.SelectedItem.Data.PropertyName = "Hill Top";
            vm.PropertyContacts[0].IsPrimary = true;
            vm.SaveCommand.Execute();

            WaitFor(() => !vm.SaveCommand.CanExecute(), "the saved answers");
            var saves = api.Lines.Where(l => l.StartsWith("POST")).ToList();
            // Only POST lines are kept; the property must be saved before its contact links.
            Assert.Equal(new[] { "POST api/PropertyService/SaveChanges", "POST api/PropertyContactService/SaveChanges" }, saves);
            // Lines and Requests are indexed alike, so the position of the first POST line also
            // finds its request body.
            Assert.Contains("\"PropertyName\":\"Hill Top\"", api.Requests[api.Lines.IndexOf(saves[0])].Body);
        }

        [Fact]
        public void A_client_s_first_property_is_made_for_that_client()
        {
            api.On("api/CountryService/ReturnCountries", "[{\"Id\":1,\"Name\":\"New Zealand\"}]");
            // Empty answers: the client has no properties yet.
            api.On("api/PropertyService/ReturnClientPropertyExtensions/", "[]");
            api.On("api/PropertyContactService/ReturnPropertyContacts/", "[]");

            var vm = locator.PropertyViewModel;
            vm.LoadPropertiesForClient(7);
            // DataList is present but empty before NewCommand.
            WaitFor(() => vm.DataList != null, "the client's properties");

            vm.NewCommand.Execute();
            WaitFor(() => vm.DataList.Count == 1 && vm.SelectedItem == vm.DataList[0], "the new property");
            // ClientId comes from LoadPropertiesForClient(7), not from any answer.
            Assert.Equal(7, vm.SelectedItem.Data.ClientId);
        }

        [Fact]
        public void The_contact_selection_window_keeps_the_contacts_its_caller_hands_it()
        {
            api.On("api/PropertyContactService/ReturnPropertyContacts/", "[{\"Id\":1,\"PropertyId\":1,\"ContactId\":5}]");
            api.On("api/ContactService/ReturnContacts", "[{\"Id\":5,\"FirstName\":\"Ann\"}]");
            // The paged contacts hold ids 5 and 12, and the property contacts link id 5, so a
            // selection showing 5 would mean the view model had loaded links of its own.
            api.On("api/ContactService/ReturnPagedContacts/", "{\"Results\":[{\"Id\":5,\"FirstName\":\"Ann\"},{\"Id\":12,\"FirstName\":\"Bob\"}],\"MoreResults\":false}");

            // As the window does: its DataContext from the locator, then the caller's selection
            // (here the links of the property being edited).
            var vm = locator.ContactSelectionViewModel;
            // The add and remove callbacks do nothing here; only the caller's list of one contact,
            // id 12, matters.
            vm.SelectContacts(() => Task.FromResult<IEnumerable<Contact>>(new[] { new Contact { Id = 12, FirstName = "Bob" } }), id => Task.FromResult(0), id => Task.FromResult(0));
            WaitFor(() => vm.Contacts != null && vm.SelectedContacts != null, "the contact page");

            // Keeps watching for up to 2 s while the selection is still exactly {12}, so any later
            // overwrite has time to show before the checks.
            var until = DateTime.Now.AddSeconds(2);
            while (DateTime.Now < until && vm.SelectedContacts.Select(c => c.Data.Id).SequenceEqual(new[] { 12 }))
            {
                Thread.Sleep(20);
            }
            Assert.Equal(new[] { 12 }, vm.SelectedContacts.Select(c => c.Data.Id));
            // No property-contacts request was made, so the selection came only from the caller.
            Assert.DoesNotContain(api.Lines, l => l.Contains("ReturnPropertyContacts"));
        }

        /// <summary>
        /// The edit window's view model over the lab web API services, as the locator builds it, with
        /// the contact selection window stood in for by picking contacts (and no WPF binding lock).
        /// </summary>
        private class PickingRepresentitivesEditViewModel : RepresentitivesEditViewModel
        {
            /// <summary>
            /// Set by the test before the selection command runs; it receives the add and remove
            /// callbacks that the view model hands to the window.
            /// </summary>
            public Func<Func<int, Task>, Func<int, Task>, Task> Pick;
            public PickingRepresentitivesEditViewModel()
                : base(new ClientManagementModule.ClientService.Contacts.ContactService(), new ClientManagementModule.ClientService.Contacts.RepresentitivesService()) { }
            protected override void ShowContactSelection(Func<Task<IEnumerable<Contact>>> selectedContacts, Func<int, Task> addContact, Func<int, Task> removeContact)
            {
                // Blocks for up to 30 s, so every pick has been handed on before the command
                // returns.
                Assert.True(Pick(addContact, removeContact).Wait(TimeSpan.FromSeconds(30)), "the picks were not saved");
            }
            /// <summary>
            /// A no-op, so the list is used without any binding registration.
            /// </summary>
            protected override void EnableCollectionSynchronization(ObservableCollection<RepresentitiveItemViewModel> list) { }
        }

        [Fact]
        public void A_representative_picked_for_a_company_is_handed_to_the_caller_and_saved()
        {
            api.On("api/ContactService/ReturnContact/", "{\"Id\":12,\"FirstName\":\"Bob\"}");
            api.On("api/CompanyService/ReturnCompanyById/3", "{\"Id\":3,\"Name\":\"Cysavel Group\"}");
            api.On("api/RepresentitivesService/SaveChanges", "null");

            var handed = new List<string>();
            var vm = new PickingRepresentitivesEditViewModel();
            vm.LoadCompanyRepresentitives(3);
            // The current representatives start empty, and the add and remove callbacks record
            // "+id" and "-id" in the order they are called.
            vm.SelectContacts(() => Task.FromResult(Enumerable.Empty<Representitive>()), id => Task.Run(() => handed.Add("+" + id)), id => Task.Run(() => handed.Add("-" + id)));
            WaitFor(() => vm.SelectedReps != null, "the company's representatives");

            // Each await finishes before the next pick starts, so the order is +12, +13, -13 and
            // only 12 remains.
            vm.Pick = async (add, remove) => { await add(12); await add(13); await remove(13); };
            vm.SelectContactsCommand.Execute();
            Assert.Equal(new[] { "+12", "+13", "-13" }, handed);
            // Contact 13 was added and then removed, which leaves one representative.
            Assert.Single(vm.SelectedReps);

            vm.SaveCommand.Execute();
            WaitFor(() => !vm.SaveCommand.CanExecute(), "the saved representative");
            // Exactly one save POST is expected, and its body links contact 12 to company 3.
            var save = Assert.Single(api.Requests, r => r.Method + " " + r.PathAndQuery == "POST api/RepresentitivesService/SaveChanges");
            Assert.Contains("\"ContactId\":12,\"CompanyId\":3", save.Body);
        }
    }
}
