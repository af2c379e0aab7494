/*
 * Hosts a zoomable, pannable markup surface and turns mouse input on it into calls on a
 * MarkupViewModel. A left press inside GrdMarkup1 captures the mouse. A release without a drag
 * past the threshold adds or removes a point. A longer drag pans ScrMarkup, or erases nearby
 * points when X was pressed during a lab review. Zoom goes through zoomSlider, driven by
 * Ctrl+wheel or the view model's zoom actions. Before each zoom an anchor point is recorded, so
 * that ScrollChanged can keep that point still once the extent changes and can mirror the offsets
 * onto ScrImages. Each constructor builds the view model, Loaded binds it, and closing stays
 * blocked until the view model agrees to save.
 */
using MarkupWindowLibrary.Helpers;
using MarkupWindowLibrary.ViewModels;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Linq;
using NorvoVio.Models;
using CyneRex.Models;
using RalreTra.Helpers;
using RalreTra.Shared;
using RalreTra.ViewModels;

namespace MarkupWindowLibrary
{
    public partial class MarkupWindow : Window
    {
        /// <summary>
        /// Created by every constructor, set as DataContext in Loaded and dropped after Closed;
        /// nearly every handler reads it, so handlers that run after Closed would meet null.
        /// </summary>
        MarkupViewModel vm;

        /// <summary>
        /// Set once the captured pointer moves more than 40 px from the press point; it turns the
        /// release into a pan instead of a click and is cleared on every left-button release.
        /// </summary>
        private bool isDragged = false;
        /// <summary>
        /// Armed by the X key only during a lab-markup review and cleared on the next left release,
        /// so one arming covers a single drag.
        /// </summary>
        private bool isErasing = false;
        /// <summary>
        /// Last pointer position relative to ParentGrid; while panning it is re-based after each
        /// move, so every scroll step is the change since the previous move event.
        /// </summary>
        private Point start;
        /// <summary>
        /// Zoom anchor in GrdMarkup1 coordinates, taken from the viewport centre on each slider
        /// change; it persists and is used whenever no mouse anchor is pending.
        /// </summary>
        private Point? lastCenterPositionOnTarget;
        /// <summary>
        /// Zoom anchor from Ctrl+wheel; it takes precedence over the centre anchor and is cleared
        /// after the one ScrollChanged that uses it.
        /// </summary>
        private Point? lastMousePositionOnTarget;
        /// <summary>
        /// Set only by vm_OpenSample just before the dialog closes with true; otherwise it stays 0.
        /// </summary>
        public int _sampleId;
        /// <summary>
        /// Guards the click action so that a release counts only if the press also happened on the
        /// grid; reset on any button release.
        /// </summary>
        bool IsMouseDown;

        /// <summary>
        /// Training constructor: OpenSample is not hooked here, and the view model's Close event is
        /// subscribed later, in Loaded.
        /// </summary>
        public MarkupWindow(TrainingSample traineeSample, bool isReview)
        {
            Initialize();
            vm = new MarkupViewModel(traineeSample, isReview);
        }

        // used in labbook as the 1st marking the user performs if not graded
        public MarkupWindow(int sampleId, bool isReview, bool isAudit)
        {
            Initialize();
            vm = new MarkupViewModel(sampleId, isReview, isAudit);
            // The default OpenSample handler ends the dialog with DialogResult true and leaves the
            // chosen id in SampleId.
            vm.OpenSample += vm_OpenSample;
        }

        // handles object callback to allow reuse with and without parameter
        public MarkupWindow(int sampleId, bool isReview, bool isAudit, object callback)
            : this(sampleId, isReview, isAudit)
        {
            // A callback that is not an Action<int>, or is null, leaves the default close-with-id
            // behaviour in place.
            var dlgOpen = callback as Action<int>;
            if (dlgOpen != null)
            {
                // With a callback, the window stays open and the id goes to the callback instead
                // of SampleId.
                vm.OpenSample -= vm_OpenSample;
                vm.OpenSample += (sender, e) => { dlgOpen(e.Id); };
            }
        }

