/*
 * Holds an ID plus the button text and document link for a help entry.
 */
namespace DalbeNia.Web.Models
{
    public class MarkupHelp
    {
        public string ButtonText { get; set; }
        public string DocumentLink { get; set; }
        public int Id { get; set; }
    }
}
