using System;
using System.Linq;
using System.Threading;
using ClientManagementModule.ViewModels;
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
        private readonly LabApiStandIn api = new LabApiStandIn();
        private readonly ViewModelLocator locator;

        public ControlPanelTests()
        {
            WebFactory.UrlBase = api.UrlBase;
            locator = new ViewModelLocator();
        }

        public void Dispose()
        {
            locator.Dispose();
            api.Dispose();
        }

        private static void WaitFor(Func<bool> condition, string what)
        {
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
            api.On("api/ClientTypeService/ReturnClientTypes", "[{\"Id\":1,\"Name\":\"Farmer\"},{\"Id\":2,\"Name\":\"Vet\",\"HasSubscription\":true}]");
            api.On("api/ClientTypeService/SaveChanges", "{\"Id\":1,\"Name\":\"Farmers\"}");

            var vm = locator.ClientTypeViewModel;
            WaitFor(() => vm.DataList != null && vm.DataList.Count == 2, "the client types");
            Assert.Equal("Farmer", vm.SelectedItem.Data.Name);

            vm.SelectedItem.Data.Name = "Farmers";
            Assert.True(vm.SaveCommand.CanExecute());
            vm.SaveCommand.Execute();

            WaitFor(() => !vm.SaveCommand.CanExecute(), "the saved answer");
            Assert.Contains(api.Lines, l => l == "POST api/ClientTypeService/SaveChanges");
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
            WaitFor(() => vm.DataList.Count == 2, "the new contact");
            Assert.Equal(-1, vm.SelectedItem.Data.Id);
            vm.SelectedItem.Data.FirstName = "Bob";
            vm.SaveCommand.Execute();

            WaitFor(() => vm.SelectedItem.Data.Id == 12, "the saved contact");
            Assert.Contains("\"Id\":-1", api.Requests.Last().Body);
        }

        [Fact]
        public void Subscription_types_and_the_parameters_of_one_type_are_loaded_from_the_API()
        {
            api.On("api/SubscriptionTypeService/ReturnSubscriptionTypes", "[{\"Id\":3,\"Name\":\"Commercial\"}]");
            api.On("api/SubscriptionTypeParameterService/ReturnSubscriptionTypeParameters/", "[{\"Id\":8,\"SubscriptionTypeId\":3}]");

            var types = locator.SubscriptionTypeViewModel;
            WaitFor(() => types.DataList != null && types.DataList.Count == 1, "the subscription types");
            Assert.Equal("Commercial", types.SelectedItem.Data.Name);

            var parameters = locator.SubscriptionTypeParameterViewModel;
            parameters.LoadParameters(types.SelectedItem.Data.Id);
            WaitFor(() => parameters.DataList != null && parameters.DataList.Count == 1, "the parameters");
            Assert.Contains(api.Lines, l => l.StartsWith("GET api/SubscriptionTypeParameterService/ReturnSubscriptionTypeParameters/?") && l.Contains("=3"));

            // A new parameter belongs to the loaded type.
            parameters.NewCommand.Execute();
            WaitFor(() => parameters.DataList.Count == 2, "the new parameter");
            Assert.Equal(3, parameters.SelectedItem.Data.SubscriptionTypeId);
        }
    }
}
