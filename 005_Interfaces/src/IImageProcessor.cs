using System;
using System.Linq;
using System.Drawing;

namespace Interfaces
{
    /// <summary>
    /// Receives each processed frame plus its metadata, and a final call when the run ends.
    /// </summary>
    public interface IImageProcessor
    {
        // superclass to simulate hardware
        // images from disk are fed in 
        // when image is processed an event is thrown

        void ProcessingImage(Bitmap aCurrentImage, IjpgImage anImageInfo);
        void AllProcessingFinished(Bitmap aCurrentImage, IjpgImage anImageInfo);

        /// <summary>
        /// Folder where processing output is written.
        /// </summary>
        String DestinationPath { get; set; }
        
    }
}
