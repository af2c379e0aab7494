/*
 * Abstract base for cameras. Subclasses supply starting, closing and recording. The base holds the
 * delegates for arrived images, images to process and finished recordings, and also the fields
 * used to name saved files.
 */
using System;
using System.IO;

namespace Interfaces
{
    public abstract class MinCamera : IMinCamera
    {
        protected int numbersToRecord = 1;
        protected string savePath = "./";
        protected string fileName = "unknown";

        protected const string DATE_TIME_FILE_FORMAT = "yyyy_MM_dd_HH_mm_ss_fff";

        public abstract void Start();
        public abstract void Close();
        public abstract void RecordImages(int aNumberOfImages, string aPath, string aFilePrefix);

        public ImageArrivedDelgate ImageArrived { get; set; }
        public ImageSavedDelgate ImageToBeProcessed { get; set; }
        public RecordingFinishedDelegate RecordingFinished { get; set; }


        /// <summary>
        /// Joins savePath with the local time to the millisecond, the file prefix and
        /// numbersToRecord. With the defaults this gives "./" plus
        /// "&lt;timestamp&gt;_unknown_1.bmp".
        /// </summary>
        protected string GetImageFileName()
        {
            string strDate;
            DateTime aDate = System.DateTime.Now;
            strDate = aDate.ToString(DATE_TIME_FILE_FORMAT);
            return Path.Combine(savePath, strDate + "_" + fileName + "_" + numbersToRecord + ".bmp");
        }

        public enum Cameras
        {
            uEye,
            AVTfireWire,
        }                
    }
}