        // used in the display of master sample (labbook) as the 2nd marking performed of a nongraded sample
        public MarkupWindow(MasterSample masterSample)
        {
            Initialize();
            vm = new MarkupViewModel(masterSample);
        }

        public int SampleId
        {
            get { return _sampleId; }
        }

        /// <summary>
        /// Makes the sample comments window (a Window) this mark-up opens, for an opener that has
        /// one of its own.
        /// </summary>
        public Func<object> SampleCommentsWindow
        {
            // Forwards the factory to the view model, which every constructor has already created
            // by the time this runs.
            set { vm.NewCommentsWindow = value; }
        }

        void vm_OpenSample(object sender, RalreTra.Helpers.GenericSelectedEventArgs e)
        {
            // Unhooks itself first, so that a second OpenSample cannot try to close the dialog
            // again.
            vm.OpenSample -= vm_OpenSample;
            _sampleId = e.Id;
            this.DialogResult = true;
            Close();
        }

        private void Initialize()
        {
            // Must come first: the named elements wired below are null until the XAML is loaded.
            InitializeComponent();

            // event handlers
            this.Loaded += MarkupWindow_Loaded;
            Closed += MarkupWindow_Closed;
            Closing += MarkupWindow_Closing;
            GrdMarkup1.MouseDown += GrdMarkup1_MouseDown;
            GrdMarkup1.MouseUp += GrdMarkup1_MouseUp;
            GrdMarkup1.MouseMove += GrdMarkup1_MouseMove;
            ScrMarkup.ScrollChanged += ScrMarkup_ScrollChanged;
            zoomSlider.ValueChanged += zoomSlider_ValueChanged;
            GrdMarkup1.MouseWheel += GrdMarkup1_MouseWheel;
            // The key handler sits on ParentGrid, so X reaches it only while focus is inside that
            // grid.
            ParentGrid.KeyDown += new KeyEventHandler(keyPressed);
        }

        private ScaleTransform GetScaleTransform(Grid element)
        {
            // Requires LayoutTransform to be a TransformGroup containing a ScaleTransform;
            // otherwise the cast or First throws.
            return ((TransformGroup)element.LayoutTransform).Children.First(tr => tr is ScaleTransform) as ScaleTransform;
        }

        private void MarkupWindow_Closed(object sender, EventArgs e)
        {
            // Mirrors the subscriptions made in Initialize; the null check on vm keeps a second
            // run from touching a view model that is already gone.
            this.Loaded -= MarkupWindow_Loaded;
            Closed -= MarkupWindow_Closed;
            Closing -= MarkupWindow_Closing;
            GrdMarkup1.MouseDown -= GrdMarkup1_MouseDown;
            GrdMarkup1.MouseUp -= GrdMarkup1_MouseUp;
            GrdMarkup1.MouseMove -= GrdMarkup1_MouseMove;
            ScrMarkup.ScrollChanged -= ScrMarkup_ScrollChanged;
            zoomSlider.ValueChanged -= zoomSlider_ValueChanged;
            GrdMarkup1.MouseWheel -= GrdMarkup1_MouseWheel;

            if (vm != null)
            {
                vm.Close -= vm_close;
                vm.Dispose();
                this.DataContext = null;
                vm = null;

                this.Close();
            }
        }

        private void MarkupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Runs before CloseSave so that anything it commits from the focused field is in place
            // when the save decision is made.
            ChangeTrackingHelper.CommitFocusedField(this);
            // When CloseSave returns false, closing is cancelled and the view model stays alive
            // and bound.
            e.Cancel = vm.CloseSave() == false;
            
            if (!e.Cancel) vm.Dispose();
        }

