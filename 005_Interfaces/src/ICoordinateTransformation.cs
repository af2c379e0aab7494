/*
 * Contract for mapping points forward and back between two coordinate systems.
 */
using System.Drawing;

namespace Interfaces
{
    public interface ICoordinateTransformation
    {
        PointF forwardTransform(PointF aPointF);

        PointF inversTransform(PointF aPointF);
    }
}
