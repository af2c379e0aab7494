/*
 * Device log stored as a byte array, with an Aborted flag and the SampleId it belongs to.
 */
using System.ComponentModel.DataAnnotations;

namespace FecpakG2DataSync.Entities
{
    public class MeldatroLog
    {
        [Key]
        public int KeyId { get; set; }

        public virtual int Id { get; set; }

        [MaxLength]
        public virtual byte[] LogData { get; set; }

        public virtual bool Aborted { get; set; }
        public virtual int SampleId { get; set; }
    }
}
