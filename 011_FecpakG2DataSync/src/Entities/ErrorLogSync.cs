using System.ComponentModel.DataAnnotations;
using DalbeNia.Web.Models;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Error log when upload sync
    /// </summary>
    public class ErrorLogSync : ErrorLog        
    {
        /// <summary>
        /// Local key added on top of the inherited ErrorLog fields.
        /// </summary>
        [Key]
        public int KeyId { get; set; }  
    }
}
