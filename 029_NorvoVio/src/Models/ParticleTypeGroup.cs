/*
 * A validatable particle type group with a name and unit. Its SortOrder and GroupId are nullable,
 * so either may be absent.
 */
using System;
using ValvaRex.Validation;

namespace NorvoVio.Models
{
    public class ParticleTypeGroup : BaseValidate
    {
        public int Id { get; set; }

        public string GroupName { get; set; }

        public string GroupUnit { get; set; }

        public Nullable<int> SortOrder { get; set; }

        public Nullable<int> GroupId { get; set; }
    }
}
