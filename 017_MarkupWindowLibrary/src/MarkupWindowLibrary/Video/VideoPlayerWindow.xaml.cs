/*
 * Plays a fixed training video through a MediaClock, with Play, Pause, Restart and 30-second skip
 * buttons, a seek slider, time labels and a buffer progress bar. Nothing loads until the first
 * Play, which calls SetupVideo once to build the clock and wire its events. Until then, SetButtons
 * keeps the slider, Restart and skip buttons disabled. IsPlaying and videosetup decide which
 * buttons are enabled. Two flags stop clock updates and slider moves from feeding back into each
 * other.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using ObvoTia.Helpers;
using RalreTra.Controls;

namespace MarkupWindowLibrary.Video
{
    /// <summary>
    /// Interaction logic for VideoPlayerWindow.xaml
    /// </summary>
    public partial class VideoPlayerWindow : CysavelWindow
    {
        MediaTimeline tl;
        /// <summary>
        /// Set while the clock moves the slider, so the slider's ValueChanged handler does not seek
        /// back.
        /// </summary>
        bool changingTime;
        /// <summary>
        /// Set while a slider-driven seek runs, so the clock's time updates leave the slider where
        /// the user put it.
        /// </summary>
        bool sliderChangingTime = false;
        bool videosetup;
        bool IsPlaying;

        public VideoPlayerWindow()
        {
            InitializeComponent();
            
            Closed += VideoPlayerWindow_Closed;
            BtnClose.Click += BtnClose_Click;

            BtnPlay.Click += BtnPlay_Click;
            BtnPause.Click += BtnPause_Click;
            BtnRestart.Click += BtnRestart_Click;
            BtnMinus30.Click += BtnMinus30_Click;
            BtnPlus30.Click += BtnPlus30_Click;
            MedPlay.MediaEnded += MedPlay_MediaEnded;

            SetButtons();
        }

        private void BtnPlus30_Click(object sender, RoutedEventArgs e)
        {
            // The clock is paused around the seek and resumed only if it was playing, so a paused
            // video stays paused.
            if (IsPlaying)
                MedPlay.Clock.Controller.Pause();

            var ts = MedPlay.Clock.CurrentTime.Value.Add(TimeSpan.FromSeconds(30));
            // Clamped to the length when it is known: at 4:50 of a 5:00 video, 5:20 becomes 5:00.
            if (MedPlay.Clock.NaturalDuration.HasTimeSpan && ts > MedPlay.Clock.NaturalDuration.TimeSpan)
                ts = MedPlay.Clock.NaturalDuration.TimeSpan;
            MedPlay.Clock.Controller.SeekAlignedToLastTick(ts, TimeSeekOrigin.BeginTime);
            if (IsPlaying)
                MedPlay.Clock.Controller.Resume();
        }

        private void BtnMinus30_Click(object sender, RoutedEventArgs e)
        {
            if (IsPlaying)
                MedPlay.Clock.Controller.Pause();

            var ts = MedPlay.Clock.CurrentTime.Value.Subtract(TimeSpan.FromSeconds(30));
            // At 0:10, subtracting 30 seconds gives -0:20, which is raised to zero.
            if (ts < TimeSpan.Zero)
                ts = TimeSpan.Zero;
            MedPlay.Clock.Controller.SeekAlignedToLastTick(ts, TimeSeekOrigin.BeginTime);
            if (IsPlaying)
                MedPlay.Clock.Controller.Resume();
        }

        private void BtnRestart_Click(object sender, RoutedEventArgs e)
        {
            // Begin restarts the clock from zero, and Resume then undoes any earlier Pause so
            // playback runs.
            MedPlay.Clock.Controller.Begin();
            MedPlay.Clock.Controller.Resume();
            IsPlaying = true;
            SetButtons();
        }

        private void SetupVideo()
        {
            // The guard makes repeated Play clicks reuse the clock rather than wiring every
            // handler again.
            if (videosetup)
                return;

            var selectedPlaybackVideo = "http://training-media.example/videos/TrainingPDFs/Mark-up Training - final with presentation.mp4";

            TxtTotalTime.Text = "00:00";
            TxtCurrentTime.Text = "00:00";

            tl = new MediaTimeline(new Uri(selectedPlaybackVideo));
            // CreateClock(true) gives a controllable clock, which the Controller calls for Pause,
            // Resume, seek and Begin need.
            MedPlay.Clock = tl.CreateClock(true) as MediaClock;

            DispatcherTimer dt = new DispatcherTimer();
            dt.Interval = TimeSpan.FromSeconds(1);

            EventHandler eh = null;
            // Each second this copies the download fraction, 0 to 1, to the bar as 0 to 100, and
            // detaches itself once the download reaches 1.
            eh = (s, e) =>
            {
                PrgBuffer.Value = MedPlay.DownloadProgress * 100;
                PrgBuffer.UpdateLayout();
                if (MedPlay.DownloadProgress >= 1.0)
                {
                    dt.Tick -= eh;
                }
            };

            dt.Tick += eh;

            // When playback reaches the end, the buttons switch back so Play is enabled again.
            MedPlay.Clock.Completed += (s, e) =>
            {
                IsPlaying = false;
                SetButtons();
            };

            // The length is known only once the media opens, so the slider range and total label
            // are set here and the buffer timer starts here.
            MedPlay.MediaOpened += (o, e) =>
            {
                slider.Maximum = MedPlay.NaturalDuration.TimeSpan.TotalSeconds;
                // The mm\:ss format drops hours, so 1:05:30 shows as 05:30.
                TxtTotalTime.Text = MedPlay.NaturalDuration.TimeSpan.ToString("mm\\:ss");
                dt.Start();
            };

            MedPlay.Clock.CurrentTimeInvalidated += (s, e) =>
            {
                TxtCurrentTime.Text = MedPlay.Clock.CurrentTime.Value.ToString("mm\\:ss");

                if (sliderChangingTime)
                    return;

                changingTime = true;
                slider.Value = MedPlay.Clock.CurrentTime.Value.TotalSeconds;
                changingTime = false;
            };

            DelayHelper.DelayAction(() =>
            {
                sliderChangingTime = true;
                MedPlay.Clock.Controller.SeekAlignedToLastTick(TimeSpan.FromSeconds(slider.Value), TimeSeekOrigin.BeginTime);
                sliderChangingTime = false;
            }, TimeSpan.FromMilliseconds(125));
            
            slider.PreviewMouseLeftButtonDown += (s, e) =>
                {
                    if (IsPlaying)
                        MedPlay.Clock.Controller.Pause();
                };

            slider.PreviewMouseLeftButtonUp += (s, e) =>
               {
                   if (IsPlaying)
                       MedPlay.Clock.Controller.Resume();
               };

            slider.ValueChanged += (o, e) =>
            {
                if (changingTime)
                    return;

                sliderChangingTime = true;

                MedPlay.Clock.Controller.SeekAlignedToLastTick(TimeSpan.FromSeconds(slider.Value), TimeSeekOrigin.BeginTime);

                sliderChangingTime = false;
            };

            videosetup = true;
        }

        private void MedPlay_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        private void SetButtons()
        {
            BtnPause.IsEnabled = IsPlaying;
            BtnPlay.IsEnabled = !IsPlaying;

            // The slider, Restart and skip buttons use MedPlay.Clock, so they stay disabled until
            // SetupVideo has built it.
            slider.IsEnabled = videosetup;
            BtnRestart.IsEnabled = videosetup;

            BtnMinus30.IsEnabled = videosetup;
            BtnPlus30.IsEnabled = videosetup;
        }

        private void BtnPause_Click(object sender, RoutedEventArgs e)
        {
            MedPlay.Clock.Controller.Pause();
            IsPlaying = false;
            SetButtons();
        }

        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            SetupVideo();

            // When the clock already sits at the end, Play does nothing and IsPlaying stays false,
            // so Restart is needed to play again.
            if (MedPlay.NaturalDuration.HasTimeSpan 
                && MedPlay.Clock.CurrentTime == MedPlay.NaturalDuration.TimeSpan)
                return;

            MedPlay.Clock.Controller.Resume();
            IsPlaying = true;
            SetButtons();
        }

        private void VideoPlayerWindow_Closed(object sender, EventArgs e)
        {
            BtnClose.Click -= BtnClose_Click;
            this.Closed -= VideoPlayerWindow_Closed;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
