using System;

namespace Interfaces
{
    /// <summary>
    /// Metadata for one frame, passed with each frame to the ProcessFrame delegates.
    /// </summary>
    public interface IjpgImage
    {
        // access to the jpg-image
        String Source { get; set; }
        String getKey();

        // file name with extension
        String FileName { get; set;}

        // full path and file name
        String FullPath { get; set;}

        /// <summary>
        /// Frame time in milliseconds, held as Int32.
        /// </summary>
        Int32 TimeMilli { get; set; }        
    }
}
