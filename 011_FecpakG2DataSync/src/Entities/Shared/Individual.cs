/*
 * Record for one individual, linked by optional ids to a client, mob, gender, paddock and drench.
 * Age may be held as YearOfBirth, DateOfBirth or both, since each is nullable, and IsDirty is a
 * nullable bool, so it can be null as well as true or false.
 */
using System;
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class Individual
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int Id { get; set; }
        public string Name { get; set; }
        public int? ClientId { get; set; }
        public virtual int? MobId { get; set; }
        public virtual int? GenderId { get; set; }
        public virtual bool? IsDirty { get; set; }
        public virtual DateTime? LastTreated { get; set; }
        public virtual int? YearOfBirth { get; set; }
        public virtual DateTime? DateOfBirth { get; set; }
        public virtual int? PaddockId { get; set; }
        public virtual int? DrenchId { get; set; }
    }
}
