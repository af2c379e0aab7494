/*
 * Plain name, id and checked-state triple, with no validation base class.
 */
namespace NorvoVio.Models
{
    public class CheckboxItem
    {
        public string ItemName { get; set; }
        public int ItemId { get; set; }
        public bool Checked { get; set; }
    }
}
