/*
 * Holds details of one technician's saved markup on a sample: staff, save time, optional change
 * count and a link to the final markup.
 */
using FecpakG2DataSync.Helpers;
using System;

namespace DalbeNia.Web.Models
{
    public class TechnicianSampleMarkupDetailShared : PropertyChangedBase
    {
        public int Id { get; set; }
        public bool IsAudit { get; set; }
        public int SampleId { get; set; }
        public int StaffId { get; set; }
        public string StaffName { get; set; }
        public DateTime TimeSaved { get; set; }
        public int? MarkupChanges { get; set; }
        private bool _IsFinal;
        /// <summary>
        /// Only IsFinal notifies listeners. Its setter ignores equal values and raises
        /// PropertyChanged through the base class, so bindings to the other properties won't
        /// refresh on change.
        /// </summary>
        public bool IsFinal { get => _IsFinal; set {
                if (value != IsFinal)
                {
                    _IsFinal = value;
                    RaisePropertyChanged(() => IsFinal);
                }
            }
        }
        public int? FinalMarkupId { get; set; }
    }
}
