/*
 * Tracks the progress of one image upload for data binding, as a whole-number percentage and two
 * text counts. Each of these three properties raises a change notification only when the new value
 * differs from the current one. Plain auto-properties record the well, stacking and image number
 * of the upload and raise no notification.
 */
using System.Linq.Expressions;
using RalreTra.ViewModels;

namespace ImageCaptureLibrary.ViewModels
{
    public class ImageUploadState : ViewModelBase
    {
        private int _UploadPercentage;
        public int UploadPercentage
        {
            get { return _UploadPercentage; }
            set
            {
                // The check reads the property rather than the field, so setting the same value
                // again raises nothing.
                if (value != UploadPercentage)
                {
                    _UploadPercentage = value;
                    RaisePropertyChanged(() => UploadPercentage);
                }
            }
        }

        private string _Uploaded;
        public string Uploaded
        {
            get { return _Uploaded; }
            set
            {
                if (value != Uploaded)
                {
                    _Uploaded = value;
                    RaisePropertyChanged(() => Uploaded);
                }
            }
        }

        private string _TotalToUpload;
        public string TotalToUpload
        {
            get { return _TotalToUpload; }
            set
            {
                if (!string.Equals(value, TotalToUpload))
                {
                    _TotalToUpload = value;
                    RaisePropertyChanged(() => TotalToUpload);
                }
            }
        }

        protected override void DoDispose(bool disposing)
        {
        }

        public int WellPosition { get; set; }
        public bool IsStackedImage { get; set; }
        /// <summary>
        /// Nullable, so an upload may carry no image number.
        /// </summary>
        public int? ImageNumber { get; set; }
    }
}
