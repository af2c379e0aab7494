/*
 * Declares the commands for editing overlay objects interactively, and the contract for a control
 * that shows a bitmap with a list of overlay objects. The control can turn the overlay on and off,
 * takes edit commands for single objects, and reports edits through registered callbacks.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Interfaces
{
    // set the different commands as needed
    public enum InteractiveOverlayEditCommands { draw, delete, deleteContinously, select, moveStart, moveEnd, edit,
        refresh, addedObject, StopCommands, RestartEdit};

    public interface IImageOwner
    {
        Bitmap Image { get; set; }
        List<IOverlayObj> OverlayObjectList { get; set; }
        bool OverlayOn { get; set; }
        InteractiveOverlayEditCommands InteractiveOverlayEditCommand { get; }

        void InteractiveEditObject(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aCommand);
        void AddOverlayObjectEditedCallBack(OverlayObjectEditedCallBack aOverlayObjectEditedCallBack);
        Bitmap ControlToImage();
    }
}
