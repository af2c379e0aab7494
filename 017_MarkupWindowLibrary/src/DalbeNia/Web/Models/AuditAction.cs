/*
 * Enumerates five audit actions, numbered 0 to 4 in declaration order.
 */
namespace DalbeNia.Web.Models
{
    public enum AuditAction
    {
        CheckSave,
        SaveUseExisting,
        IgnoreChanges,
        SaveNoNotify,
        SaveNotify
    }
}
