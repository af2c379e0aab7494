using System.ComponentModel.DataAnnotations;
using FecpakG2DataSync.Helpers;

namespace FecpakG2DataSync.Entities
{
    /// <summary>
    /// Condition of Stock
    /// </summary>
    public class StockConditionLookup : PropertyChangedBase
    {
         /// <summary>
         /// Local key only. StockConditionID is the identifier sync matches on.
         /// </summary>
         [Key]
        public int KeyId { get; set; }
 
        [CysavelIdentifier]
        public virtual int StockConditionID { get; set; }

        /// <summary>
        /// Name of the stock condition
        /// </summary>
        public virtual string ConditionName { get; set; }

        /// <summary>
        /// Code of the condition
        /// </summary>
        public virtual int ConditionCode { get; set; }
    }
}
