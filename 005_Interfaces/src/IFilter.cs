/*
 * Contract for an image filter that takes a bitmap and returns a bitmap.
 */
using System.Drawing;

namespace Interfaces
{
    public interface IFilter
    {
        Bitmap Apply(Bitmap srcImg);
    }
}
