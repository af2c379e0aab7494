/*
 * A view model manages the photos of one particle type, whose ID it gets in its constructor. It
 * starts with an empty collection and at once starts an asynchronous load that replaces the
 * collection with the server's list. AddPhotoCommand opens a file dialog, reads the chosen file
 * into a byte array, looks up a MIME type from the registry and uploads the bytes. Upload progress
 * fills UploadPercentage, Uploaded and TotalToUpload, and the photo the server returns is appended
 * to the collection. RemovePhotoCommand asks the server to delete the selected photo and drops it
 * from the collection on success, and CloseCommand only raises Close. Each request uses its own
 * WebClient, which the matching completion handler unsubscribes and disposes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using MarkupWindowLibrary.Models;
using System.Collections.ObjectModel;
using NorvoVio.Helpers;


namespace NorvoVio.ViewModels
{
    public class AddParticleTypePhotoViewModel : RalreTra.ViewModels.ViewModelBase
    {
        //memeber variables

        private int particleTypeId;

        // define our relay commands

        private RalreTra.ViewModels.RelayCommand _AddPhotoCommand; 
        private RalreTra.ViewModels.RelayCommand _RemovePhotoCommand;
        private RalreTra.ViewModels.RelayCommand _CloseCommand; 

        // particle type photo member

        private ParticleTypePhoto _SelectedParticleTypePhoto;

        // upload member variables

        private bool _IsUploading;
        /// <summary>
        /// The load replaces this collection as a whole; uploads and removals change it in place,
        /// and ObservableCollection reports those changes to bindings.
        /// </summary>
        private ObservableCollection<ParticleTypePhoto> _ParticleTypePhotos;
        /// <summary>
        /// Written by the progress handler only, as a whole-number percentage of bytes sent.
        /// </summary>
        private int _UploadPercentage;
        private string _Uploaded;
        private string _TotalToUpload;

        public AddParticleTypePhotoViewModel(int particleTypeId)   
        {
            this.particleTypeId = particleTypeId;

            // Set before the load starts, so bindings and the Add and Remove commands have a
            // collection even if the load fails or has not replied yet.
            ParticleTypePhotos = new ObservableCollection<MarkupWindowLibrary.Models.ParticleTypePhoto>();
            SetupCommands();
            // Only starts the request; the photos appear when the completion handler runs.
            LoadParticleTypePhoto();
        }

        #region "Commands"

        private void SetupCommands()
        {
            AddPhotoCommand = new RalreTra.ViewModels.RelayCommand(AddPhotoCommandExecute);
            RemovePhotoCommand = new RalreTra.ViewModels.RelayCommand(RemovePhotoCommandExecute); 
            CloseCommand = new RalreTra.ViewModels.RelayCommand(CloseCommandExecute, CloseCommandCanExecute);
        }

        public RalreTra.ViewModels.RelayCommand AddPhotoCommand
        {
            get { return _AddPhotoCommand; }
            set
            {
                _AddPhotoCommand = value;
                RaisePropertyChanged(() => AddPhotoCommand);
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

        public RalreTra.ViewModels.RelayCommand RemovePhotoCommand
        {
            get { return _RemovePhotoCommand; }
            set
            {
                _RemovePhotoCommand = value;
                RaisePropertyChanged(() => RemovePhotoCommand);
            }
        }
        private bool RemovePhotoCommandCanExecute()
        {
            // Removal needs a selected photo, because its ID builds the request path.
            return (SelectedParticleTypePhoto != null);
        }
        private void RemovePhotoCommandExecute()
        {
            if (RemovePhotoCommandCanExecute())
            {
                
                RemovePhoto();
            }
            else
            {
                MessageBox.Show("Please select a image to remove");
            }
        }
 

        public RalreTra.ViewModels.RelayCommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                _CloseCommand = value;
                RaisePropertyChanged(() => CloseCommand);
            }
        }
        private bool CloseCommandCanExecute()
        {
            return true;
        }
        private void CloseCommandExecute()
        {
            if (Close != null)
                Close(this,EventArgs.Empty); 
        }
        public event EventHandler Close;
        #endregion

        #region "Remove Photo"
        private void RemovePhoto()
        {
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_RemovePhoto_DownloadStringCompleted;
            // The selected photo's ID is appended to the path and sent as a GET request; the reply
            // body is not read.
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/RemoveParticleTypePhoto/" + SelectedParticleTypePhoto.ParticleTypePhotoID.ToString()));
        }

        void wc_RemovePhoto_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender;
            sendingWC.DownloadStringCompleted -= wc_RemovePhoto_DownloadStringCompleted;
            if (e.Error == null)
            {
                // On success the photo that is selected when the reply arrives is removed from the
                // collection.
                ParticleTypePhotos.Remove(SelectedParticleTypePhoto);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose();
        }
        #endregion

        #region "Add Photo"
        /// <summary>
        /// Add Photo pass open dialog to get path to new photo
        /// </summary>
        private void SelectPhoto()
        {
            // No filter is set, so any file can be chosen, and a cancelled dialog does nothing.
            System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();
            if (openDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                byte[] data;
                string contentType;
                // retrieve the image byte data
                using (System.IO.Stream inputStream = openDlg.OpenFile())
                {
                    // The buffer is sized to the stream length and filled one byte at a time until
                    // ReadByte returns -1; for example, a 3-byte file fills data[0] to data[2].
                    data = new byte[inputStream.Length];
                    int inputByte = inputStream.ReadByte();
                    int count = 0;
                    while (inputByte != -1)
                    {
                        data[count] = (byte)inputByte;
                        count++;
                        inputByte = inputStream.ReadByte();
                    }
                }
                contentType = GetContentType(openDlg.FileName);
                // Only the file name, without its folder, is sent to the server.
                UploadPhoto(data, System.IO.Path.GetFileName(openDlg.FileName), contentType);
            }
        }
        private string GetContentType(string fileName)
        {
            // This fallback stays in place unless the lowered extension, for example ".jpg" from
            // "Photo.JPG", has a "Content Type" value under HKEY_CLASSES_ROOT.
            string contentType = "application/octetstream";
            string ext = System.IO.Path.GetExtension(fileName).ToLower();
            Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(ext);
            if (registryKey != null && registryKey.GetValue("Content Type") != null)
                contentType = registryKey.GetValue("Content Type").ToString();

            return contentType;
        }        

        public ParticleTypePhoto SelectedParticleTypePhoto
        {
            get { return _SelectedParticleTypePhoto; }
            set
            {
                if (!object.Equals(value, SelectedParticleTypePhoto))
                {
                    _SelectedParticleTypePhoto = value;
                    RaisePropertyChanged(() => SelectedParticleTypePhoto);
                }
            }
        }

        public bool IsUploading
        {
            get { return _IsUploading; }
            set
            {
                if (value != IsUploading)
                {
                    _IsUploading = value;
                    RaisePropertyChanged(() => IsUploading);
                    // IsNotUploading is derived from IsUploading, so it gets its own notification
                    // for bindings.
                    RaisePropertyChanged(() => IsNotUploading);
                }
            }
        }

        public bool IsNotUploading { get { return !IsUploading; } }

        private void UploadPhoto(byte[] photoBytes, string fileName, string contentType)
        {
            // Set before the request and cleared at the end of the completion handler on both
            // outcomes.
            IsUploading = true;            
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.UploadDataCompleted += wc_UploadPhoto_UploadDataCompleted;
            wc.UploadProgressChanged += wc_UploadProgressChanged;
            // The same MIME type goes in the Content-Type header and in the contenttype query
            // parameter.
            wc.Headers["Content-Type"] = contentType;
            // The file name is escaped with Uri.EscapeDataString, so spaces or an "&" in it do not
            // break the query string.
            wc.UploadDataAsync(RalreTra.Shared.WebFactory.BuildUri("api/lookupmaintenance/UploadParticleTypePhoto/?ParticleTypeId=" + particleTypeId.ToString() + "&filename=" + Uri.EscapeDataString(fileName) + "&contenttype=" + contentType),photoBytes);               
        }

        void wc_UploadProgressChanged(object sender, System.Net.UploadProgressChangedEventArgs e)
        {
            // The cast to double avoids integer division; for example, 512 of 2048 bytes gives
            // 0.25 * 100 = 25.
            UploadPercentage = (int)(((double)e.BytesSent / e.TotalBytesToSend) * 100.0);
            Uploaded = Helpers.MarkupImage.BytesValueToString(e.BytesSent);
            TotalToUpload = Helpers.MarkupImage.BytesValueToString(e.TotalBytesToSend);
        }

        void wc_UploadPhoto_UploadDataCompleted(object sender, System.Net.UploadDataCompletedEventArgs e)
        {
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender;
            sendingWC.UploadDataCompleted -= wc_UploadPhoto_UploadDataCompleted;
            // Both handlers are detached before the client is disposed.
            sendingWC.UploadProgressChanged -= wc_UploadProgressChanged; 

            if (e.Error != null)
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            else
            {
                // The reply bytes are decoded as UTF-8 JSON into the stored photo record, and
                // adding it to the collection makes it appear in the bound list.
                ParticleTypePhoto newParticleTypePhoto = Newtonsoft.Json.JsonConvert.DeserializeObject<ParticleTypePhoto>(new System.Text.UTF8Encoding().GetString(e.Result));
                ParticleTypePhotos.Add(newParticleTypePhoto);
            }
            sendingWC.Dispose();
            // Cleared last, after the collection is updated or the error is handled.
            IsUploading = false;
        }
        #endregion

        #region "Public Properties"
        public bool CanAddNew
        {
            get
            {
                // True when the collection exists and either it does not hold exactly one photo or
                // no upload is running; for example, one photo during an upload gives false, and
                // zero or two photos give true. PropertyChanged for it is raised only when the
                // collection is replaced and after a load.
                return ParticleTypePhotos != null && (ParticleTypePhotos.Count != 1 
                    || IsNotUploading);
            }
        }

        public ObservableCollection<ParticleTypePhoto> ParticleTypePhotos 
        {
            get { return _ParticleTypePhotos; }
            set
            {
                if (!object.Equals(value, ParticleTypePhotos))
                {
                    _ParticleTypePhotos = value;
                    RaisePropertyChanged(() => ParticleTypePhotos);
                    RaisePropertyChanged(() => CanAddNew);
                }
            }
        }

        public int UploadPercentage
        {
            get { return _UploadPercentage; }
            set
            {
                if (value != UploadPercentage)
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
                if (value != Uploaded)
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
                // An ordinal string comparison, so equal text does not raise a notification again.
                if (!string.Equals(value,TotalToUpload))
                {
                    _TotalToUpload = value;
                    RaisePropertyChanged(() => TotalToUpload);
                }
            }
        }
        #endregion

        #region "Get Photo"
        private void LoadParticleTypePhoto()
        {
            System.Net.WebClient wc = RalreTra.Shared.WebFactory.ReturnWebClient();
            wc.DownloadStringCompleted += wc_ParticleTypePhotos_DownloadStringCompleted;
            // The particle type ID is sent as the ParticleTypeId query parameter.
            wc.DownloadStringAsync(RalreTra.Shared.WebFactory.BuildUri("api/Lookupmaintenance/returnParticleTypePhotos/?ParticleTypeId=" + particleTypeId.ToString()));
        }

        void wc_ParticleTypePhotos_DownloadStringCompleted(object sender, System.Net.DownloadStringCompletedEventArgs e)
        {
            System.Net.WebClient sendingWC = (System.Net.WebClient)sender;
            sendingWC.DownloadStringCompleted -= wc_ParticleTypePhotos_DownloadStringCompleted;
            if (e.Error == null)
            {
                var newList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ParticleTypePhoto>>(e.Result);
                // A null list, as the JSON text "null" gives, keeps the current collection, and
                // CanAddNew is announced again in either case.
                if (newList != null)
                {
                    ParticleTypePhotos = new ObservableCollection<ParticleTypePhoto>(newList);
                }
                RaisePropertyChanged(() => CanAddNew);
            }
            else
            {
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            }
            sendingWC.Dispose();
        }
        #endregion

        #region "Dispose"
        //Overrides the RalreTra classes
        protected override void DoDispose(bool disposing)
        {
            // All three commands are disposed; the ones built in SetupCommands are the ones
            // released here.
            if (disposing)
            {
                //datacontext objects
                AddPhotoCommand.Dispose();
                RemovePhotoCommand.Dispose();
                CloseCommand.Dispose(); 
            }
        }
        #endregion
    }
}
