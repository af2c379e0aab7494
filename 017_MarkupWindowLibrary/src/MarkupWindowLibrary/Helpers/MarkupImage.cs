/*
 * A WPF grid that downloads a photo from the markup API by ID and shows it, with a progress bar, a
 * byte counter and a loading caption until the download ends. Setting PhotoId or IsSamplePhoto
 * calls LoadPhoto. LoadPhoto cancels and unhooks any earlier WebClient and then starts an async
 * download. The completion handler writes the bytes to a temporary file, loads them into a frozen
 * bitmap and deletes the file. ReloadPhoto shows the loading panel again before loading. Unloading
 * the control runs Dispose, which cancels the download and removes the image.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using ObvoTia.Helpers;
using RalreTra.Helpers;
using RalreTra.Shared;

namespace MarkupWindowLibrary.Helpers
{
    public class MarkupImage : Grid, IDisposable
    {
        private Image img;
        private ProgressBar progress;
        private TextBlock progressText, statusText;

        private Grid loadingGrid;

        private Canvas markupRangeCanvas;
        private Ellipse markupRangeEllipse;

        /// <summary>
        /// This holds the client of the latest download and is replaced on each LoadPhoto call. The
        /// old client is unhooked first, so its late events no longer reach this control.
        /// </summary>
        private WebClient wcLoadPhoto;

        /// <summary>
        /// This is created once per process and shared by all instances. It goes into temporary
        /// file names, so files from different runs have different names.
        /// </summary>
        private static Guid SessionGuid = Guid.NewGuid();

        public MarkupImage()
        {
            // Removing the control from the visual tree therefore tears it down. Dispose removes
            // this handler again.
            Unloaded += MarkupImage_Unloaded;

            img = new Image();
            progress = new ProgressBar();
            markupRangeCanvas = new Canvas();
            markupRangeEllipse = new Ellipse();

            progressText = new TextBlock();
            progressText.HorizontalAlignment = HorizontalAlignment.Center;
            progressText.VerticalAlignment = VerticalAlignment.Center;

            loadingGrid = new Grid();
            // There are three auto-height rows: the progress bar with its percentage, then the
            // byte counter, then the caption.
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The bar and its percentage text share one cell, and the text is added later so it
            // draws on top of the bar.
            Grid progressGrid = new Grid();
            progressGrid.SetValue(Grid.RowProperty, 0);
            progressGrid.Children.Add(progress);
            progressGrid.Children.Add(progressText);
            loadingGrid.Children.Add(progressGrid);

            statusText = new TextBlock();
            statusText.FontSize = 15;
            statusText.Text = "";
            statusText.HorizontalAlignment = HorizontalAlignment.Center;
            statusText.SetValue(Grid.RowProperty, 1);
            loadingGrid.Children.Add(statusText);

            TextBlock loadingText = new TextBlock();
            loadingText.FontSize = 20;
            loadingText.Text = "Loading Image";
            loadingText.HorizontalAlignment = HorizontalAlignment.Center;
            loadingText.SetValue(Grid.RowProperty, 2);
            loadingGrid.Children.Add(loadingText);

            // The loading panel is added before the image and canvas that LoadPhoto adds, so those
            // later children draw above it.
            Children.Add(loadingGrid);

            this.loadingGrid.HorizontalAlignment = HorizontalAlignment.Left;
            this.loadingGrid.VerticalAlignment = VerticalAlignment.Top;

            progressGrid.Height = 20;
            progressGrid.Width = 300;

            progress.VerticalAlignment = VerticalAlignment.Stretch;
            progress.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        private void MarkupImage_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        public bool? IsSamplePhoto
        {
            get { return (bool?)GetValue(IsSamplePhotoProperty); }
            set { SetValue(IsSamplePhotoProperty, value); }
        }

        /// <summary>
        /// Both properties use the same change callback, so changing either one restarts the
        /// download.
        /// </summary>
        public static readonly DependencyProperty IsSamplePhotoProperty =
            DependencyProperty.Register(
            "IsSamplePhoto", typeof(bool?),
            typeof(MarkupImage), new PropertyMetadata(null, PhotoId_Changed));

        public int? PhotoId
        {
            get { return (int?)GetValue(PhotoIdProperty); }
            set { SetValue(PhotoIdProperty, value); }
        }

        public static readonly DependencyProperty PhotoIdProperty =
            DependencyProperty.Register("PhotoId", typeof(int?), typeof(MarkupImage), new PropertyMetadata(null, PhotoId_Changed));

        /// <summary>
        /// This runs on every value change, including a change to null. In that case LoadPhoto
        /// clears the image and returns without downloading.
        /// </summary>
        private static void PhotoId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MarkupImage mp = (MarkupImage)d;
            mp.LoadPhoto();
        }

        /// <summary>
        /// Setting PhotoId to its current value raises no change callback, so this method is how
        /// the same photo gets fetched again. It also resets the panel to a visible 0% so the new
        /// progress shows.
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
            // Cancelling and unhooking the previous client keeps its progress and completion
            // events from writing to this control after a new photo is requested.
            if (wcLoadPhoto != null)
            {
                if (wcLoadPhoto.IsBusy)
                    wcLoadPhoto.CancelAsync();
                wcLoadPhoto.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wcLoadPhoto.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            // Clearing the source makes the area blank while the new photo downloads, or when
            // PhotoId is null. After Dispose has nulled img, a new Image is created here.
            if (img != null)
                img.Source = null;
            else
                img = new Image();

            if (!PhotoId.HasValue)
                return;

            wcLoadPhoto = WebFactory.ReturnWebClient();

            wcLoadPhoto.DownloadDataCompleted += wc_DownloadDataCompleted;
            wcLoadPhoto.DownloadProgressChanged += wc_DownloadProgressChanged;

            // Only an explicit false selects the particle-type photo endpoint with UniformToFill.
            // Null or true loads a sample photo at its natural size. For example, PhotoId 12 with
            // IsSamplePhoto false requests api/markup/ParticleTypePhoto/12.
            if (IsSamplePhoto.HasValue && !IsSamplePhoto.Value)
            {
                wcLoadPhoto.DownloadDataAsync(
                   WebFactory.BuildUri("api/markup/ParticleTypePhoto/" + PhotoId.Value.ToString()));
                img.Stretch = Stretch.UniformToFill;
            }
            else
            {
                wcLoadPhoto.DownloadDataAsync(
                  WebFactory.BuildUri("api/markup/SamplePhoto/" + PhotoId.Value.ToString()));
                img.Stretch = Stretch.None;
            }

            // The Contains checks keep repeat loads from adding the image, the canvas or the
            // ellipse a second time.
            if (!Children.Contains(img))
                Children.Add(img);

            // The canvas is stretched over the whole cell and added after the image, so it lies on
            // top of the photo.
            markupRangeCanvas.HorizontalAlignment = HorizontalAlignment.Stretch;
            markupRangeCanvas.VerticalAlignment = VerticalAlignment.Stretch;
            if (!Children.Contains(markupRangeCanvas))
                Children.Add(markupRangeCanvas);

            if (!markupRangeCanvas.Children.Contains(markupRangeEllipse))
                markupRangeCanvas.Children.Add(markupRangeEllipse);
        }

        /// <summary>
        /// Formats a byte count for the status line by passing it to ImageHelper.
        /// </summary>
        public static string BytesValueToString(long numBytes)
        {
            return ImageHelper.BytesValueToString(numBytes);
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress.Value = e.ProgressPercentage;
            progressText.Text = e.ProgressPercentage.ToString() + "%";
            // The status line shows bytes received over the total expected, each formatted by
            // BytesValueToString.
            statusText.Text = BytesValueToString(e.BytesReceived) + " / " + BytesValueToString(e.TotalBytesToReceive);
        }

        private void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // Unhooking here means each client delivers at most one completion to this control.
            var wc = sender as WebClient;
            if (wc != null)
            {
                wc.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wc.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            // In the code shown, cancellation comes only from LoadPhoto or Dispose, which have
            // already moved on, so the panel and image are left as they are.
            if (e.Cancelled)
                return;

            // The loading panel is hidden on both success and error.
            if (loadingGrid != null)
                loadingGrid.Visibility = Visibility.Collapsed;

            // On a network or server error, WebErrorHelper handles the exception and the image
            // stays blank.
            if (e.Error != null)
                WebErrorHelper.ProcessWebError(e.Error);
            else
            {
                var bytes = e.Result;

                if (bytes != null)
                {
                    bool isImageNull = false;

                    try
                    {
                        // A four-byte body that reads "null" in any letter case is a null result
                        // from the API rather than image data, so nothing is written or shown.
                        if (bytes.Length == 4)
                        {
                            System.Text.Encoding enc = new UTF8Encoding();
                            string image = enc.GetString(bytes);
                            isImageNull = string.Equals(image, "null", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    catch
                    {
                        // just checking
                    }
                    finally
                    {
                    }

                    if (!isImageNull && img != null)
                    {
                        // The bitmap is loaded from a file URI, so the bytes are first written
                        // into an imgs folder under the user's roaming application data. The
                        // folder is created if it does not exist.
                        string tempPath = System.IO.Path.Combine(
                            string.Format(
                                @"{0}\LorvaTec\FecpakG2",
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)),
                            "imgs");

                        if (!System.IO.Directory.Exists(tempPath))
                            System.IO.Directory.CreateDirectory(tempPath);

                        // The name joins the session Guid and PhotoId, giving {guid}-12.jpg for
                        // photo 12. FileMode.Create overwrites any file left with that name.
                        string tempFile = string.Format(@"{0}\{1}-{2}.jpg", tempPath, SessionGuid, PhotoId);

                        using (System.IO.FileStream fs = new System.IO.FileStream(tempFile, System.IO.FileMode.Create))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }

                        try
                        {
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad reads the whole file during EndInit, which is what lets the
                            // finally block delete it straight away. Freeze makes the bitmap
                            // read-only and usable from other threads.
                            bmp.CacheOption = BitmapCacheOption.OnLoad;
                            bmp.UriSource = new Uri(tempFile, UriKind.Absolute);
                            bmp.EndInit();
                            bmp.Freeze();

                            img.Source = bmp;
                        }
                        catch (Exception)
                        {
                            // bytes could not be decoded as an image; leave the image blank
                        }
                        finally
                        {
                            // The temporary file is removed whether decoding succeeded or failed.
                            if (System.IO.File.Exists(tempFile))
                                System.IO.File.Delete(tempFile);
                        }
                    }
                }

                bytes = null;
            }

            wc.Dispose();
            wc = null;
            System.GC.Collect();

            // Image.Source operation (OnLoad) prevents need to check IsOpen to determine when to dispose
        }

        /// <summary>
        /// Cancels and unhooks any running download, then detaches the image and sets img to null.
        /// A later LoadPhoto builds a new Image. Because the Unloaded handler is removed, unloading
        /// again does not call Dispose a second time.
        /// </summary>
        public void Dispose()
        {
            Unloaded -= MarkupImage_Unloaded;

            if (wcLoadPhoto != null)
            {
                if (wcLoadPhoto.IsBusy)
                    wcLoadPhoto.CancelAsync();
                wcLoadPhoto.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wcLoadPhoto.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            if (img != null)
            {
                img.Source = null;
                img.UpdateLayout();
                Children.Remove(img);
                img = null;
                UpdateLayout();
            }

            System.GC.Collect();
        }
    }
}
