/*
 * Extends the image-owner contract with a display name and key, a scale transform, a mouse
 * location callback, and methods to add or clear overlay objects.
 */
using System;
using System.Collections.Generic;

namespace Interfaces
{
    public interface IImbadaImageControl : IImageOwner
    {
        String DisplayName { get; set; }
        String DisplayNameKey { get; set; }
        IOverlayObjTransform ScaleTrans { get; set; }

        void AddMouseLocationCallBack(MouseLocationCallback aMouseLocationCallback);
        void UpdateScale();        
        void ClearOverlayList();

        void AddOverlayObject(IOverlayObj anOverlayObj);
        void AddOverlayObjects(List<IOverlayObj> overlayObjs);
    }
}
