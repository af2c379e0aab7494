/*
 * Contract for a string-keyed dictionary of image controls. Both add methods return a string, and
 * the indexer looks up a control by key.
 */
using System;
using System.Collections.Generic;

namespace Interfaces
{
    public interface IImbadaDisplayImageList
    {
        Dictionary<String, IImbadaImageControl> ImageControlList { get; }
        String AddImageControl(IImbadaImageControl anImbadaImageControl);

        String AddImageControl(String aDisplayName);

        void ClearList();

        IImbadaImageControl this[string key]{
            get;
        }
    }
}
