/*
 * Contract for a line given by floating-point start and end points.
 */
using System.Drawing;

namespace Interfaces
{
    public interface ILineF
    {
        PointF StartPoint { get; set; }
        PointF EndPoint { get; set; }
    }
}
