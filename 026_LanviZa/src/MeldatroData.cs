/*
 * Holds the result of one capture step: a list of raw images, an optional focus-stacked image, the
 * well position and the device status at that time. ApiSimulation fills Images for
 * DataCapturedFinished events and the stacked image for ImagesStacked events. ToString builds the
 * text written to the debug log.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LanviZa
{
    public class MeldatroData
    {
        /// <summary>
        /// List of saved images from focus.
        /// </summary>
        /// 
        public List<MeldatroImage> Images { get { return images; } }
        /// <summary>
        /// Images has no setter, but the list itself is mutable: producers add to it, and it starts
        /// empty rather than null.
        /// </summary>
        internal List<MeldatroImage> images = new List<MeldatroImage>();

        public MeldatroConstants.WellPositions TheWellPosition;

        internal MeldatroImage focusStackedImage;
        public MeldatroImage FocusStackedImage
        {
            get { return focusStackedImage; }
            set { focusStackedImage = value; }
        }

        public MeldatroStatus Status;
        
        /// <summary>
        /// Friendly output
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string aString = "";
            if (this.Status != null)
            {
                aString += "Status: " + this.Status.ToString();
            }
            aString += " Well: " + TheWellPosition.ToString();
            // images can only become null through an internal assignment; this check keeps
            // ToString from throwing in that case.
            if (images == null) 
            {
                aString += " Images: null ";
            }
            else 
            {
                aString += " Images: ";
                for (int i = 0; i < images.Count; i++)
                {
                    MeldatroImage tmpImage = images[i];
                    aString += tmpImage.ToString();
                    // A newline goes between images but not after the last one, so two images give
                    // two lines.
                    if (i < (images.Count - 1))
                    {
                        aString += Environment.NewLine;
                    }
                }
            }
            if (focusStackedImage == null)
            {
                aString += " FocusStackedImage: null ";
            }
            else
            {
                aString += " FocusStackedImage: ";
                aString += focusStackedImage.ToString();
            }
            return aString;
        }
    }
}
