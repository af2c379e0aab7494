/*
 * Builds an ordered list of image files from one directory and serves them one frame at a time by
 * index. SetSourcePath scans the directory of the given path through AnalyseDirectory. In camera
 * mode AnalyseDirectory orders files by a time stamp parsed from names made of a prefix and a
 * time. With that mode off, it keeps the order the directory listing returns, with a running
 * counter as the time. setIndex and getImage look up the entry at the current index in the sorted
 * list, and getImage loads that file as a Bitmap, padding it when the base class flag is set.
 * jpgImage holds each entry's name, path and time in milliseconds of the day.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Globalization;

using Interfaces;

using ElbeRen;

namespace LordaTec
{
	public class FileImageSource : ImageSource
	{
        #region Constants & Enums
        /// <summary>
        /// Search patterns passed to Directory.GetFiles; one is chosen through ImageFileExtension.
        /// </summary>
        public const string imageFileExtensionJpg = "*.jpg";
        public const string imageFileExtensionPng = "*.png";
        /// <summary>
        /// The long format has seven underscore-separated fields and the short one four, which is
        /// how dateStringShort tells them apart.
        /// </summary>
        public const string DATE_TIME_FORMAT_LONG = "yyyy_MM_dd_HH_mm_ss_fff";
        public const string DATE_TIME_FORMAT_SHORT = "HH_mm_ss_fff";
        /// <summary>
        /// Prefix tried first for camera-formatted names, before any prefix taken from the files
        /// themselves.
        /// </summary>
        public const string CAMERA_STRING =@"192.168.1.222_";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Keys are strings in camera mode and ints otherwise; values are IjpgImage entries in key
        /// order.
        /// </summary>
        SortedList imageFileList;
        /// <summary>
        /// Not range-checked when set; an out-of-range value is only reported at lookup.
        /// </summary>
        int currentFrameIndex;
        /// <summary>
        /// Taken from the list at the last SetSourcePath; replacing the list through ImageFileList
        /// does not update it.
        /// </summary>
        int totalFrameCount;
        Bitmap currentBitmapImage;
        IjpgImage currentJpgImage;

        bool useCameraFormatedFileNames = true;
        string imageFileExtension = imageFileExtensionJpg;
        #endregion Fields

        #region Constructors
        public FileImageSource()
		{
            init();
		}

        #endregion Constructors
        
        #region Methods
        
        private void init()
        {
            imageFileList = new SortedList();
            // Marks this source as addressable by frame position, unlike the camera source.
            IsImageSourceIndexed = true; 
        }

        #endregion Methods

        #region Properties

        public IjpgImage CurrentJpgImage
        {
            get
            {
                return currentJpgImage;
            }
        }

        public int CurrentFrameIndex
        {
            get
            {
                return currentFrameIndex;
            }
        }

        public int TotalFrameCount
        {
            get
            {
                return totalFrameCount;
            }
        }

        #region UseCameraFormatedFileNames
        public bool UseCameraFormatedFileNames
        {
            get { return useCameraFormatedFileNames; }
            set { useCameraFormatedFileNames = value; }
        }
        #endregion UseCameraFormatedFileNames

        #region ImageFileExtension
        public string ImageFileExtension
        {
            get { return imageFileExtension; }
            set { imageFileExtension = value; }
        }
        #endregion ImageFileExtension

        #region ImageFileList
        public SortedList ImageFileList
        {
            get { return imageFileList; }
            set { imageFileList = value; }
        }
        #endregion ImageFileList
        #endregion Properties

        #region Methods

        #region SetSourcePath
        public void SetSourcePath(string aPath)
        {
            // GetDirectoryName lets the caller pass any file inside the folder; for example
            // images\frame.jpg scans images.
            imageFileList = AnalyseDirectory(Path.GetDirectoryName(aPath));
            totalFrameCount = imageFileList.Count;
            MessageHandler.Instance.RaiseMessage(MessageHandler.MessageEventTypes.Normal,
                            "Found " + totalFrameCount + " images.");
        }
        #endregion SetSourcePath

        #region setIndex
        public void setIndex(int anIndex)
        {
            // When the lookup fails, currentJpgImage keeps its previous entry while the index
            // keeps the new value.
            currentFrameIndex = anIndex;
            UpdateCurrentJpgImage();
        }

        private void UpdateCurrentJpgImage()
        {
            try
            {
                // GetByIndex throws ArgumentOutOfRangeException for a negative index or one at or
                // beyond Count.
                currentJpgImage = (IjpgImage)imageFileList.GetByIndex(currentFrameIndex);
            }
            catch (ArgumentOutOfRangeException e)
            {
                MessageHandler.Instance.ExceptionOccured("Error, Index out of range: " + currentFrameIndex, e);
            }
        }
        #endregion setIndex

        #region getImage
        public override Bitmap getImage()
        {
            try
            {
                // The entry is read again on each call, so getImage follows the current index even
                // if the list was replaced since setIndex.
                currentJpgImage = (IjpgImage)imageFileList.GetByIndex(currentFrameIndex);
            }
            catch (ArgumentOutOfRangeException e)
            {
                MessageHandler.Instance.ExceptionOccured("Error, Index out of range: " + currentFrameIndex, e);
                return null;
            }

            try
            {
                // A file the Bitmap constructor rejects is reported and yields null instead of a
                // frame.
                currentBitmapImage = new Bitmap(@currentJpgImage.FullPath);
            }
            catch (ArgumentException e)
            {
                MessageHandler.Instance.ExceptionOccured("Error loading image: " + currentJpgImage.FullPath, e);
                return null;
            }

            if (padding)
            {
                return padBitamp(currentBitmapImage);
            }

            return currentBitmapImage;
        }
        #endregion getImage

        #region AnalyseDirectory
        public SortedList AnalyseDirectory(string aPath)
        {
            SortedList tempSortedList;
            // The listing order is the file system's, which is why both paths below impose their
            // own ordering.
            string[] aFileNames = Directory.GetFiles(aPath, imageFileExtension);
            if (useCameraFormatedFileNames)
            {
                tempSortedList = GetAllCameraImages(aFileNames, CAMERA_STRING);
                // When the default prefix matches nothing, a prefix is taken from the first file
                // name up to and including its first underscore; for example cam_12_30_05_250.jpg
                // gives cam_.
                if (tempSortedList.Count == 0 && aFileNames.Length > 0)
                {
                    string fileName = System.IO.Path.GetFileName(aFileNames[0]);
                    if (fileName.Contains("_"))
                    { 
                        int firstUnderScorePos = fileName.IndexOf("_") + 1;
                        string cameraString = fileName.Substring(0, firstUnderScorePos);
                        // Parse errors are caught only for this retry; if it fails, the empty list
                        // from the first attempt is returned. Errors from the first attempt
                        // propagate.
                        try
                        {
                            tempSortedList = GetAllCameraImages(aFileNames, cameraString);
                        }
                        catch (ArgumentOutOfRangeException e)
                        {
                            MessageHandler.Instance.ExceptionOccured("Error, no camera time stamp in: " + fileName, e);
                        }
                        catch (FormatException e)
                        {
                            MessageHandler.Instance.ExceptionOccured("Error, no camera time stamp in: " + fileName, e);
                        }
                    }
                }
            }
            else
            {
                tempSortedList = GetAllImages(aFileNames);
            }
            return tempSortedList;
        }

        private static SortedList GetAllImages(string[] fileNames)
        {
            string fileName;
            IjpgImage newImage;
            SortedList resultSortedList = new SortedList();
            // Integer keys 0, 1, 2 and so on keep the entries in listing order.
            int fakeTimeMillisec = 0;
        

            foreach (string aFileName in fileNames)
            {
                fileName = Path.GetFileName(aFileName);
                newImage = new jpgImage(); 
                newImage.FileName = fileName;
                newImage.FullPath = aFileName;
                newImage.TimeMilli = fakeTimeMillisec;
                resultSortedList.Add(newImage.TimeMilli, newImage);
                fakeTimeMillisec++;
            }

            return resultSortedList;
        }

    /// <summary>
    /// Files not starting with the prefix are skipped; the time format is fixed by the first
    /// matching file and then used for all later ones.
    /// </summary>
    private static SortedList GetAllCameraImages(string[] fileNames, string cameraString)
        {
            string fileName;
            string fileNameNoExt;
            string dateTimeFormat = "";
            IjpgImage newImage;

            SortedList resultSortedList = new SortedList();

            foreach (string aFileName in fileNames)
            {
                fileName = Path.GetFileName(aFileName);
                fileNameNoExt = Path.GetFileNameWithoutExtension(aFileName);
                if (fileName.StartsWith(cameraString))
                {
                    if (dateTimeFormat == "")
                    { 
                        // The text after the prefix, such as 12_30_05_250, splits into four fields
                        // and picks the short format; any other field count picks the long one.
                        if (dateStringShort(fileNameNoExt.Substring(cameraString.Length)))
                        { 
                            dateTimeFormat = DATE_TIME_FORMAT_SHORT;
                        }
                        else
                        {
                            dateTimeFormat = DATE_TIME_FORMAT_LONG;
                        }
                    }

                    newImage = new jpgImage();
                    newImage.FileName = fileName;
                    newImage.FullPath = aFileName;
                    // Only the time of day is kept, so the date part of a long stamp does not
                    // reach TimeMilli.
                    newImage.TimeMilli = dateStringToMilliseconds(fileNameNoExt.Substring(cameraString.Length), dateTimeFormat);
                    // Keyed by the stamp text, whose zero-padded fields run from the largest unit
                    // down so it sorts by date and time, then by the file name, so that two files
                    // with the same time each keep their own key.
                    resultSortedList.Add(fileNameNoExt.Substring(fileNameNoExt.Length - dateTimeFormat.Length) + fileName, newImage);
                }
            }

            return resultSortedList;
        }

        static private int dateStringToMilliseconds(string aDateStr, string dateTimeFormat)
        {
            IFormatProvider culture = CultureInfo.CurrentCulture;
            // Takes the last format-length characters of the text. Substring throws
            // ArgumentOutOfRangeException when the text is shorter, and ParseExact throws
            // FormatException on a mismatch; both are the errors the retry in AnalyseDirectory
            // catches.
            string relevantDatePart = aDateStr.Substring(aDateStr.Length - dateTimeFormat.Length, dateTimeFormat.Length);
            DateTime tempDate = DateTime.ParseExact(relevantDatePart, dateTimeFormat, culture);
            // For 12_30_05_250 this gives 43200000 + 1800000 + 5000 + 250 = 45005250; the largest
            // possible value, 86399999, fits in an int.
            return (int)(tempDate.TimeOfDay.TotalMilliseconds);
        }

        static private Boolean dateStringShort(String dateString)
        {
            if (dateString.Split(new Char[] { '_' }).Length == 4)
            { return true; }
            else { return false;}
        }
        
        #endregion AnalyseDirectory

        #endregion Methods
    }

    #region jpgImage
    public class jpgImage : IjpgImage
    {
        #region fields
        protected string fileName;
        private int timeMilli;
        protected string fullPath;

        private string source;
        #endregion fields
        #region Properties
        public string Source
        {
            get { return source; }
            set { source = value; }
        }
        public string getKey()
        {
            // Joins time and source with a space; for example 45005250 and A give "45005250 A".
            return timeMilli + " " + source;
        }
        /// <summary>
        /// Builds the same key as the instance method without needing an instance.
        /// </summary>
        public static string getKey(int aTimeMilli, string aSource)
        {
            return aTimeMilli + " " + aSource;
        }
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }
        public int TimeMilli
        {
            get { return timeMilli; }
            set { timeMilli = value; }
        }
        #endregion Properties
    }
    #endregion jpgImage
}
