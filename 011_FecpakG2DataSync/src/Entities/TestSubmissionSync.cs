using System;
using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;
using DalbeNia.Web.Models;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Local copy of a test submission with lab and sample IDs and a local key added.
    /// </summary>
    public class TestSubmissionSync : TestSubmission
    {
        [Key]
        public int KeyId { get; set; }

        public virtual int SubmissionSampleId { get; set; }
        
        public virtual int SubmissionLabId { get; set; }

        /// <summary>
        /// Not nullable, so it holds DateTime.MinValue until set.
        /// </summary>
        public virtual DateTime EnteredDate { get; set; }

        /// <summary>
        /// Marks a submission created locally and not yet known to the web side.
        /// </summary>
        public bool IsTemp { get; set; }
        
        /// <summary>
        /// This submission has been edited and can ignored web fetch newer version details.
        /// As soon as this flag is set we want to not sync this submission again.
        /// </summary>
        public bool IsDirty { get; set; }
    }
}
