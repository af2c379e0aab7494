/*
 * Manages the photos attached to one sample. On construction it fetches the sample's photo list
 * from the server. Its commands add photos (upload a local file, open an image-capture dialog, or
 * open a browser page), remove the selected photo, mark the sample ready for mark-up, and close
 * the view. Each server call gets its own WebClient from WebFactory and a completion handler that
 * unsubscribes itself, disposes the client and passes failures to WebErrorHelper. The flags
 * loadingPhotos, IsUploading, allPhotosAdded and AllPhotosAddedClicked carry state between these
 * asynchronous calls and decide whether closing prompts the user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using Newtonsoft.Json;
using NorvoVio.Helpers;
using NorvoVio.Models;
using ObvoTia.Helpers;
using RalreTra.Controls;
using RalreTra.Shared;
using RalreTra.ViewModels;
using ImageCaptureModule.Views;

namespace NorvoVio.ViewModels
{
    public class AddSamplePhotoViewModel : ViewModelBase
    {
        #region Private Members
        /// <summary>
        /// Server id of the sample; it goes into every request URL and is handed to the capture
        /// window.
        /// </summary>
        private int sampleId;
        /// <summary>
        /// True when the sample is already marked ready, either as passed in or after a successful
        /// ready call. A removal clears it again. While true, closing skips the prompt.
        /// </summary>
        private bool allPhotosAdded;
        RelayCommand _AllPhotosAddedCommand;
        RelayCommand _AddPhotoCommand;
        RelayCommand _AddPhotoWithICDCommand;
        RelayCommand _AddPhotoWithMicroI100Command;
        RelayCommand _RemovePhotoCommand;
        RelayCommand _CloseCommand;
        /// <summary>
        /// Set only after the server accepts the ready call. It also suppresses the close prompt
        /// and is never cleared here.
        /// </summary>
        bool _allPhotosAddedClicked;
        Photo _SelectedSamplePhoto;
        bool _IsUploading;
        ObservableCollection<Photo> _SamplePhotos;
        int _UploadPercentage;
        string _Uploaded;
        string _TotalToUpload;
        #endregion

        /// <summary>
        /// Set just before the browser page opens and Close is raised, so a Close handler can tell
        /// this exit apart from a normal close. Never reset in this class.
        /// </summary>
        public bool AddingViaMicroI100 { get; private set; }

        #region Constructor

        /// <summary>
        /// allPhotosAdded tells whether the sample is already marked ready, which stops the close
        /// prompt from appearing. The commands exist before the asynchronous load is started.
        /// </summary>
        public AddSamplePhotoViewModel(int sampleId, bool allPhotosAdded)
        {
            this.sampleId = sampleId;
            this.allPhotosAdded = allPhotosAdded;
            this.SetupCommands();
            // SamplePhotos stays null until this first load or an upload completes. The ready and close
            // commands treat null as "no photos".
            this.LoadSamplePhotos();
        }

        /// <summary>
        /// setup event handler commands
        /// </summary>
        private void SetupCommands()
        {
            this.AllPhotosAddedCommand = new RelayCommand(AllPhotosAddedCommandExecute);
            this.AddPhotoCommand = new RelayCommand(AddPhotoCommandExecute);
            this.RemovePhotoCommand = new RelayCommand(RemovePhotoCommandExecute);
            // Only CloseCommand gets a can-execute delegate. The other Execute methods check their
            // own conditions and show a message instead of being disabled.
            this.CloseCommand = new RelayCommand(CloseCommandExecute, CloseCommandCanExecute);
            this.AddPhotoWithICDCommand = new RelayCommand(AddPhotoWithICDCommandExecute);
            this.AddPhotoWithMicroI100Command = new RelayCommand(AddPhotoWithMicroI100CommandExecute);
        }

        #endregion

        #region Commands

        public RelayCommand AllPhotosAddedCommand
        {
            get
            {
                return _AllPhotosAddedCommand;
            }
            set
            {
                _AllPhotosAddedCommand = value;
                base.RaisePropertyChanged(() => AllPhotosAddedCommand);
            }
        }
        private bool AllPhotosAddedCommandCanExecute()
        {
            return (this.SamplePhotos != null && this.SamplePhotos.Any());
        }
        /// <summary>
        /// The condition is checked here, so a click with no photos gives a message instead of
        /// doing nothing. Which message appears depends on whether a list load is still in flight.
        /// </summary>
        private void AllPhotosAddedCommandExecute()
        {
            if (AllPhotosAddedCommandCanExecute())
            {
                this.AllPhotosAdded();
            }
            else
            {
                if (loadingPhotos)
                {
                    MessageBox.Show("Please wait for list of sample images to be loaded");
                }
                else
                {
                    MessageBox.Show("Please capture photos of the sample");
                }
            }
        }

        public RelayCommand AddPhotoCommand
        {
            get
            {
                return _AddPhotoCommand;
            }
            set
            {
                _AddPhotoCommand = value;
                base.RaisePropertyChanged(() => AddPhotoCommand);
            }
        }
        private bool AddPhotoCommandCanExecute()
        {
            return true;
        }
        private void AddPhotoCommandExecute()
        {
            SelectPhoto();
        }

        public RelayCommand AddPhotoWithICDCommand
        {
            get
            {
                return _AddPhotoWithICDCommand;
            }
            set
            {
                _AddPhotoWithICDCommand = value;
                base.RaisePropertyChanged(() => AddPhotoWithICDCommand);
            }
        }
        private bool AddPhotoWithICDCommandCanExecute()
        {
            return true;
        }
        private void AddPhotoWithICDCommandExecute()
        {
            // Open ICD interface
            ImageCaptureWindow w = new ImageCaptureWindow(sampleId);
            // ShowDialog blocks until the capture window closes. The window is given only the
            // sample id and nothing is read back from it, so the list is reloaded from the server
            // to pick up photos added there.
            w.ShowDialog();
            LoadSamplePhotos();
        }

        public RelayCommand AddPhotoWithMicroI100Command
        {
            get
            {
                return _AddPhotoWithMicroI100Command;
            }
            set
            {
                _AddPhotoWithMicroI100Command = value;
                base.RaisePropertyChanged(() => AddPhotoWithMicroI100Command);
            }
        }
        private bool AddPhotoWithMicroI100CommandCanExecute()
        {
            return true;
        }
        private void AddPhotoWithMicroI100CommandExecute()
        {
            // Example: with sampleId 42 the shell opens UrlBase followed by
            // /MicroI100/?sampleId=42. Close is then raised directly rather than through
            // CloseCommandExecute, so this exit never shows the ready prompt.
            AddingViaMicroI100 = true;
            // Open MicroI100 interface
            System.Diagnostics.Process.Start(string.Format("{0}/MicroI100/?sampleId={1}", WebFactory.UrlBase, sampleId));
            // Close view
            if (Close != null) Close(this, new EventArgs());
        }

        public RelayCommand RemovePhotoCommand
        {
            get
            {
                return _RemovePhotoCommand;
            }
            set
            {
                _RemovePhotoCommand = value;
                base.RaisePropertyChanged(() => RemovePhotoCommand);
            }
        }
        private bool RemovePhotoCommandCanExecute()
        {
            return this.SelectedSamplePhoto != null;
        }
        /// <summary>
        /// Without a selection the user gets a message and no request is sent.
        /// </summary>
        private void RemovePhotoCommandExecute()
        {
            if (RemovePhotoCommandCanExecute())
            {
                this.RemovePhoto();
            }
            else
            {
                MessageBox.Show("Please select an image to remove");
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return _CloseCommand;
            }
            set
            {
                _CloseCommand = value;
                base.RaisePropertyChanged(() => CloseCommand);
            }
        }
        private bool CloseCommandCanExecute()
        {
            return true;
        }
        private void CloseCommandExecute()
        {
            // The prompt appears only when the sample is not marked ready, the ready call has not
            // succeeded, no load is running and at least one photo is listed. For example, closing
            // with 3 unmarked photos asks first, while closing with an empty list closes at once.
            // Answering No keeps the view open.
            if (!this.allPhotosAdded && !AllPhotosAddedClicked && !loadingPhotos && SamplePhotos != null && SamplePhotos.Any())
            {
                if (SavePromptWindow.Show("Attached images will not be Marked-Up until you click:"
                                  + Environment.NewLine + "'Sample is ready for Mark-Up'"
                                  + Environment.NewLine + Environment.NewLine
                                  + "Do you want to proceed?", "Yes", "No", "Sample Not Marked Ready For Mark-Up", false, false) == MessageBoxResult.No)
                {
                    return;
                }
            }
                
            if (Close != null) Close(this, new EventArgs());
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised to ask the owner to close. Nothing happens when there are no subscribers.
        /// </summary>
        public event EventHandler Close;

        #endregion

        #region Web Service Methods
        private void RemovePhoto()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_RemovePhoto_DownloadStringCompleted;
            // The photo itself is passed as the user state. The completion handler then removes
            // the photo that was requested, even if SelectedSamplePhoto changes while the call
            // runs.
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/RemoveSamplePhoto/" + SelectedSamplePhoto.PhotoID.ToString()), SelectedSamplePhoto);
        }
        void wc_RemovePhoto_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_RemovePhoto_DownloadStringCompleted;

            if (e.Error == null)
            {
                this.SamplePhotos.Remove((Photo)e.UserState);
                // After a removal, the next close prompts again unless AllPhotosAddedClicked is
                // already true.
                this.allPhotosAdded = false;
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();

        }
        /// <summary>
        /// Only the outcome of this request matters; the response body is ignored.
        /// </summary>
        private void AllPhotosAdded()
        {
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_AllPhotosAdded_DownloadStringCompleted;
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/AllPhotosAdded/" + this.sampleId.ToString()));
        }

        public bool AllPhotosAddedClicked
        {
            get { return _allPhotosAddedClicked; }
            set 
            {
                _allPhotosAddedClicked = value;
            }
        }
        void wc_AllPhotosAdded_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_AllPhotosAdded_DownloadStringCompleted;

            if (e.Error == null)
            {
                this.allPhotosAdded = true;
                this.AllPhotosAddedClicked = true;
                // Both flags are set before this call, so this close passes straight through
                // without the prompt.
                CloseCommandExecute();
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
        }

        private void SelectPhoto()
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            // Cancelling the dialog does nothing.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                byte[] bytes;
                string contentType;
                using (System.IO.Stream stream = ofd.OpenFile())
                {
                    bytes = new byte[stream.Length];

                    // Reads one byte at a time until ReadByte returns -1 at the end of the stream,
                    // filling an array sized from stream.Length. For a 3-byte file this fills
                    // bytes[0] to bytes[2], and the fourth read ends the loop. numBytesToRead
                    // holds the byte just read, not a count.
                    int numBytesToRead = stream.ReadByte();
                    int numBytesRead = 0;
                    while (numBytesToRead != -1)
                    {
                        bytes[numBytesRead] = (byte)numBytesToRead;
                        numBytesRead++;
                        numBytesToRead = stream.ReadByte();
                    }
                }

                contentType = this.GetContentType(ofd.FileName);

                // Only the file name, without its folder path, is sent to the server.
                this.UploadPhoto(bytes, Path.GetFileName(ofd.FileName), contentType);
            }
        }
        /// <summary>
        /// Looks up the lowercased extension under HKEY_CLASSES_ROOT and uses its Content Type
        /// value. For example, "photo.JPG" checks the ".jpg" key. When there is no key or no value,
        /// the fallback string is returned.
        /// </summary>
        private string GetContentType(string fileName)
        {
            string mimeType = "application/octetstream";
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (regKey != null && regKey.GetValue("Content Type") != null)
                mimeType = regKey.GetValue("Content Type").ToString();
            return mimeType;
        }

        public Photo SelectedSamplePhoto
        {
            get { return _SelectedSamplePhoto; }
            set
            {
                if (!Object.Equals(value, this.SelectedSamplePhoto))
                {
                    _SelectedSamplePhoto = value;
                    RaisePropertyChanged(() => SelectedSamplePhoto);
                }
            }
        }

        public bool IsUploading
        {
            get { return _IsUploading; }
            set
            {
                // IsNotUploading is computed from this flag, so its change is raised here as well.
                if (value != this.IsUploading)
                {
                    _IsUploading = value;
                    RaisePropertyChanged(() => IsUploading);
                    RaisePropertyChanged(() => IsNotUploading);
                }
            }
        }
        public bool IsNotUploading
        {
            get { return !IsUploading; }
        }
        private void UploadPhoto(byte[] photoBytes, string fileName, string contentType)
        {
            // IsUploading stays true until the completion handler runs, whether the upload
            // succeeds or fails.
            this.IsUploading = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.UploadDataCompleted += wc_UploadPhoto_UploadDataCompleted;
            wc.UploadProgressChanged += wc_UploadProgressChanged;
            wc.Headers["Content-Type"] = contentType;
            // The same content type goes into both the header and the query string, alongside the
            // sample id and the file name.
            wc.UploadDataAsync(WebFactory.BuildUri("api/sample/UploadPhoto/?SampleId=" + this.sampleId.ToString() + "&filename=" + fileName + "&contenttype=" + contentType), photoBytes);
        }

        void wc_UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            // Example: 512 of 2048 bytes sent gives 0.25 * 100 = 25. The double cast avoids
            // integer division, which would stay at 0 until the last byte.
            this.UploadPercentage = (int)(((double)e.BytesSent / e.TotalBytesToSend) * 100);
            this.Uploaded = MarkupImage.BytesValueToString(e.BytesSent);
            this.TotalToUpload = MarkupImage.BytesValueToString(e.TotalBytesToSend);
        }

        void wc_UploadPhoto_UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.UploadDataCompleted -= wc_UploadPhoto_UploadDataCompleted;
            wc.UploadProgressChanged -= wc_UploadProgressChanged;

            if (e.Error != null)
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }
            else
            {
                // The response bytes are decoded as UTF-8 JSON into the new Photo, which is
                // appended to the list. The list is created here if no load has filled it yet.
                var result = JsonConvert.DeserializeObject<Photo>(new UTF8Encoding().GetString(e.Result));
                if (this.SamplePhotos == null)
                    this.SamplePhotos = new ObservableCollection<Photo>();
                this.SamplePhotos.Add(result);
          
            }
            wc.Dispose();
            // Runs after both outcomes, so the progress display always ends.
            this.IsUploading = false;
        }

        public ObservableCollection<Photo> SamplePhotos
        {
            get { return _SamplePhotos; }
            set
            {
                // Replacing the collection raises a change here; adds and removes inside it notify
                // through ObservableCollection itself.
                if (!Object.Equals(value, this.SamplePhotos))
                {
                    _SamplePhotos = value;
                    RaisePropertyChanged(() => SamplePhotos);
                }
            }
        }

        public int UploadPercentage
        {
            get { return _UploadPercentage; }
            set
            {
                if (value != this.UploadPercentage)
                {
                    _UploadPercentage = value;
                    RaisePropertyChanged(() => UploadPercentage);
                }
            }
        }

        public string Uploaded
        {
            get { return _Uploaded; }
            set
            {
                if (value != this.Uploaded)
                {
                    _Uploaded = value;
                    RaisePropertyChanged(() => Uploaded);
                }
            }
        }

        public string TotalToUpload
        {
            get { return _TotalToUpload; }
            set
            {
                if (!string.Equals(value, this.TotalToUpload))
                {
                    _TotalToUpload = value;
                    RaisePropertyChanged(() => TotalToUpload);
                }
            }
        }

        /// <summary>
        /// True while a list request is in flight. The ready command reads it to pick a message,
        /// and the close command reads it to skip the prompt.
        /// </summary>
        bool loadingPhotos = false;
        private void LoadSamplePhotos()
        {
            loadingPhotos = true;
            WebClient wc = WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += new DownloadStringCompletedEventHandler(wc_SamplePhotos_DownloadStringCompleted);
            wc.DownloadStringAsync(WebFactory.BuildUri("api/sample/returnSamplePhotos/?SampleId="+this.sampleId.ToString()));
        }

        private void wc_SamplePhotos_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            WebClient wc = (WebClient)sender;
            wc.DownloadStringCompleted -= wc_SamplePhotos_DownloadStringCompleted;
            if (e.Error == null)
            {
                var result = JsonConvert.DeserializeObject<IEnumerable<Photo>>(e.Result);
                // Replaces the whole collection with the server's list rather than merging into
                // the existing one.
                this.SamplePhotos = new ObservableCollection<Photo>(result);
            }
            else
            {
                WebErrorHelper.ProcessWebError(e.Error);
            }

            wc.Dispose();
            // Cleared on success and failure. On failure SamplePhotos keeps its previous value,
            // which is null after a failed first load unless an upload has completed.
            loadingPhotos = false;

        }
        #endregion

        #region IDisposable methods

        protected override void DoDispose(bool disposing)
        {
            if (disposing)
            {
                this.AddPhotoCommand.Dispose();
                this.RemovePhotoCommand.Dispose();
                this.CloseCommand.Dispose();
            }
        }

        #endregion
    }
}
