/*
 * Contract for adding and removing MarkupImage instances on an implementing owner.
 */
using MarkupWindowLibrary.Helpers;

namespace MarkupWindowLibrary
{
    public interface IMarkupImageAddRemove
    {
        void AddMarkupImage(MarkupImage markupImage);
        void RemoveMarkupImage(MarkupImage markupImage);
    }
}
