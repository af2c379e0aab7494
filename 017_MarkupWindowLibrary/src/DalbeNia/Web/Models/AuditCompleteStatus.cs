/*
 * Enumerates six audit completion outcomes, numbered 0 to 5 in declaration order.
 */
namespace DalbeNia.Web.Models
{
    public enum AuditCompleteStatus
    {
        ResultsSent,
        Saved,
        SavedNoNotify,
        SavedNotify,
        ChangesIgnored,
        ChangesSavedUsingExisting
    }
}
