namespace FecpakG2DataSync.Entities
{
    using System.ComponentModel.DataAnnotations;
    using DalbeNia.Web.Models;

    /// <summary>
    /// Offline login record for a client, built on the shared client model.
    /// </summary>
    public class ClientAuth : ClientInformation
    {
        [Key]
        public int KeyId { get; set; }
        public virtual string TGID { get; set; }
        /// <summary>
        /// For support some clients still using PassAuth for offline authentication
        /// </summary>
        public virtual byte[] PassAuth { get; set; }
        /// <summary>
        /// Secondary secure identifier for a Client (which can still be their email address as an example), but unionised with PassAuth as an offline Username        
        /// </summary>
        public virtual string Username { get; set; }
        /// <summary>
        /// Whether user/client wants to be remembered.
        /// If set to true, then this flag is remembered throughout the system.
        /// </summary>
        public virtual bool? RememberMe { get; set; }

    }
}
