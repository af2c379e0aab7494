/*
 * Message box button flags; distinct bits let combinations like OkCancel be bitwise ORs.
 */
using System;

namespace RalreTra.MessageBoxControl.ViewModels
{
    [Flags]
    public enum MessageButton
    {
        Yes = 1,
        No = 2,
        Ok = 4,
        Cancel = 8,
        YesNo = Yes | No,
        YesNoCancel = Yes | No | Cancel,
        OkCancel = Ok | Cancel
    }
}
