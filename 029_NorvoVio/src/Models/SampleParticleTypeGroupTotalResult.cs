/*
 * A result row giving a particle type group's ID, name and unit with its total count, which may be
 * null.
 */
using System;

namespace NorvoVio.Models
{
    public class SampleParticleTypeGroupTotalResult
    {
        public int GroupId { get; set; }

        public string GroupName { get; set; }

        public string GroupUnit { get; set; }

        public Nullable<int> TotalParticleTypeCount { get; set; }
    }
}
