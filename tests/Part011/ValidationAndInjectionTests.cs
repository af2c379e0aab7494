/*
 * Checks client and test-submission validation, the Conflictable wrapper, and how [Inject] fields
 * are filled from DependecyStorage registrations. The client cases add clients to
 * SharedSyncData.Instance inside a Part011Env scope. They then validate fresh ClientSync objects
 * and read each error through the indexer, keyed by property name. The injection case registers
 * two factories under separate owner objects. It removes both in a finally block because the
 * registrations are static and would otherwise reach later tests.
 */
using System;
using DalbeNia.Web.Models;
using FecpakG2DataSync.Entities;
using FecpakG2DataSync.Entities.Shared;
using FecpakG2DataSync.Helpers;
using FecpakG2DataSync.Helpers.Attributes;
using FecpakG2DataSync.Sync;
using FecpakG2DataSync.Validation;
using FecpakG2DataSync.Validation.Shared;
using Xunit;

namespace Enterprise.Tests.Part011
{
    /// <summary>
    /// Tests in one xunit collection run one after another, which matters here because
    /// WebFactory.Staff and the dependency registrations are static.
    /// </summary>
    [Collection("Part011")]
    public class ValidationAndInjectionTests
    {
        [Fact]
        public void ClientValidation_RejectsEmailOrUsernameTakenByAnotherActiveClient_AndPortalNeedsEmail()
        {
            using (new Part011Env())
            {
                WebFactory.Staff = new StaffInformation { StaffId = 1, AgentId = 4 };
                var shared = SharedSyncData.Instance;
                // This first client must pass; its email is the value the later username check
                // collides with.
                Assert.False(shared.AddClient(NewClient(c => { c.Email = "ann@example.org"; })).HasErrors);
                // This client is inactive and only needs to exist, so its result is not checked.
                shared.AddClient(NewClient(c => { c.Username = "retired"; c.Active = false; }));

                // The username differs from the stored email only in letter case, yet it is
                // rejected. So the comparison ignores case and checks usernames against other
                // clients' emails.
                var sameEmailAsUsername = NewClient(c => { c.Username = "ANN@example.org"; });
                ClientSyncValidation.DoValidation(sameEmailAsUsername);
                Assert.Equal("User Name Already Exists", sameEmailAsUsername["Username"]);

                // The name belongs only to the inactive client, and no error results, so only
                // active clients block a name.
                var inactiveNameReused = NewClient(c => { c.Username = "retired"; });
                ClientSyncValidation.DoValidation(inactiveNameReused);
                Assert.False(inactiveNameReused.HasErrors);

                // This client is otherwise valid, so the only error expected is the missing email
                // that portal access requires.
                var portalWithoutEmail = NewClient(c => { c.Username = "bob"; c.CanAccessPortal = true; });
                ClientSyncValidation.DoValidation(portalWithoutEmail);
                Assert.Equal("Email required when client can access portal.", portalWithoutEmail["Email"]);

                // This object skips NewClient, so the required fields stay unset. Both the format
                // error and the country error appear together, which shows validation collects
                // every failure rather than stopping at the first.
                var missing = new ClientSync { Email = "not-an-email" };
                ClientSyncValidation.DoValidation(missing);
                Assert.Equal("The email entered is not in a valid format", missing["Email"]);
                Assert.Equal("The country where the client resides is required", missing["CountryId"]);
            }
        }

        /// <summary>
        /// The base values make a client that passes validation, so each case differs from a valid
        /// client only in what its lambda sets.
        /// </summary>
        private static ClientSync NewClient(Action<ClientSync> set)
        {
            var client = new ClientSync { FirstName = "A", Address = "1 Road", Phone = "1", FarmLocation = "Hill", CountryId = 1, Active = true };
            set(client);
            return client;
        }

        [Fact]
        public void TestSubmissionValidation_RequiresMobAndDate_RejectsAddNewMarkersAndFutureYears_AndClearsFixedFields()
        {
            // MobID and DrenchID of -1 draw the "add new" messages, IsIndividual with no
            // individual chosen draws the individual message, next year is out of range, and
            // DateSampleCollected is never set.
            var submission = new TestSubmissionSync { MobID = -1, DrenchID = -1, YearOfBirth = DateTime.Now.Year + 1, IsIndividual = true };

            // The method returns false and records one message per failing field on the submission
            // itself.
            Assert.False(ClientSyncData.ValidateTestSubmission(submission));
            Assert.Equal("Please add new Composite/Mob name", submission["MobID"]);
            Assert.Equal("Please add new Drench name", submission["DrenchID"]);
            Assert.Equal("Please select or add an individual.", submission["IndividualID"]);
            // Only the start of this message is pinned, because the rest depends on the current
            // year.
            Assert.StartsWith("Year cannot be greater than", submission["YearOfBirth"]);
            Assert.Equal("Date Sample Collected is required", submission["DateSampleCollected"]);

            submission.MobID = 3;
            submission.DrenchID = 2;
            submission.IsIndividual = false;
            // The current year is accepted: in year Y, Y passes while Y+1 above failed, so the
            // limit is inclusive.
            submission.YearOfBirth = DateTime.Now.Year;
            submission.DateSampleCollected = DateTime.Today;

            // Correcting every field turns the result true, so the earlier errors do not linger on
            // the object.
            Assert.True(ClientSyncData.ValidateTestSubmission(submission));
        }

