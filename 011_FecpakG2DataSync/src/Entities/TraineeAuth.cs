namespace FecpakG2DataSync.Entities
{
    using System.ComponentModel.DataAnnotations;
    using DalbeNia.Web.Models;

    /// <summary>
    /// Offline login record for a trainee, built on the shared trainee model.
    /// </summary>
    public class TraineeAuth : TraineeInformation
    {
        [Key]
        public int KeyId { get; set; }
        public virtual string TGID { get; set; }
        /// <summary>
        /// Used to be the password ahead of 2.4.1.9
        /// Now is the key identify this person in the Test Submission.
        /// Building a prepared report was error prone with client changing contact etc details when trainee is submitted as an id
        /// </summary>
        public virtual string Username { get; set; }
        /// <summary>
        /// Stored credential bytes used for offline login checks.
        /// </summary>
        public virtual byte[] PassAuth { get; set; }
        /// <summary>
        /// Forces a password change at the next login.
        /// </summary>
        public virtual bool MustChangePassword { get; set; }

    }
}
