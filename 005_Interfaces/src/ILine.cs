/*
 * Contract for a line given by integer start and end points.
 */
using System.Drawing;

namespace Interfaces
{
    public interface ILine
    {
        Point StartPoint { get; set; }
        Point EndPoint { get; set; }
    }
}
