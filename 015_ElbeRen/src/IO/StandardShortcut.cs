/*
 * Nine common shortcut commands, numbered from zero in declared order.
 */
namespace ElbeRen.IO
{
    public enum StandardShortcut : int
    {
        Copy, Cut, Paste, SelectAll,
        Save, Open, New, Close,
        Print
    }
}
