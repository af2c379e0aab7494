/*
 * One sample with its ids, dates and flags, deriving from BaseValidate; SampleId is the marked
 * identifier, and KeyId is left out of checksums. LabId, AgentId and SampleTypeId are required
 * ints, while the mob, individual, drench, paddock and staff ids are nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ValvaRex.Validation;
using FecpakG2DataSync.Helpers;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class SampleFull : BaseValidate
    {
        [Key]
        public int KeyId { get; set; }
        [CysavelIdentifier]
        public int SampleId { get; set; }
        public string ContractNumber { get; set; }
        public int SampleTypeId { get; set; }
        public bool IsIndividual { get; set; }
        public int? DrenchId { get; set; }
        public DateTime? LastTreated { get; set; }
        public int LabId { get; set; }
        public int? IndividualId { get; set; }
        public int? SILId { get; set; }
        public int? MobId { get; set; }
        public string SampleComments { get; set; }
        public int? StaffId { get; set; }
        public bool UsesPhoto { get; set; }
        public bool Active { get; set; }
        public bool Priority { get; set; }
        public int AgentId { get; set; }
        public int? DrenchSmartSampleId { get; set; }
        public Boolean AllPhotosAdded { get; set; }
        public DateTime? AllPhotosAddedTime { get; set; }
        public DateTime? DateSampleCollected { get; set; }
        public DateTime? DateOfBirth { get; set; }
        /// <summary>
        /// Paddock holds text while PaddockId holds an optional id; they are separate fields, and
        /// nothing here keeps them in step.
        /// </summary>
        public String Paddock { get; set; }
        public Int32? YearOfBirth { get; set; }
        public int? PaddockId { get; set; }
        public int? StockConditionId { get; set; }
        /// <summary>
        /// Use the name as written: checksum JSON includes property names, so renaming it changes
        /// the checksum of every sample.
        /// </summary>
        public Boolean? StockPerfomanceConcern { get; set; }
    }
}
