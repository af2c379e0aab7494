/*
 * Label lookup row pairing an original and an alternative label name with a Hide flag and an
 * animal type id.
 */
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Entities
{
    public class LabelLookup
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public virtual int LabelId { get; set; }
        public virtual string OriginalLabelName { get; set; }
        public virtual string AlternativeLabelName { get; set; }
        public virtual bool Hide { get; set; }
        public virtual int AnimalTypeID { get; set; }

    }
}
