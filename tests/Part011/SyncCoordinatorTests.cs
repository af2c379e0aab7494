/*
 * Drives the client and shared sync coordinators end to end against the API object from
 * Part011Env, whose routes answer with fixed JSON or with handlers that echo posted records back
 * under a server id. Records made offline get negative ids. The tests check that these are
 * uploaded first, that the checksums sent afterwards use the server ids, that only tables the
 * checksum answer marks as required are downloaded, and that child links move to the new ids. The
 * last two tests cover the id sequence for offline links and the product filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalbeNia.Web.Models;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Sync.SyncClasses;
using FecpakG2DataSync.Sync.SyncClasses.Shared;
using Newtonsoft.Json;
using Xunit;
using DrenchLookup = FecpakG2DataSync.Entities.DrenchLookup;

namespace Enterprise.Tests.Part011
{
    [Collection("Part011")]
    public class SyncCoordinatorTests
    {
        [Fact]
        public void ClientRunSync_UploadsSendsChecksumsDownloadsChangedTablesAndRecordsTheSync()
        {
            using (var env = new Part011Env())
            {
                // ClientSyncData runs as this client, and the Dispose of Part011Env clears
                // WebFactory.Client again afterwards.
                WebFactory.Client = new ClientAuth { ClientID = 12, AgentId = 3 };
                var server = new List<DrenchLookup> { new DrenchLookup { DrenchId = 8, DrenchName = "Eight" } };
                // The handler gives each posted drench server id 90 and adds it to the server
                // list, so the later drench GET returns both 8 and 90.
                env.Api.On("POST /api/ClientDataSync/AddDrench", r =>
                {
                    var added = JsonConvert.DeserializeObject<DrenchLookup>(r.Body);
                    added.DrenchId = 90;
                    server.Add(added);
                    return new LabApiStandIn.Answer { Body = JsonConvert.SerializeObject(added) };
                });
                // Only drench and animal types are marked as required, so those two tables are
                // fetched and tables such as breeds are never requested.
                env.Api.On("POST /api/ClientDataSync/CheckChecksums", "{\"DrenchRequired\":true,\"AnimalTypeRequired\":true}");
                env.Api.On("GET /api/ClientDataSync/Drench", r => new LabApiStandIn.Answer { Body = JsonConvert.SerializeObject(server) });
                env.Api.On("GET /api/ClientDataSync/animaltypes", "[{\"AnimalTypeId\":1,\"AnimalName\":\"Sheep\"}]");
                env.Api.On("GET /api/OfflineDataSync/BaseMicroIParameters", "[]");
                env.Api.On("GET /api/OfflineDataSync/MicroIOverrideParameters", "[]");
                env.Api.On("GET /api/OfflineDataSync/ClientMicroIOverrideParameters", "[]");

                var sync = ClientSyncData.Instance;
                // The drench is added without an id, so it stays local until the upload gives it
                // one.
                sync.AddDrench(new DrenchLookup { DrenchName = "Offline" });
                // This is a temporary submission under a negative id, and the final asserts show
                // it is no longer stored under -30 after the sync.
                new SyncTestSubmission().AddRecord(new TestSubmissionSync { SubmissionSampleId = -30, IsTemp = true, AnimalTypeID = 1 });
                Assert.True(sync.SyncRequired());

                var progress = new List<string>();
                // Only messages with no sender and a step count are progress, and each one is
                // recorded as done/total.
                EventHandler<MessageEventArgs> onMessage = (s, e) => { if (s == null && e.NumberOfSteps != null) progress.Add(e.StepsComplete + "/" + e.NumberOfSteps); };
                sync.MessageRaised += onMessage;
                // Waiting with a timeout turns a hung sync into a failed assert. The handler is
                // detached in finally because ClientSyncData.Instance outlives this test.
                try { Assert.True(sync.RunSync().Wait(TimeSpan.FromSeconds(60)), "the sync did not end"); }
                finally { sync.MessageRaised -= onMessage; }

                // Every step is counted against one fixed total and the last one completes it.
                Assert.All(progress, p => Assert.EndsWith("/25", p));
                Assert.Equal("25/25", progress.Last());

                Assert.False(sync.SyncRequired());
                Assert.NotNull(sync.ReturnSync().LastSync);
                // Uploads run first, so the checksum covers the drench under its server id.
                var drenchChecksum = ChecksumHelper.CreateChecksum(new List<DrenchLookup> { new DrenchLookup { DrenchId = 90, DrenchName = "Offline" } });
                // The body posted to CheckChecksums must carry the checksum of exactly that one
                // drench under id 90.
                Assert.Equal(drenchChecksum, JsonConvert.DeserializeObject<DataChanges>(env.Api.RequestsTo("/api/ClientDataSync/CheckChecksums").Single().Body).DrenchChecksum);
                Assert.Equal(new[] { 8, 90 }, sync.ReturnDrenches().Select(d => d.DrenchId).OrderBy(i => i));
                Assert.Equal("Sheep", sync.ReturnAnimalTypes().Single().AnimalName);
                Assert.Null(sync.ReturnTestSubmission(-30));
                // No request went to Breeds, because the checksum answer did not mark it as
                // required.
                Assert.Empty(env.Api.RequestsTo("/api/ClientDataSync/Breeds"));
            }
        }

        [Fact]
        public void SharedSynchronise_UploadsOfflineClientsRepointsTheirLinksAndMirrorsChangedSets()
        {
            using (var env = new Part011Env())
            {
                WebFactory.Staff = new StaffInformation { StaffId = 3, AgentId = 9 };
                // Each uploaded client is echoed back as id 500, the same id the Clients GET
                // lists.
                env.Api.On("POST /api/OfflineDataSync/AddClientAsync", r =>
                {
                    var client = JsonConvert.DeserializeObject<ClientSync>(r.Body);
                    client.Id = 500;
                    return new LabApiStandIn.Answer { Body = JsonConvert.SerializeObject(client) };
                });
                env.Api.On("POST /api/OfflineDataSync/CheckChecksums", "{\"ClientRequired\":true}");
                env.Api.On("GET /api/OfflineDataSync/Clients", "[{\"Id\":500,\"FirstName\":\"Ann\",\"Active\":true},{\"Id\":600,\"FirstName\":\"Bob\",\"Active\":true}]");
                env.Api.On("GET /api/OfflineDataSync/BaseMicroIParameters", "[]");
                env.Api.On("GET /api/OfflineDataSync/MicroIOverrideParameters", "[]");

                var shared = SharedSyncData.Instance;
                // The first offline client gets id -11, and the mob below is linked to it by that
                // negative id.
                var added = shared.AddClient(new ClientSync { FirstName = "Ann", Address = "1 Road", Phone = "123", FarmLocation = "Hill", CountryId = 1, Username = "ann", Active = true });
                Assert.Equal(-11, added.Id);
                // After the upload, this mob's ClientId must have been moved to 500.
                new SyncMobs().AddRecord(new Mob { Id = 4, Name = "Ewes", ClientId = -11 });
                Assert.True(shared.SyncRequired());

                shared.Synchronise();

                Assert.False(shared.SyncRequired());
                Assert.Equal("ann", JsonConvert.DeserializeObject<ClientSync>(env.Api.RequestsTo("/api/OfflineDataSync/AddClientAsync").Single().Body).Username);
                // The clients now held are the server's 500 and 600, and the offline id -11 is no
                // longer present.
                Assert.Equal(new[] { 500, 600 }, shared.ReturnAllClients().Select(c => c.Id).OrderBy(i => i));
                Assert.Equal(500, shared.ReturnMobs().Single().ClientId);
            }
        }

        [Fact]
        public void LinksAddedOfflineForAServerClient_EachGetANewNegativeId()
        {
            using (new Part011Env())
            {
                var shared = SharedSyncData.Instance;
                // Links made for a server client still get negative ids, and the company links and
                // company-rep links each count down from -11 separately.
                Assert.Equal(-11, shared.AddClientCompany(new ClientCompany { ClientId = 500, CompanyId = 20 }).Id);
                Assert.Equal(-12, shared.AddClientCompany(new ClientCompany { ClientId = 500, CompanyId = 21 }).Id);
                Assert.Equal(-11, shared.AddClientCompanyRep(new ClientCompanyRepresentative { ClientId = 500, CompanyId = 20, RepId = 1 }).Id);
                Assert.Equal(-12, shared.AddClientCompanyRep(new ClientCompanyRepresentative { ClientId = 500, CompanyId = 21, RepId = 1 }).Id);
            }
        }

        [Fact]
        public void ReturnProducts_KeepsProductsOfTheAnimalTypeSoldByTheClientsCompany_InSortOrder()
        {
            using (new Part011Env())
            {
                WebFactory.Staff = new StaffInformation { StaffId = 3, AgentId = 9 };
                // Products 1, 2 and 3 are for animal type 7 and product 4 for type 8. Company 20
                // sells 1, 2 and 4, and company 21 sells 3.
                var products = new SyncProducts();
                products.AddRecord(new Product { Id = 1, Name = "Faecal egg count", SortOrder = 2 });
                products.AddRecord(new Product { Id = 2, Name = "Larval culture", SortOrder = 1 });
                products.AddRecord(new Product { Id = 3, Name = "Other company", SortOrder = 0 });
                products.AddRecord(new Product { Id = 4, Name = "Cattle only", SortOrder = 0 });
                var animalTypes = new SyncAnimalTypeProducts();
                foreach (var id in new[] { 1, 2, 3 }) animalTypes.AddRecord(new AnimalTypeProduct { Id = id, AnimalTypeId = 7, ProductId = id });
                animalTypes.AddRecord(new AnimalTypeProduct { Id = 4, AnimalTypeId = 8, ProductId = 4 });
                var companyProducts = new SyncCompanyProducts();
                foreach (var id in new[] { 1, 2, 4 }) companyProducts.AddRecord(new CompanyProduct { Id = id, CompanyId = 20, ProductId = id });
                companyProducts.AddRecord(new CompanyProduct { Id = 3, CompanyId = 21, ProductId = 3 });
                new SyncClientCompanyLink().AddRecord(new ClientCompany { Id = 1, ClientId = 500, CompanyId = 20 });
                new SyncClientCompanyLink().AddRecord(new ClientCompany { Id = 2, ClientId = 500, CompanyId = 21 });

                // With client 500, company 20 and animal type 7, products 1 and 2 remain: product
                // 3 is sold only by company 21, even though the client is linked to it, and
                // product 4 is for type 8. Sorting by SortOrder puts product 2 first.
                var names = SharedSyncData.Instance.ReturnProducts(500, 20, 7).Select(p => p.Name);

                Assert.Equal(new[] { "Larval culture", "Faecal egg count" }, names);
            }
        }
    }
}
