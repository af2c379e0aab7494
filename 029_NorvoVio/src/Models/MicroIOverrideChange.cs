/*
 * One batch of override edits: the records to keep and the IDs to delete. Both are null until set.
 */
using FecpakG2DataSync.Entities;
using System.Collections.Generic;

namespace NorvoVio.Models
{
    public class MicroIOverrideChange
    {
        public IEnumerable<MicroIOverrideParameter> Records { get; set; }
        
        public IEnumerable<int> DeletedRecordIds { get; set; }
    }
}
