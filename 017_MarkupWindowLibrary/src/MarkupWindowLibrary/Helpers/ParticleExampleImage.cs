/*
 * A WPF grid that downloads a particle-type example picture by ID and shows it scaled to fit, with
 * a small progress bar, a byte counter and a loading caption while it downloads. Changing PhotoId
 * or IsSamplePhoto calls LoadPhoto. LoadPhoto cancels and unhooks any earlier WebClient and starts
 * a new async download. The completion handler hides the loading panel, writes the bytes to a
 * temporary file, loads them into a frozen bitmap and deletes the file. Unloading runs Dispose,
 * which cancels the download and removes the image.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net;

using ObvoTia.Helpers;
using RalreTra.Shared;
using RalreTra.Helpers;

namespace MarkupWindowLibrary.Helpers
{
    public class ParticleExampleImage : Grid, IDisposable
    {
        private Image img;
        private ProgressBar progress;
        private TextBlock progressText, statusText;

        private Grid loadingGrid;

        /// <summary>
        /// This holds the client of the latest download and is swapped on each LoadPhoto call after
        /// the old one is cancelled and unhooked.
        /// </summary>
        private WebClient wcLoadPhoto;

        public ParticleExampleImage()
        {
            // Leaving the visual tree disposes the control. Dispose removes this handler again.
            Unloaded += ParticleExampleImage_Unloaded;

            img = new Image();
            progress = new ProgressBar();

            progressText = new TextBlock();
            progressText.HorizontalAlignment = HorizontalAlignment.Center;
            progressText.VerticalAlignment = VerticalAlignment.Center;
            loadingGrid = new Grid();
            // There are three auto-height rows: the progress bar with its overlaid percentage,
            // then the byte counter, then the caption.
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            loadingGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The percentage text is added after the bar in the same cell, so it draws on top of
            // the bar.
            Grid progressGrid = new Grid();
            progressGrid.SetValue(Grid.RowProperty, 0);
            progressGrid.Children.Add(progress);
            progressGrid.Children.Add(progressText);
            loadingGrid.Children.Add(progressGrid);

            statusText = new TextBlock();
            statusText.FontSize = 11;
            statusText.Text = "";
            statusText.HorizontalAlignment = HorizontalAlignment.Center;
            statusText.SetValue(Grid.RowProperty, 1);
            loadingGrid.Children.Add(statusText);

            TextBlock loadingText = new TextBlock();
            loadingText.FontSize = 15;
            loadingText.Text = "Loading Image";
            loadingText.HorizontalAlignment = HorizontalAlignment.Center;
            loadingText.SetValue(Grid.RowProperty, 2);
            loadingGrid.Children.Add(loadingText);

            Children.Add(loadingGrid);

            this.loadingGrid.HorizontalAlignment = HorizontalAlignment.Left;
            this.loadingGrid.VerticalAlignment = VerticalAlignment.Top;

            // The loading panel is compact here: a 150 by 10 bar with 11 and 15 point text.
            progressGrid.Height = 10;
            progressGrid.Width = 150;

            progress.VerticalAlignment = VerticalAlignment.Stretch;
            progress.HorizontalAlignment = HorizontalAlignment.Stretch;
        }

        private void ParticleExampleImage_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        public bool? IsSamplePhoto
        {
            get { return (bool?)GetValue(IsSamplePhotoProperty); }
            set { SetValue(IsSamplePhotoProperty, value); }
        }

        /// <summary>
        /// This uses the same change callback as PhotoId, so setting either property restarts the
        /// download.
        /// </summary>
        public static readonly DependencyProperty IsSamplePhotoProperty =
            DependencyProperty.Register(
            "IsSamplePhoto", typeof(bool?),
            typeof(ParticleExampleImage), new PropertyMetadata(null, PhotoId_Changed));

        public int? PhotoId
        {
            get { return (int?)GetValue(PhotoIdProperty); }
            set { SetValue(PhotoIdProperty, value); }
        }

        public static readonly DependencyProperty PhotoIdProperty =
            DependencyProperty.Register(
            "PhotoId", typeof(int?),
            typeof(ParticleExampleImage), new PropertyMetadata(null, PhotoId_Changed));

        /// <summary>
        /// This also fires when the value becomes null. LoadPhoto then only clears the image.
        /// </summary>
        private static void PhotoId_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParticleExampleImage mp = (ParticleExampleImage)d;
            mp.LoadPhoto();
        }

        /// <summary>
        /// Setting the same PhotoId raises no change callback, so this forces a fresh download and
        /// first resets the loading panel to a visible 0%.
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
            // Cancelling and unhooking the old client stops its events from updating this control
            // once a new photo is requested.
            if (wcLoadPhoto != null)
            {
                if (wcLoadPhoto.IsBusy)
                    wcLoadPhoto.CancelAsync();
                wcLoadPhoto.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wcLoadPhoto.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            // The image is blanked even when no new download will start.
            if (img != null)
                img.Source = null;

            if (!PhotoId.HasValue)
                return;

            // A new Image is created only when a download is about to start, so after Dispose with
            // a null PhotoId img stays null.
            if (img == null)
                img = new Image();

            wcLoadPhoto = WebFactory.ReturnWebClient();

            wcLoadPhoto.DownloadDataCompleted += wc_DownloadDataCompleted;
            wcLoadPhoto.DownloadProgressChanged += wc_DownloadProgressChanged;

            // For example, PhotoId 7 requests api/markup/ParticleTypePhoto/7.
            wcLoadPhoto.DownloadDataAsync(
                WebFactory.BuildUri("api/markup/ParticleTypePhoto/" + PhotoId.Value.ToString()));

            // Uniform scales the whole picture into the available area and keeps its aspect ratio.
            img.Stretch = Stretch.Uniform;
            // The check keeps repeat loads from adding the image a second time.
            if (!Children.Contains(img))
                Children.Add(img);
        }

        public static string BytesValueToString(long numBytes)
        {
            return ImageHelper.BytesValueToString(numBytes);
        }

        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            progress.Value = e.ProgressPercentage;
            progressText.Text = e.ProgressPercentage.ToString() + "%";
            statusText.Text = BytesValueToString(e.BytesReceived) + " / " + BytesValueToString(e.TotalBytesToReceive);
        }

        private void wc_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            var wc = sender as WebClient;
            if (wc != null)
            {
                // Unhooking here means each client delivers at most one completion to this
                // control.
                wc.DownloadDataCompleted -= wc_DownloadDataCompleted;
                wc.DownloadProgressChanged -= wc_DownloadProgressChanged;
            }

            // In the code shown, a cancelled download was cancelled by LoadPhoto or Dispose, so
            // the panel and image are left untouched.
            if (e.Cancelled)
                return;

            // The loading panel is hidden on both success and error.
            if (loadingGrid != null)
                loadingGrid.Visibility = Visibility.Collapsed;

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
                        // A four-byte body that reads "null" in any case is the API's null result,
                        // not image data, so it is skipped.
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
                        // into an imgs folder under roaming application data. The folder is
                        // created if it is missing.
                        string tempPath = System.IO.Path.Combine(
                            string.Format(
                                @"{0}\LorvaTec\FecpakG2",
                            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)),
                            "imgs");

                        if (!System.IO.Directory.Exists(tempPath))
                            System.IO.Directory.CreateDirectory(tempPath);

                        // The name is only the PhotoId, for example imgs\7.jpg. FileMode.Create
                        // overwrites an existing file of that name.
                        string tempFile = string.Format(@"{0}\{1}.jpg", tempPath, PhotoId);

                        using (System.IO.FileStream fs = new System.IO.FileStream(tempFile, System.IO.FileMode.Create))
                        {
                            fs.Write(bytes, 0, bytes.Length);
                        }

                        try
                        {
                            BitmapImage bmp = new BitmapImage();
                            bmp.BeginInit();
                            // OnLoad reads the file fully during EndInit, which allows the
                            // deletion in the finally block. Freeze makes the bitmap read-only.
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
                            // The temporary file is removed whether or not decoding succeeded.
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
        /// A later download builds a new Image. With Unloaded removed, Dispose is not triggered
        /// twice.
        /// </summary>
        public void Dispose()
        {
            Unloaded -= ParticleExampleImage_Unloaded;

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
