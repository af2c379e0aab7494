/*
 * A WPF control that downloads a sample photo by PhotoId and shows it, with a progress panel while
 * it loads. Setting PhotoId cancels any running download, clears the image and starts an async
 * WebClient request. Progress events update the bar and the byte counts. On completion the control
 * hides the panel and either reports the error or decodes the bytes into the Image, going through
 * a temporary file beside the entry assembly that is deleted once loaded. Unloading disposes the
 * control, and a later Loaded event rebuilds the Image and downloads again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using RalreTra.Shared;

namespace NorvoVio.Helpers
{
    public class MarkupImage : Grid, IDisposable
    {
        /// <summary>
        /// Null only after Dispose; MarkupImage_Loaded uses that to tell that the control must be
        /// rebuilt.
        /// </summary>
        private Image img;
        private ProgressBar progress;
        private TextBlock progressText;
        private TextBlock statusText;
        private Grid loadingGrid;
        /// <summary>
        /// The current download client. It is replaced on each load, after the previous one is
        /// cancelled and its handlers are removed.
        /// </summary>
        private WebClient wcLoadPhoto;

        #region Events/Constructors/Destructors

        public MarkupImage()
            : base()
        {
            // Unloading disposes the control. This removes the image element and detaches the
            // download handlers; a later load rebuilds the image element and downloads again.
            this.Unloaded += MarkupImage_Unloaded;
            this.Loaded += MarkupImage_Loaded;

            img = new Image();
            img.Stretch = System.Windows.Media.Stretch.None;

            progress = new ProgressBar();
            progressText = new TextBlock();
            progressText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            progressText.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            loadingGrid = new Grid();
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Grid progressGrid = new Grid();
            progressGrid.SetValue(Grid.RowProperty, 0);
            progressGrid.Children.Add(progress);
            progressGrid.Children.Add(progressText);
            loadingGrid.Children.Add(progressGrid);

            statusText = new TextBlock();
            statusText.FontSize = 15;
            statusText.Text = "";
            statusText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            statusText.SetValue(Grid.RowProperty, 1);
            loadingGrid.Children.Add(statusText);

            TextBlock loadingText = new TextBlock();
            loadingText.FontSize = 20;
            loadingText.Text = "Loading Image";
            loadingText.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            loadingText.SetValue(Grid.RowProperty, 2);
            loadingGrid.Children.Add(loadingText);

            this.Children.Add(loadingGrid);
            // The image is added after the loading panel, so it is drawn on top of the panel
            // within this grid.
            this.Children.Add(img);

            loadingGrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            loadingGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            progressGrid.Height = 20;
            progressGrid.Width = 300;
            progress.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            progress.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
        }

        private void MarkupImage_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        private void MarkupImage_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first load img still exists, and the photo loads through PhotoId_Changed
            // instead. Only after Dispose is img null; the image and the Unloaded handler removed
            // by Dispose are then restored before reloading.
            if (img != null)
                return;
            img = new Image();
            img.Stretch = System.Windows.Media.Stretch.None;
            this.Children.Add(img);
            this.Unloaded += MarkupImage_Unloaded;
            ReloadPhoto();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or Sets the ID of the image to load
        /// </summary>
        public static readonly DependencyProperty PhotoIdProperty = DependencyProperty.Register("PhotoId", typeof(int?), typeof(MarkupImage), new PropertyMetadata(null, PhotoId_Changed));
        /// <summary>
        /// Gets or Sets the ID of the image to load
        /// </summary>
        public int? PhotoId
        {
            get { return (int?)GetValue(PhotoIdProperty); }
            set { SetValue(PhotoIdProperty, value); }
        }
        /// <summary>
        /// Calls LoadPhoto directly. Resetting the progress and showing the loading panel again
        /// happen only through ReloadPhoto.
        /// </summary>
        private static void PhotoId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MarkupImage).LoadPhoto();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reloads the specified image
        /// </summary>
        public void ReloadPhoto()
        {
            if (loadingGrid != null)
                loadingGrid.Visibility = Visibility.Visible;

            progress.Value = 0;
            progressText.Text = "0%";
            statusText.Text = string.Empty;

            LoadPhoto();
        }

        private void LoadPhoto()
        {
            // Cancelling and detaching first keeps a late progress or completion event from the
            // old download from touching this control.
            if (wcLoadPhoto != null)
            {
                if (wcLoadPhoto.IsBusy)
                {
                    //cancel the busy async call
                    wcLoadPhoto.CancelAsync();
                }
                //release handlers
                wcLoadPhoto.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wcLoadPhoto.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            if (img != null)
                img.Source = null;

            // A null PhotoId leaves the image blank and starts no request.
            if (PhotoId == null)
                return;

            wcLoadPhoto = WebFactory.ReturnWebClient();
            wcLoadPhoto.DownloadDataCompleted += wc_DownloadDataCompleted;
            wcLoadPhoto.DownloadProgressChanged += wc_DownloadProgressChanged;
            // The request path ends with the numeric id, and the result arrives in
            // wc_DownloadDataCompleted.
            wcLoadPhoto.DownloadDataAsync(WebFactory.BuildUri("api/markup/SamplePhoto/" + PhotoId.Value.ToString()));
        }

        /// <summary>
        /// Formats byte counts for the status line by delegating to ImageHelper.
        /// </summary>
        public static String BytesValueToString(long numBytes)
        {
            return RalreTra.Helpers.ImageHelper.BytesValueToString(numBytes);
        }

        #endregion

        #region Network

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress.Value = e.ProgressPercentage;
            progressText.Text = e.ProgressPercentage.ToString() + "%";
            statusText.Text = BytesValueToString(e.BytesReceived) + " / " + BytesValueToString(e.TotalBytesToReceive);
        }

        private void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            WebClient sendingClient = sender as WebClient;
            if (sendingClient != null)
            {
                // Detaches from the finished client so that it keeps no handler pointing back at
                // this control.
                sendingClient.DownloadDataCompleted -= wc_DownloadDataCompleted;
                sendingClient.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }
            // A cancelled download leaves the loading panel and the image exactly as they are.
            if (e.Cancelled)
            {
                return;
            }
            if (loadingGrid != null)
                loadingGrid.Visibility = Visibility.Collapsed;
            if (e.Error != null)
                ObvoTia.Helpers.WebErrorHelper.ProcessWebError(e.Error);
            else
            {
                Byte[] imgBytes = e.Result;

                if (imgBytes != null)
                {
                    Boolean nullImage = false;
                    try
                    {
                        // A 4-byte body that reads as null in UTF-8, in any letter case, is
                        // treated as no photo, and the image stays blank.
                        if (imgBytes.Length == 4)
                            nullImage = String.Equals(new UTF8Encoding().GetString(imgBytes), "null", StringComparison.OrdinalIgnoreCase);
                    }
                    catch { }
                    finally { }
                    if (!nullImage)
                    {
                        if (img != null)
                        {
                            //process the image
                            //creare a temp dir to save this file
                            String appDirectory = Assembly.GetEntryAssembly().Location;
                            appDirectory = Path.GetDirectoryName(appDirectory);
                            String imgDir = Path.Combine(appDirectory, "imgs");
                            if (!Directory.Exists(imgDir)) { Directory.CreateDirectory(imgDir); }
                            //save the image to disk
                            String imgPath = string.Format("{0}\\imgs\\{1}.jpg", appDirectory, PhotoId);
                            using (FileStream stream = new FileStream(imgPath, FileMode.Create))
                            {
                                stream.Write(imgBytes, 0, imgBytes.Length);
                            }

                            try
                            {
                                //load image back using a Uri
                                //MemoryStream attached to an Image object doesnt seem to work
                                BitmapImage ret = new BitmapImage();
                                ret.BeginInit();
                                // OnLoad reads the whole file during EndInit, which lets the
                                // finally block delete the file right afterwards; Freeze makes the
                                // bitmap read-only.
                                ret.CacheOption = BitmapCacheOption.OnLoad;
                                ret.UriSource = new Uri(imgPath, UriKind.Absolute);
                                ret.EndInit();
                                ret.Freeze();
                                img.Source = ret;
                            }
                            catch (Exception)
                            {
                                // bytes could not be decoded as an image; leave the image blank
                            }
                            finally
                            {
                                //delete file
                                if (File.Exists(imgPath))
                                {
                                    // The file is deleted whether or not decoding worked.
                                    File.Delete(imgPath);
                                }
                            }
                        }
                    }
                }
                imgBytes = null;
            }
            // The finished client is disposed here on both the success and the error paths.
            sendingClient.Dispose();
            sendingClient = null;

            GC.Collect();
        }

        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Dispose also runs on Unloaded; removing this handler avoids a second subscription
            // when MarkupImage_Loaded adds it again.
            this.Unloaded -= MarkupImage_Unloaded;
            if (wcLoadPhoto != null)
            {
                if (wcLoadPhoto.IsBusy)
                {
                    //cancel the busy async call
                    wcLoadPhoto.CancelAsync();
                }
                //release handlers
                wcLoadPhoto.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wcLoadPhoto.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            if (img != null)
            {
                img.Source = null;
                img.UpdateLayout();
                this.Children.Remove(img);
                // Setting img to null marks the control as disposed for MarkupImage_Loaded, and
                // makes a download that completes later skip the image.
                img = null;

                this.UpdateLayout();
            }

            GC.Collect();
        }

        #endregion
    }
}
