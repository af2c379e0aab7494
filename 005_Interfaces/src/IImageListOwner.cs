/*
 * Contract for the owner of a keyed image-control list that adds controls by display name and
 * switches the active one.
 */
using System;

namespace Interfaces
{
    public interface IImageListOwner
    {
        IImbadaDisplayImageList ImbadaDisplayImageList { get; set; }

        IImbadaImageControl ActiveImbadaImageControl { get; }

        void SetImageContainerActive(String key);

        String AddImageControl(String aDisplayName);
    }
}
