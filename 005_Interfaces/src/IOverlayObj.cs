using System.Drawing;

namespace Interfaces
{
    /// <summary>
    /// Positions are in image pixels, not screen pixels.
    /// </summary>
    public interface IOverlayObj
    {
        // an overlay obj has location point which are the pixel coordinated by the mouse and
        // can therefore only represent pixel of the displayed bmp.
        // the Location is a PointF to take account of sub pixel locations
        PointF Location { get; set; }
    }
}
