/*
 * Display shape of a sample that holds names such as drench, mob, paddock and gender in place of
 * the ids in SampleFull. It has no [Key] or identifier mark.
 */
using System;
using System.ComponentModel.DataAnnotations;
using ObvoTia.Extensions;

namespace FecpakG2DataSync.Entities.Shared
{
    public class SampleView
    {
        public Int32 SampleId { get; set; }
        public String ContractNumber { get; set; }
        public String SampleTypeName { get; set; }
        public Boolean IsIndividual { get; set; }
        public String DrenchName { get; set; }
        public DateTime? LastTreated { get; set; }
        public Int32 LabId { get; set; }
        public String IndividualName { get; set; }
        public String SilNumber { get; set; }
        public String MobName { get; set; }
        public String SampleComments { get; set; }
        public Boolean Priority { get; set; }
        public Boolean AllPhotosAdded { get; set; }
        public DateTime? DateSampleCollected { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public String PaddockName { get; set; }
        public Int32? YearOfBirth { get; set; }
        public String StockConditionName { get; set; }
        public Boolean? StockPerfomanceConcern { get; set; }
        public String Gender { get; set; }
        /// <summary>
        /// Recomputed on each read and has no setter: it is true only while SampleId is zero or
        /// negative, so 0 or -5 give true and 12 gives false.
        /// </summary>
        public Boolean CanEdit
        {
            get
            {
                return this.SampleId <= 0;
            }
        }
    }
}
