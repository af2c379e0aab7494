using System.Threading;
using System.Threading.Tasks;

namespace LanviZa.Interfaces.FocusStack
{
    /// <summary>
    ///     Stacks the images of one well folder into a single focused image.
    /// </summary>
    public interface IFocusStack
    {
        Task<bool> StackImages(string imagesFolder, int cassetteNumber, int wellNumber, CancellationTokenSource cancelToken);
    }
}
