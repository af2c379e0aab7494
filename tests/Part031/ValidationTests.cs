/*
 * Runs a validator built on ValidateBase<Person> and the email check of TGRegularExpressions.
 * PersonValidator keeps the person it was built with in a static field. ExtraValidate hands
 * Data.Name to ValidateProperty, and the matching CheckName rule adds or removes the "Name" error
 * on that person. The first test reads those errors back through the person's indexer and Error
 * text.
 */
using LorvaTec.Shared.Validation;
using Xunit;

namespace Enterprise.Tests.Part031
{
    public class ValidationTests
    {
        public class Person : BaseDataError
        {
            public string Name { get; set; }
        }

        // A validator in the shape the lab models use: static Check{Property} rules that reach the
        // data through a static slot, found and run by ValidateProperty.
        public class PersonValidator : ValidateBase<Person>
        {
            /// <summary>
            /// Static, so every PersonValidator shares it: each constructor overwrites it, and
            /// CheckName checks only the person passed to the most recent constructor.
            /// </summary>
            static Person current;

            public PersonValidator(Person person) : base(person) { current = person; }

            public static void CheckName()
            {
                // A whitespace-only name such as " " counts as missing. A valid name removes the
                // error, so a second run after a correction leaves no old message.
                if (string.IsNullOrWhiteSpace(current.Name)) current.AddError("Name", "Name is required");
                else current.RemoveError("Name");
            }

            protected override void ExtraValidate()
            {
                ValidateProperty(() => Data.Name);
            }
        }

        [Fact]
        public void Validate_runs_static_check_rules_and_collects_errors()
        {
            var good = new Person { Name = "Ann" };
            Assert.True(new PersonValidator(good).Validate());
            // A property with no error reads back as the empty string, not null.
            Assert.Equal(string.Empty, good["Name"]);

            var bad = new Person { Name = " " };
            Assert.False(new PersonValidator(bad).Validate());
            // The error was added under "Name" and is read under "NAME", so the lookup is expected
            // to ignore case.
            Assert.Equal("Name is required", bad["NAME"]);
            // The summary is expected to give the property name in lower case before its message.
            Assert.Contains("name: Name is required", bad.Error);
        }

        [Fact]
        public void IsValidEmail_accepts_an_address_and_refuses_a_broken_one()
        {
            Assert.True(TGRegularExpressions.IsValidEmail("lab.staff@example.co.nz"));
            Assert.False(TGRegularExpressions.IsValidEmail("lab staff@example"));
            Assert.False(TGRegularExpressions.IsValidEmail(""));
        }
    }
}
