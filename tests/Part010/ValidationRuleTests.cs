/*
 * Checks the validator classes and ResultsEmail.DoValidation through the per-field messages that
 * each model exposes in its string indexer. A failing record is checked for its exact message, and
 * where a field is then corrected, a new validator must pass it.
 */
using System.Collections.Generic;
using ClientManagementModule.Shared.Models.Clients;
using ClientManagementModule.Shared.Models.Email;
using ClientManagementModule.Shared.Models.Subscriptions;
using ClientManagementModule.Shared.Validation.Clients;
using ClientManagementModule.Shared.Validation.Subscriptions;
using Xunit;

namespace Enterprise.Tests.Part010
{
    public class ValidationRuleTests
    {
        [Fact]
        public void Subscription_type_needs_name_code_and_agent_or_client()
        {
            var valid = new SubscriptionType { Name = "Single", Code = "END1", ForClient = true };
            Assert.True(new ValidateSubscriptionType(valid).Validate());

            // A name made only of a space counts as missing. With neither ForAgent nor ForClient
            // set, the same message goes on both fields.
            var invalid = new SubscriptionType { Name = " ", Code = "END1" };
            Assert.False(new ValidateSubscriptionType(invalid).Validate());
            Assert.Equal("Name is required", invalid["Name"]);
            Assert.Equal("For Agent and/or For Client must be selected", invalid["ForAgent"]);
            Assert.Equal("For Agent and/or For Client must be selected", invalid["ForClient"]);

            invalid.Name = "Shared";
            invalid.ForAgent = true;
            // ForAgent alone is enough, just as ForClient alone was above.
            Assert.True(new ValidateSubscriptionType(invalid).Validate());
        }

        [Fact]
        public void Property_and_property_contact_name_their_missing_fields()
        {
            // Every field except the country is filled, so CountryId 0 is the only reason this
            // property fails.
            var property = new Property { PropertyName = "Home", Address = "1 Road", PostCode = "9000", Region = "Otago", CountryId = 0 };
            Assert.False(new ValidatePropertyExtension(property).Validate());
            Assert.Equal("Country is required", property["CountryId"]);
            property.CountryId = 164;
            Assert.True(new ValidatePropertyExtension(property).Validate());

            var contact = new PropertyContact { ContactRelationship = "" };
            Assert.False(new ValidatePropertyContact(contact).Validate());
            Assert.Equal("Contact Relationship is required", contact["ContactRelationship"]);
        }

        [Fact]
        public void Results_email_checks_its_recipient_addresses()
        {
            // A valid To address with empty CC and Bcc lists raises no error, and the next record
            // shows that a null list is accepted too.
            var good = new ResultsEmail(1, 1, "john.doe@test.com", new List<string>(), new List<string>(), null);
            good.DoValidation();
            Assert.False(good.HasErrors);

            var badTo = new ResultsEmail(1, 1, "not an email", new List<string> { "bcc@test.com" }, null, null);
            badTo.DoValidation();
            Assert.Equal("A valid Email is required", badTo["EmailTo"]);

            // The fourth argument is the Bcc list, so its entry fails with the Bcc message. With
            // To empty, EmailCC also gets a message, though its text is not checked.
            var noRecipient = new ResultsEmail(1, 1, "", new List<string> { "nope" }, new List<string>(), null);
            noRecipient.DoValidation();
            Assert.NotEqual(string.Empty, noRecipient["EmailCC"]);
            Assert.Equal("A valid Bcc Email is required", noRecipient["EmailBcc"]);
        }
    }
}