        [Fact]
        public void Conflictable_KeepsOnlyTheLatestRivalUntilRemoved()
        {
            // Constructing with a null rival counts as a conflict straight away, unlike the
            // parameterless constructor checked below.
            var conflict = new Conflictable<string>(null);
            Assert.True(conflict.HasConflict);
            conflict.AddConflict("first");
            conflict.AddConflict("second");
            // The second AddConflict replaced the first, so only one rival is ever held.
            Assert.Equal("second", conflict.ConflictRival);
            conflict.RemoveConflict();
            // RemoveConflict clears both the flag and the rival.
            Assert.False(conflict.HasConflict);
            Assert.Null(conflict.ConflictRival);
            Assert.False(new Conflictable<string>().HasConflict);
        }

        public interface IGreeter { string Name { get; } }
        /// <summary>
        /// IMissing has no registration anywhere, which drives the error case.
        /// </summary>
        public interface IMissing { }
        private class Greeter : IGreeter { public string Name { get; set; } }

        /// <summary>
        /// Nothing is called after construction, yet the field is filled, so the
        /// PropertyChangedBase constructor is what fills [Inject] fields.
        /// </summary>
        private class NeedsGreeter : PropertyChangedBase
        {
            [Inject] private IGreeter greeter;
            public IGreeter Greeter => greeter;
        }

        /// <summary>
        /// This class has one resolvable field and one unresolvable field. The expected message
        /// names only IMissing.
        /// </summary>
        private class NeedsMissing : PropertyChangedBase
        {
            [Inject] private IGreeter greeter;
            [Inject] private IMissing missing;
        }

        /// <summary>
        /// The GC.KeepAlive call in finally keeps this instance reachable, so its finaliser cannot
        /// run during the collection forced below.
        /// </summary>
        private static readonly DependecyStorage Storage = new DependecyStorage();

        /// <summary>
        /// NoInlining keeps the new storage object local to this call, so it is unreachable once
        /// the method returns and GC.Collect can finalise it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void DropAStorage()
        {
            new DependecyStorage();
        }

        [Fact]
        public void InjectFields_AreFilledFromTheLatestRegistrationOnce_AndMissingOnesAreNamed()
        {
            var ownerA = new object();
            var ownerB = new object();
            // This counts factory calls, to show the instance is created lazily and then shared.
            var created = 0;
            DependecyStorage.AddDependency(typeof(IGreeter), () => { created++; return new Greeter { Name = "A" }; }, ownerA);
            DependecyStorage.AddDependency(typeof(IGreeter), () => { created++; return new Greeter { Name = "B" }; }, ownerB);
            try
            {
                var first = new NeedsGreeter();
                var second = new NeedsGreeter();
                // The owner B registration was added last, so it wins.
                Assert.Equal("B", first.Greeter.Name);
                Assert.Same(first.Greeter, second.Greeter);
                // One call in total means A's factory was never used and B's ran only once for
                // both objects.
                Assert.Equal(1, created);

                var error = Assert.Throws<NotImplementedException>(() => new NeedsMissing());
                // The message lists only the interfaces that lack a registration.
                Assert.Equal("Interfaces IMissing are not implemented", error.Message);

                DependecyStorage.RemoveByOwner(ownerB);
                // A storage object that a window's locator let go of keeps the registrations of
                // the others when it is finalised.
                DropAStorage();
                GC.Collect();
                GC.WaitForPendingFinalizers();
                // Removing owner B falls back to owner A's registration, which also survived the
                // finalised storage object. A's factory runs here, taking the call count to 2.
                Assert.Equal("A", new NeedsGreeter().Greeter.Name);
            }
            finally
            {
                // Both owners are removed again, since the registrations are static and owner B's
                // removal may already have happened.
                DependecyStorage.RemoveByOwner(ownerA);
                DependecyStorage.RemoveByOwner(ownerB);
                GC.KeepAlive(Storage);
            }
        }
    }
}
