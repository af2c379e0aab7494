/*
 * Data holder for a help request's unit, issue text, sender name and email.
 */
namespace DalbeNia.Web.Models
{
    public class HelpRequest
    {
        public string HeadUnitName { get; set; }
        public string IssueDetail { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
    }
}
