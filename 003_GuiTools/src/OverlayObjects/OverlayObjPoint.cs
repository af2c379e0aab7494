using System;
using System.Collections.Generic;
using System.Drawing;

namespace GuiTools.OverlayObjects
{
    public class OverlayObjPoint : OverlayObj
    {
        #region Obsolete
        /// <summary>
        /// Only a single click is needed, so no rubber-band preview is drawn.
        /// </summary>
        public override void InteractiveDrawing(Graphics graphic, List<PointF> points, System.Drawing.Point point)
        {
            return;
        }

        public override bool IsInteractiveDrawingFinished(List<PointF> points, OverlayObjTransform aScaleTrans)
        {
            // The first click fixes the point. It arrives in screen coordinates and is stored in
            // image coordinates.
            if (points.Count >= 1)
            {
                Location = aScaleTrans.invScalePointF(points[0]);
                return true;
            }
            return false;
        }
        #endregion Obsolete
    }
}
