/*
 * Checks two helpers: BaseValidate's error store, read through IDataErrorInfo, and the property
 * copying done by Clone and ChangeTrackingHelper. The first test shows that error keys ignore
 * case, that a second AddError for the same property replaces the first, and that one RemoveError
 * empties the store. The second test copies a new Row onto one already held and expects the
 * target's [Key] value to survive. It then snapshots that row into a baseline so HasChanges can
 * compare the two.
 */
using System.ComponentModel;
using ObvoTia.Helpers;
using ValvaRex.Validation;
using Xunit;

namespace Enterprise.Tests.Part032
{
    public class BaseValidateTests
    {
        public class Record : BaseValidate
        {
            public string Name { get; set; }
        }

        [Fact]
        public void Errors_are_added_replaced_removed_and_reported_through_IDataErrorInfo()
        {
            var record = new Record();
            IDataErrorInfo info = record;

            record.AddError("Name", "first");
            // The same key in other case replaces "first" rather than adding a second entry; the
            // single RemoveError below relies on that.
            record.AddError("NAME", "second");
            Assert.True(record.HasErrors);
            Assert.Equal("second", info["name"]);
            Assert.Contains("name: second", info.Error);
            // A property with no error reads as the empty string.
            Assert.Equal(string.Empty, info["Other"]);

            record.RemoveError("Name");
            // One removal clears HasErrors, which shows the two adds above left only one entry.
            Assert.False(record.HasErrors);
            Assert.Equal(string.Empty, info.Error);
        }

        public class Row
        {
            [System.ComponentModel.DataAnnotations.Key]
            public int KeyId { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public byte[] PassAuth { get; set; }
        }

        [Fact]
        public void Clone_onto_a_stored_row_keeps_its_key_and_copies_the_values()
        {
            // KeyId 0 differs from the stored row's 3, so the assert below shows Clone left the
            // target's key alone. PassAuth makes a byte array part of the copy.
            var downloaded = new Row { KeyId = 0, Id = 7, Name = "new", PassAuth = PasswordHelper.HashPassword("pw") };
            var stored = new Row { KeyId = 3, Id = 7, Name = "old" };

            downloaded.Clone(stored);
            Assert.Equal(3, stored.KeyId);
            Assert.Equal("new", stored.Name);
            // Array equality compares contents, so this holds only if HashPassword gives the same
            // bytes for the same input.
            Assert.Equal(PasswordHelper.HashPassword("pw"), stored.PassAuth);

            var baseline = new Row();
            ChangeTrackingHelper.Clone(stored, baseline);
            // Unlike Clone above, this copy carries the key across: baseline started at 0 and now
            // holds 3.
            Assert.Equal(3, baseline.KeyId);
            // Straight after the copy the two rows match; changing one string is enough for
            // HasChanges to report a difference.
            Assert.False(ChangeTrackingHelper.HasChanges(baseline, stored));
            stored.Name = "edited";
            Assert.True(ChangeTrackingHelper.HasChanges(baseline, stored));
        }
    }
}
