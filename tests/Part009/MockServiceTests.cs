/*
 * Exercises the in-memory mock ClientService classes through their interfaces: contacts, client
 * accounts, properties, property contacts, representatives, selection lists and subscriptions. The
 * stores are static, so a record that one test adds is seen by later tests and by any new service
 * instance. For that reason the assertions count relative to what was there before, or rely on ids
 * the store already holds.
 */
using System.Linq;
using System.Threading.Tasks;
using ClientManagementModule.Interfaces.Clients;
using ClientManagementModule.Interfaces.Contacts;
using ClientManagementModule.Interfaces.Subscriptions;
using ClientManagementModule.MockClientService.Clients;
using ClientManagementModule.MockClientService.Contacts;
using ClientManagementModule.MockClientService.Subscriptions;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Contacts;
using Xunit;

namespace Enterprise.Tests.Part009
{
    // The mock stores are static and shared, so the tests stay in one class and run one at a time.
    public class MockServiceTests
    {
        [Fact]
        public async Task Contacts_are_listed_added_changed_and_paged()
        {
            IContactService service = new ContactService();
            // The contacts are counted first, because another test may already have added some to
            // the shared store.
            int before = (await service.ReturnContacts()).Count();

            // An Id of -1 makes SaveChanges add the contact, and the contact it returns carries a
            // positive id.
            var added = await service.SaveChanges(new Contact { Id = -1, FirstName = "Ann", LastName = "Lee", Email = "ann@test.com" });
            Assert.True(added.Id > 0);
            // A second ContactService instance sees the new contact, so the store is shared rather
            // than held per instance.
            Assert.Equal(before + 1, (await new ContactService().ReturnContacts()).Count());

            // Saving again under the assigned id changes the stored contact in place, which is why
            // the total below is still before + 1.
            await service.SaveChanges(new Contact { Id = added.Id, FirstName = "Anne", LastName = "Lee" });
            Assert.Equal("Anne", (await service.ReturnContact(added.Id)).FirstName);

            // Page 1 with size 4 returns four contacts and sets MoreResults, while TotalResults
            // counts the whole store.
            var page = await service.ReturnPagedContacts(1, 4);
            Assert.Equal(before + 1, page.TotalResults);
            Assert.Equal(4, page.Results.Count());
            Assert.True(page.MoreResults);
            Assert.Equal(new[] { 1, added.Id }, (await service.ReturnContactsByIds(new[] { 1, added.Id })).Select(c => c.Id));
        }

        [Fact]
        public async Task Client_accounts_properties_and_property_contacts_are_added_and_changed()
        {
            IClientExtensionService clients = new ClientExtensionService();
            // An Id of -1 adds the account, and the returned account's id is used for the edit and
            // the lookup below.
            var account = await clients.SaveChanges(new Account("ann", 1, 1) { Id = -1, ContactId = 9, Active = true });
            account.BillingCity = "Dunedin";
            await clients.SaveChanges(account);
            var stored = await clients.ReturnClientExtension(account.Id);
            Assert.Equal("Dunedin", stored.BillingCity);
            Assert.Equal("ann", stored.Username);

            IPropertyService properties = new PropertyExtensionService();
            Assert.Equal(2, (await properties.ReturnClientPropertyExtensions(1)).Count());
            var property = await properties.SaveChanges(new Property { Id = -1, ClientId = 1, PropertyName = "Hill" });
            // The client already has two properties, and this first added property is given id 4,
            // which the update on the next line reuses.
            Assert.Equal(4, property.Id);
            await properties.SaveChanges(new Property { Id = 4, ClientId = 1, PropertyName = "Hill Top" });
            Assert.Contains((await properties.ReturnClientPropertyExtensions(1)), p => p.PropertyName == "Hill Top");

            IPropertyContactService propertyContacts = new PropertyContactService();
            var link = await propertyContacts.SaveChanges(new PropertyContact { Id = -1, PropertyId = 2, ContactId = 4, ContactRelationship = "Vet" });
            Assert.Contains((await propertyContacts.ReturnPropertyContacts(2)), c => c.Id == link.Id && c.ContactRelationship == "Vet");
        }

        [Fact]
        public async Task Representatives_are_added_and_removed()
        {
            IRepresentitvesService service = new RepresentitvesService();
            // This insert uses Id 0 rather than -1. The returned value is ignored, so the new
            // representative is found by company and contact instead.
            await service.SaveChanges(new Representitive { Id = 0, ContactId = 5, CompanyId = 2, Active = true });
            var added = (await service.ReturnRepresentitivesByCompany(2)).Single(r => r.ContactId == 5);

            await service.DeleteRepresentitive(added.Id);
            Assert.DoesNotContain(await service.GetRepresentitives(), r => r.Id == added.Id);
        }

        [Fact]
        public async Task Each_selection_service_lists_its_own_items()
        {
            IClientSelectionService products = new ClientProductSelectionService();
            IClientSelectionService sampleTypes = new ClientSampleTypeSelectionService();

            // The comparison is in order, so the product list must be exactly these two texts, and
            // the sample-type list must not include Basic.
            Assert.Equal(new[] { "Basic", "Hosted" }, (await products.ReturnsClientSelectionItems()).Select(i => i.Text));
            Assert.DoesNotContain("Basic", (await sampleTypes.ReturnsClientSelectionItems()).Select(i => i.Text));
        }

        [Fact]
        public async Task Subscriptions_are_listed_by_client_and_by_subscription()
        {
            IClientSubscriptionService clientSubscriptions = new ClientSubscriptionService();
            ISubscriptionService subscriptions = new SubscriptionService();

            var ofClient = (await clientSubscriptions.ReturnClientSubscriptions(1)).ToList();
            // Client 1 holds subscriptions 1 and 2. Subscription 2 has no DateTo and is held by
            // clients 1 and 3.
            Assert.Equal(new[] { 1, 2 }, ofClient.Select(s => s.SubscriptionId));
            var subscription = await subscriptions.ReturnSubscription(ofClient[1].SubscriptionId);
            Assert.Null(subscription.DateTo);
            Assert.Equal(new[] { 1, 3 }, (await clientSubscriptions.ReturnClientSubscriptionsBySubscription(subscription.Id)).Select(s => s.ClientId));
            // An unknown subscription id gives null.
            Assert.Null(await subscriptions.ReturnSubscription(99));
        }
    }
}
