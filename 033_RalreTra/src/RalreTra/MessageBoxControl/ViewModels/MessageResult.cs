/*
 * Single-choice result of a message box, unlike the combinable MessageButton flags.
 */
namespace RalreTra.MessageBoxControl.ViewModels
{
    public enum MessageResult
    {
        Yes,
        No,
        Ok,
        Cancel
    }
}