        private void GrdMarkup1_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left &&
               e.ButtonState == MouseButtonState.Pressed)
            {
                // The start point is taken relative to ParentGrid, the same frame MouseMove
                // measures against. Capturing keeps move and up events coming even when the
                // pointer leaves the grid.
                start = e.GetPosition(this.ParentGrid);
                (sender as Grid).CaptureMouse();
                IsMouseDown = true;
            }
        }

        private void GrdMarkup1_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left &&
               e.ButtonState == MouseButtonState.Released)
            {
                (sender as Grid).ReleaseMouseCapture();
                // A click needs three things: the press began on the grid, the pointer stayed
                // within the drag threshold, and the eraser was not armed.
                if (!isDragged && !isErasing && IsMouseDown)  //inluding a flag so that the click happens only when mouse is pressed within the grid
                {
                    //add markups
                    Point pt = e.GetPosition(this.CnvOverlay1);
                    List<double> pointCoord = new List<double>();
                    pointCoord.Add(pt.X);
                    pointCoord.Add(pt.Y);

                    if (vm.AddRemoveMarkupPointCommand.CanExecute(pointCoord))
                    {
                        vm.AddRemoveMarkupPointCommand.Execute(pointCoord);
                    }

                    // Only a click restarts the inactivity timer; pans and erases do not.
                    vm.restartInactiveTimer();
                }

                isDragged = false;

                //remove markups
                isErasing = false;
                // Undoes the ScrollAll or hidden cursor and the eraser rectangle that MouseMove
                // may have set during the drag.
                Cursor = Cursors.Arrow;
                eraserBrush.Visibility = Visibility.Hidden;

                
            }
            // Cleared for any button's release, not only the left one.
            IsMouseDown = false;
               
        }



        // event handler for keypress for eraser
        private void keyPressed(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.X)
            {
                // Outside a lab-markup review the key is ignored; nothing disarms the eraser
                // except the next left release.
                if (vm.IsLabMarkup && vm.IsReview)
                    isErasing = true;
            }
        }

        private void GrdMarkup1_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
           // Capture exists only between a left press on the grid and its release, so plain
           // hovering does nothing.
           if ((sender as Grid).IsMouseCaptured)
           {
                if (!isDragged)
                {
                    // The threshold is per axis: from start (100,100), a move to (130,145) passes
                    // on Y (45 > 40) even though X moved only 30.
                    if ((Math.Abs(e.GetPosition(ParentGrid).X - start.X) > 40) ||
                           (Math.Abs(e.GetPosition(ParentGrid).Y - start.Y) > 40))
                    {
                        isDragged = true;
                        Cursor = Cursors.ScrollAll;
                    }
                }
                else
                {
                    // While erasing, points near the cursor are removed and the eraser rectangle
                    // is centred on it; the return skips panning, so the view stays put.
                    if (isErasing) //erase the markups
                    {
                        Point point = e.GetPosition(this.CnvOverlay1);
                        vm.RemoveNearPoints(point.X, point.Y);

                        //eraser rectangle appears on cursor
                        eraserBrush.Visibility = Visibility.Visible;
                        Canvas.SetTop(eraserBrush, point.Y - eraserBrush.Height / 2);
                        Canvas.SetLeft(eraserBrush, point.X - eraserBrush.Width / 2);
                        Cursor = Cursors.None;
                        return;
                    }
                    // The offset is start minus the current point: moving the pointer 10 px right
                    // lowers the horizontal offset by 10, so the content follows the pointer.
                    var offset = start - e.GetPosition(ParentGrid);
                    ScrMarkup.ScrollToHorizontalOffset(ScrMarkup.HorizontalOffset + offset.X);
                    ScrMarkup.ScrollToVerticalOffset(ScrMarkup.VerticalOffset + offset.Y);
                    start = e.GetPosition(ParentGrid);
                }
            }
        }


        private void MarkupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Binding and the Close subscription wait for Loaded. The zoom actions let the view
            // model step the slider through the same limits as the mouse wheel.
            vm.Close += vm_close;

            this.DataContext = vm;

            vm.ZoomInAction = ()=>{ZoomIn();};
            vm.ZoomOutAction = () => { ZoomOut(); };
        }

        private void vm_close(object sender, EventArgs e)
        {
            try
            {
                // Any exception from Close is swallowed, so a close request from the view model
                // never throws back into it.
                this.Close();
            }
            catch { }
        }

        void ZoomIn()
        {
            // The step is 3 and the guard is below 398: from 397 the value reaches 400, and at 398
            // or above nothing changes.
            if (zoomSlider.Value < 398) zoomSlider.Value = zoomSlider.Value + 3;
        }

        void ZoomOut()
        {
            // From 4 the value goes to 1; at 3 or below nothing changes.
            if (zoomSlider.Value > 3) zoomSlider.Value = zoomSlider.Value - 3;
        }

        void GrdMarkup1_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Only Ctrl+wheel zooms, one step per event whatever the delta's size. The mouse
            // anchor is recorded before the slider moves, and Handled stops the scroll viewer from
            // also scrolling.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                lastMousePositionOnTarget = Mouse.GetPosition(GrdMarkup1);

                if (e.Delta > 0)
                {
                    ZoomIn();
                }
                if (e.Delta < 0)
                {
                    ZoomOut();
                }
                e.Handled = true;
            }
        }

        void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            var slider = sender as Slider;

            // Before the slider is loaded, the layout is not ready, so the same call is replayed
            // once Loaded fires.
            if (!slider.IsLoaded)
            {
                slider.Loaded += (s, le) => { zoomSlider_ValueChanged(sender, e); };
                return;
            }

            // The centre is half of each viewport size plus 20; for a 780×580 viewport that gives
            // (400, 300), translated into GrdMarkup1 coordinates as the centre anchor.
            Point centerOfViewport = new Point((ScrMarkup.ViewportWidth + 20) / 2, (20 + ScrMarkup.ViewportHeight) / 2);
            lastCenterPositionOnTarget = ScrMarkup.TranslatePoint(centerOfViewport, GrdMarkup1);
        }

        void ScrMarkup_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only an extent change, such as a zoom, triggers re-anchoring; plain scrolling falls
            // through to the mirroring below.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                if (!lastMousePositionOnTarget.HasValue)
                {
                    if (lastCenterPositionOnTarget.HasValue)
                    {
                        var centerOfViewport = new Point((ScrMarkup.ViewportWidth + 20) / 2, (20 + ScrMarkup.ViewportHeight) / 2);
                        Point centerOfTargetNow = ScrMarkup.TranslatePoint(centerOfViewport, GrdMarkup1);

                        targetBefore = lastCenterPositionOnTarget;
                        targetNow = centerOfTargetNow;
                    }
                }
                else
                {
                    targetBefore = lastMousePositionOnTarget;
                    targetNow = Mouse.GetPosition(GrdMarkup1);

                    // The mouse anchor is used once, so a later slider or button zoom falls back
                    // to the centre anchor.
                    lastMousePositionOnTarget = null;
                }

                if (targetBefore.HasValue)
                {
                    // The scale between scroll extent and the grid's own size turns a shift in
                    // grid coordinates into scroll offset. With extent 2000 and ActualWidth 1000
                    // the multiplier is 2; an anchor that moved from x=300 to 250 raises the
                    // offset by (300 − 250) × 2 = 100.
                    double multiplierX = e.ExtentWidth / GrdMarkup1.ActualWidth;
                    double multiplierY = e.ExtentHeight / GrdMarkup1.ActualHeight;

                    double newHorizontalOffset = ScrMarkup.HorizontalOffset - ((targetNow.Value.X - targetBefore.Value.X) * multiplierX);
                    double newVerticalOffset = ScrMarkup.VerticalOffset - ((targetNow.Value.Y - targetBefore.Value.Y) * multiplierY);

                    // With a zero-sized grid and zero extent, 0/0 gives NaN; such results are
                    // dropped, and the return also skips the mirroring.
                    if (double.IsNaN(newHorizontalOffset) || double.IsNaN(newVerticalOffset))
                    {
                        return;
                    }

                    ScrMarkup.ScrollToHorizontalOffset(newHorizontalOffset);
                    ScrMarkup.ScrollToVerticalOffset(newVerticalOffset);
                }
            }
            // ScrImages follows ScrMarkup on every scroll change, so the two viewers stay aligned.
            ScrImages.ScrollToHorizontalOffset(ScrMarkup.HorizontalOffset);
            ScrImages.ScrollToVerticalOffset(ScrMarkup.VerticalOffset);
        }

        
    }
}
