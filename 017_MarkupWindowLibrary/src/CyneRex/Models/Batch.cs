/*
 * Holds a batch's ID, name, global flag and maximum score as settable properties.
 */
namespace CyneRex.Models
{
    public class Batch
    {
        public int BatchID { get; set; }
        public bool IsGlobal { get; set; }
        public string BatchName { get; set; }
        public int MaxScore { get; set; }
    }
}
