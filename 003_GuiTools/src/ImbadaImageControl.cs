/*
 * Shows a bitmap scaled to fit the control, draws overlay objects on top of it, and runs
 * mouse-driven modes that draw, delete, select, move and edit those overlays, pick points or trace
 * an area. Each mouse event is mapped through the inverse of transformationMatrix into drawing
 * coordinates. Where image pixels are needed it is then mapped through scaleTrans.invScalePoint or
 * invScalePointF. The handler then acts according to the current mouseMode. Changes reach
 * registered callbacks, the OverlayObjEditedHandler event and a Refresh, and painting goes through
 * DrawGraphics. The overlay list is shared with a background point-selection thread and guarded by
 * overlayObjectListLock. Scaling only takes effect once Image is set, and GetPoints must be called
 * before clicks are collected as points.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using GuiTools.Menu;
using GuiTools.OverlayObjects;
using ImageProcessing;
using ElbeRen;
using Interfaces;

namespace GuiTools
{
    /// <summary>
    /// The control keeps its own copy of the image and a single interaction state in mouseMode.
    /// Public methods enter a state, the three mouse handlers advance it, and the private finish
    /// methods return it to Nothing.
    /// </summary>
    public class ImbadaImageControl : UserControl, IImbadaImageControl, IImageOwner
    {
        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern long BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        /// <summary>
        /// These cursors are static, so changing either one affects every instance.
        /// InteractiveEditObject applies the draw cursor when drawing starts and the select cursor
        /// for the delete, select, move and edit modes.
        /// </summary>
        public static Cursor CursorObjectDraw = Cursors.Cross;
        public static Cursor CursorObjectSelect = Cursors.Hand;

        [DllImport("gdi32.dll", EntryPoint = "CopyEnhMetaFile")]
        private static extern IntPtr CopyEnhMetaFile(IntPtr hemfSrc, string lpszFile);

        [DllImport("gdi32.dll", EntryPoint = "DeleteEnhMetaFile")]
        private static extern int DeleteEnhMetaFile(IntPtr hemf);

        private const displayModes displayMode = displayModes.fit;

        /// <summary>
        /// shortcut key for deleting an object
        /// </summary>
        private const Keys SHORTCUT_KEYS_DELETE_OBJECT = Keys.D;

        /// <summary>
        /// shortcut key for point drawing mode
        /// </summary>
        private const Keys SHORTCUT_KEYS_DRAW_POINT_OBJECT = Keys.C;
        /// <summary>
        /// Source rectangle in image pixels. The Image setter always resets it to the full image
        /// (0, 0, width, height). DisplayFit, OverImage and the image draw call all read it.
        /// </summary>
        private Rectangle cropArea;
        /// <summary>
        /// Displayed size of the image in control pixels, equal to cropArea times the fit scale.
        /// DisplayFit sets it, and it serves as the draw destination and as the height used for the
        /// flip translation.
        /// </summary>
        private double CropImageHeight;
        private double CropImageWidth;
        private bool displayImage = true;
        private string displayName;
        /// <summary>
        /// Red at alpha 100, so the filled area selection leaves the image visible underneath.
        /// </summary>
        private SolidBrush fillBrush;
        private bool flipUpDownOn;
        private Bitmap image;
        private PointF[] imagePoints;
        private NorrotraContextMenu imbadaControlContextMenu;
        private InteractiveOverlayEditCommands interactiveOverlayEditCommand;
        private Point lastSelectedPoint;
        private Bitmap mask;
        private bool mouseCoordinateDisplayOn = true;
        private Point mouseCurrentPoint;
        /// <summary>
        /// Called on every mouse move with the pixel under the cursor, or with an empty pixel when
        /// the cursor is outside the image.
        /// </summary>
        private List<MouseLocationCallback> mouseLocationCallbackList;
        /// <summary>
        /// Every mouse handler branches on this value. InteractiveEditObject, SelectRectangle and
        /// InteractiveStartSelectArea set it, and the finish methods reset it to Nothing.
        /// </summary>
        private MouseModes mouseMode;
        /// <summary>
        /// Clicks gathered while drawing an overlay object, stored in drawing coordinates: after
        /// ToRenderPoint but before any invScalePoint. The list is cleared when a command starts
        /// and when drawing finishes.
        /// </summary>
        private List<PointF> mouseSelectedPoints;
        private Cursor cursorPrevious;
        /// <summary>
        /// Default count used by init to size imagePoints. GetPoints overwrites both the count and
        /// the array.
        /// </summary>
        private int numberOfPointsToSelect = 4;
        private List<OverlayObjectEditedCallBack> overlayObjectEditedCallBacks;
        private readonly Object overlayObjectListLock = new Object();
        /// <summary>
        /// Object handed to InteractiveEditObject. It is previewed while drawing and added to the
        /// list once the object reports that drawing is finished.
        /// </summary>
        private OverlayObj overlayObjToBeDrawn;
        /// <summary>
        /// Object locked in by the first left click on a hit object in edit mode. The edit command
        /// resets it to null, and the finish and restart notifications pass it to callbacks.
        /// </summary>
        private OverlayObj overlayObjToBeEdited;
        /// <summary>
        /// True while a point of the edit target is lifted. It drives repainting on mouse move and
        /// the preview call in AddDataToGraphics.
        /// </summary>
        private bool overlayObjToBeEditingPoint;
        private bool overlayCirclesOn = true;
        private bool overlayOn = true;
        private bool pointAquirred;
        /// <summary>
        /// Index of the next slot in imagePoints. GetPoints resets it to zero, and both the click
        /// handler and the worker increment it.
        /// </summary>
        private int pointCounter;
        /// <summary>
        /// Set by GetPoints and SelectPoints. No shown code clears it, so point picking stays armed
        /// until pointAquirred becomes true.
        /// </summary>
        private bool pointSelect;
        private bool pointSelectionOn;
        private Thread pointSelectionThread;
        private ThreadStart pointSelectionThreadEntryPoint;
        private Point pointSelectMouseLocatoin;
        private PointsSelectedCallback pointsSelectedCallback;
        /// <summary>
        /// Holds only the last key pressed while the control has focus, and goes back to Keys.None
        /// on any key release. The mouse-down handler reads it for the shortcut modes.
        /// </summary>
        private Keys pressedKey;
        private MouseDownOverObjCallBack mouseDownOverObjCallBack;
        /// <summary>
        /// Filled from raw e.X and e.Y, so it is in control pixels and not in image coordinates.
        /// </summary>
        private Rectangle selectedRectangle = new Rectangle(0, 0, 0, 0);
        private OverlayObjTransform scaleTrans;
        private Cursor SelectCursor;
        /// <summary>
        /// Object being moved. The first left click in move mode sets it, and the second left click
        /// or a right click releases it.
        /// </summary>
        private OverlayObj selectedOverlayObj;
        private GraphicsPath selectionPath;
        private Point selectionPathPoint;
        private bool showMask;
        private String title = "Imbada Image";
        private bool titleOn = true;
        /// <summary>
        /// Maps drawing coordinates to control pixels when painting. ToRenderPoint applies its
        /// inverse to mouse positions. init sets it to the identity.
        /// </summary>
        private Matrix transformationMatrix;
        /// <summary>
        /// Only ShrinkBy sets this, and nothing in this class turns it off again.
        /// </summary>
        private bool shrinkOn = false;
        private float shrinkInPixel = 0;

        /// <summary>
        /// These styles make the control paint everything itself inside WM_PAINT into a back
        /// buffer, which keeps the frequent Refresh calls on mouse moves from flickering. init runs
        /// after InitializeComponent, so the designer size is already in place.
        /// </summary>
        public ImbadaImageControl()
        {
            CausesValidation = false;
            InitializeComponent();

            Paint += ImbadaImageControlPaint;
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);

            init();
        }

        #region public memebers

        public bool IsActive { get; set; }

        /// <summary>
        /// Setting this does not resize imagePoints. GetPoints replaces both the count and the
        /// array.
        /// </summary>
        public int NumberOfPointsToSelect
        {
            get { return numberOfPointsToSelect; }
            set { numberOfPointsToSelect = value; }
        }
        public bool FlipUpDownOn
        {
            get { return flipUpDownOn; }
            set { flipUpDownOn = value; }
        }
        /// <summary>
        /// Returns the live array, so later picks write into the same instance until GetPoints
        /// allocates a new one.
        /// </summary>
        public PointF[] ImagePoints
        {
            get { return imagePoints; }
        }
        public bool OverlayCirclesOn
        {
            get { return overlayCirclesOn; }
            set { overlayCirclesOn = value; }
        }
        public bool DisplayImage
        {
            get { return displayImage; }
            set { displayImage = value; }
        }
        public bool PointAquirred
        {
            get { return pointAquirred; }
        }
        public Point PointSelectMouseLocatoin
        {
            get { return pointSelectMouseLocatoin; }
        }
        /// <summary>
        /// The setter casts, so any IOverlayObjTransform that is not an OverlayObjTransform throws
        /// InvalidCastException.
        /// </summary>
        public IOverlayObjTransform ScaleTrans
        {
            get { return scaleTrans; }
            set { scaleTrans = (OverlayObjTransform)value; }
        }

        public bool OverlayOn
        {
            get { return overlayOn; }
            set { overlayOn = value; }
        }

        /// <summary>
        /// The getter never returns null, because it creates an empty list on demand. The setter
        /// swaps the reference without taking overlayObjectListLock.
        /// </summary>
        [Browsable(false)]
        public List<IOverlayObj> OverlayObjectList
        {
            get
            {
                if (overlayObjectList == null)
                {
                    overlayObjectList = new List<IOverlayObj>();
                }

                return overlayObjectList;
            }
            set { overlayObjectList = value; }
        }

        /// <summary>
        /// Empties the list under the lock without notifying any callback and without repainting.
        /// </summary>
        public void ClearOverlayList()
        {
            if (overlayObjectList != null)
            {
                lock (overlayObjectListLock)
                {
                    overlayObjectList.Clear();
                }
            }
        }

        /// <summary>
        /// Delegate equality decides duplicates, so the same method on the same target is
        /// registered only once.
        /// </summary>
        public void AddMouseLocationCallBack(MouseLocationCallback aMouseLocationCallback)
        {
            if (!mouseLocationCallbackList.Contains(aMouseLocationCallback))
            {
                mouseLocationCallbackList.Add(aMouseLocationCallback);
            }
        }

        public void RemoveMouseLocationCallBack(MouseLocationCallback aMouseLocationCallback)
        {
            mouseLocationCallbackList.Remove(aMouseLocationCallback);
        }

        /// <summary>
        /// Every callback in this list receives each object the control adds, deletes, selects,
        /// moves or edits, along with the command that caused it.
        /// </summary>
        public void AddOverlayObjectEditedCallBack(OverlayObjectEditedCallBack aOverlayObjectEditedCallBack)
        {
            if (!overlayObjectEditedCallBacks.Contains(aOverlayObjectEditedCallBack))
            {
                overlayObjectEditedCallBacks.Add(aOverlayObjectEditedCallBack);
            }
        }

        public Bitmap Image
        {
            get { return image; }
            set
            {
                // The new value is passed to ImageHelper.Clone while a lock on the caller's bitmap
                // is held. The control stores the result, and Dispose or the next assignment
                // releases it.
                Bitmap previousImage = image;
                if (value == null)
                {
                    image = null;
                }
                else
                {
                    lock (value)
                    {
                        image = ImageHelper.Clone(value, true);
                    }
                }
                // The copy of the image before is the control's own, so it is released here.
                if (previousImage != null)
                {
                    previousImage.Dispose();
                }

                // Only a non-null image resets cropArea and refits. Assigning null keeps the old
                // scale and does not repaint.
                if (image != null)
                {
                    cropArea = new Rectangle(0, 0, image.Width, image.Height);
                    UpdateScale();
                }
            }
        }

        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public string DisplayNameKey
        {
            get { return displayName; }
            set { displayName = value; }
        }

        /// <summary>
        /// Does nothing until an image is set. DisplayFit runs on the calling thread. The repaint
        /// is marshaled to the UI thread with Invoke when the caller is on another thread.
        /// </summary>
        public void UpdateScale()
        {
            if (image != null)
            {
                DisplayFit();

                if (InvokeRequired)
                {
                    var callback = new RefreshCallback(Refresh);
                    Invoke(callback);
                }
                else
                {
                    Refresh();
                }
            }
        }

        public InteractiveOverlayEditCommands InteractiveOverlayEditCommand
        {
            get { return interactiveOverlayEditCommand; }
        }

        /// <summary>
        /// Entry point for every interactive overlay command. It sets the mode and cursor, and from
        /// then on the mouse handlers do the work until a right click or StopCommands calls a
        /// finish method. For every command it stores the argument as the object to draw and clears
        /// the gathered clicks.
        /// </summary>
        public void InteractiveEditObject(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aCommand)
        {
            // null is accepted, and the delete shortcut passes null. A non-null object that is not
            // an OverlayObj throws InvalidCastException.
            overlayObjToBeDrawn = (OverlayObj)anOverlayObj;

            mouseSelectedPoints.Clear();

            interactiveOverlayEditCommand = aCommand;
            if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.draw)
            {
                mouseMode = MouseModes.DrawOverlayObject;
                Cursor = CursorObjectDraw;
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.delete)
            {
                // The delete, continuous-delete and select commands change mode only when a list
                // exists. They mark every object selectable, and InteractiveObjectSelectFinished
                // clears that flag again.
                if (overlayObjectList != null)
                {
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        overlayObj.IsSelectable = true;
                    }
                    mouseMode = MouseModes.DeleteOverlayObject;
                    Cursor = CursorObjectSelect;
                    Refresh();
                }
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.deleteContinously)
            {
                if (overlayObjectList != null)
                {
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        overlayObj.IsSelectable = true;
                    }
                    mouseMode = MouseModes.DeleteOverlayObjectContinous;
                    Cursor = CursorObjectSelect;
                    Refresh();
                }
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.select)
            {
                if (overlayObjectList != null)
                {
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        overlayObj.IsSelectable = true;
                    }
                    mouseMode = MouseModes.SelectOverlayObject;
                    Cursor = CursorObjectSelect;
                    Refresh();
                }
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.moveStart)
            {
                // Only movable objects become selectable, which matches the IsMoveable filter in
                // the move hit test.
                if (overlayObjectList != null)
                {
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        if (overlayObj.IsMoveable)
                        {
                            overlayObj.IsSelectable = true;
                        }
                    }
                    mouseMode = MouseModes.MoveOverlayObject;
                    Cursor = CursorObjectSelect;
                    Refresh();
                }
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.edit)
            {
                if (overlayObjectList != null)
                {
                    // With the target cleared, the next left click on any object picks it. Only
                    // objects with IsEditable get IsEditing, and InteractiveObjectEditFinished
                    // resets that flag on all objects.
                    overlayObjToBeEdited = null;
                    overlayObjToBeEditingPoint = false;
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        if (overlayObj.IsEditable)
                        {
                            overlayObj.IsEditing = true;
                        }
                    }
                    mouseMode = MouseModes.EditOverlayObject;
                    Cursor = CursorObjectSelect;
                    Refresh();
                }
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.refresh)
            {
                // Drops any active mode without clearing the selectable or editing flags, then
                // repaints.
                mouseMode = MouseModes.Nothing;
                Refresh();
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.StopCommands)
            {
                // Runs both finishers. Select and edit flags on all objects are cleared, and
                // callbacks get the current edit target, which may be null.
                InteractiveObjectSelectFinished();
                InteractiveObjectEditFinished();
            }
            else if (interactiveOverlayEditCommand == InteractiveOverlayEditCommands.RestartEdit)
            {
                // Re-enters edit mode and keeps the current target and the IsEditing flags, unlike
                // the edit command, which resets them.
                InteractiveObjectEditRestart();
            }
        }

        /// <summary>
        /// Unlike AddOverlayObject, this raises no edited callbacks. A null argument still creates
        /// the list but adds nothing.
        /// </summary>
        public void AddOverlayObjects(List<IOverlayObj> overlayObjs)
        {
            if (overlayObjectList == null)
            {
                overlayObjectList = new List<IOverlayObj>();
            }

            if (overlayObjs == null)
            {
                return;
            }

            lock (overlayObjectListLock)
            {
                overlayObjectList.AddRange(overlayObjs);
            }
        }

        public void AddOverlayObject(IOverlayObj anOverlayObj)
        {
            if (overlayObjectList == null)
            {
                overlayObjectList = new List<IOverlayObj>();
            }

            lock (overlayObjectListLock)
            {
                overlayObjectList.Add(anOverlayObj);
            }
            // Callbacks run after the lock is released and on the calling thread. That is the
            // worker thread when SelectAPointWorker adds a marker.
            InteractiveEditObjectEdited(anOverlayObj, InteractiveOverlayEditCommands.addedObject);
        }

        /// <summary>
        /// Removal raises no edited callback and does not repaint.
        /// </summary>
        public void RemoverOverlayObject(OverlayObj anOverlayObj)
        {
            if (overlayObjectList == null)
            {
                return;
            }

            lock (overlayObjectListLock)
            {
                if (overlayObjectList.Contains(anOverlayObj))
                {
                    overlayObjectList.Remove(anOverlayObj);
                }
            }
        }

        #endregion public memebers

        #region private memebers (GUI)

        /// <summary>
        /// UpdateScale has no effect here because no image is set yet. Mouse handlers are hooked
        /// last, so no event can see the callback lists or overlay list before they exist.
        /// </summary>
        private void init()
        {
            mouseLocationCallbackList = new List<MouseLocationCallback>();
            overlayObjectEditedCallBacks = new List<OverlayObjectEditedCallBack>();
            scaleTrans = new OverlayObjTransform();
            transformationMatrix = new Matrix();

            DoubleBuffered = true;
            mouseSelectedPoints = new List<PointF>();

            UpdateScale();
            SelectCursor = Cursors.Cross;
            overlayObjectList = new List<IOverlayObj>();
            // Sized from the default count of 4. GetPoints reallocates it.
            imagePoints = new PointF[numberOfPointsToSelect];
            Color aColor = Color.FromArgb(100, Color.Red);
            fillBrush = new SolidBrush(aColor);
            mouseMode = MouseModes.Nothing;
            SetupMenu();
            MouseDown += StandartImageControlMouseDown;
            MouseMove += StandartImageControlMouseMove;
            MouseUp += StandartImageControlMouseUp;
            MouseClick += ImbadaImageControlMouseClick;
        }

        private void SetupMenu()
        {
            imbadaControlContextMenu = CommenMenus.getStandartNorrotraContextMenu(this);
        }

        public NorrotraContextMenu ImbadaControlContextMenu
        {
            get { return imbadaControlContextMenu; }
            set { imbadaControlContextMenu = value; }
        }

        /// <summary>
        /// Opens the current image in a separate ImbadaImageForm together with a copy of the
        /// overlay list.
        /// </summary>
        private void TestToolStripMenuItemClick(object sender, EventArgs e)
        {
            OpenImageInNewForm(image, true);
        }

        /// <summary>
        /// Each histogram handler does nothing without an image. It passes null as the second
        /// factory argument and pins the y axis to start at zero.
        /// </summary>
        private void IntensityHistogramToolStripMenuItem1Click(object sender, EventArgs e)
        {
            if (image != null)
            {
                var histogram = new ImbadaPlotForm();
                histogram.PlotTitle = "Intensity";
                Histogram intensityHistogram = Histogram.IntensityHistogramFromBitmap(image, null);
                histogram.Plot = intensityHistogram.GetHistogramPlot();
                histogram.PlotSurface2D1.YAxis1.WorldMin = 0;
                histogram.RefreshAndShow();
            }
        }

        private void HueHistogramToolStripMenuItem1Click(object sender, EventArgs e)
        {
            if (image != null)
            {
                var histogram = new ImbadaPlotForm();
                histogram.PlotTitle = "Hue";

                Histogram hueHistogram = Histogram.HueHistogramFromBitmap(image, null);

                histogram.Plot = hueHistogram.GetHistogramPlot();
                histogram.PlotSurface2D1.YAxis1.WorldMin = 0;
                histogram.RefreshAndShow();
            }
        }

        private void SaturationHistogramToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (image != null)
            {
                var histogram = new ImbadaPlotForm();
                histogram.PlotTitle = "Saturation";
                Histogram saturationHistogram = Histogram.SatHistogramFromBitmap(image, null);
                histogram.Plot = saturationHistogram.GetHistogramPlot();
                histogram.PlotSurface2D1.YAxis1.WorldMin = 0;
                histogram.RefreshAndShow();
            }
        }

        /// <summary>
        /// Starts a two-click crop. After the second click, the points-selected callback hands both
        /// image points to CropImageAndOpenNew.
        /// </summary>
        private void GetCroppedImageToolStripMenuItemClick(object sender, EventArgs e)
        {
            GetSubImage();
        }

        private void SelectAreaToolStripMenuItemClick(object sender, EventArgs e)
        {
            InteractiveStartSelectArea();
        }

        /// <summary>
        /// Rebuilds transformationMatrix from the current CropImageHeight and CropImageWidth, so
        /// DisplayFit must compute those first. When neither flag is set, the matrix keeps its
        /// previous value.
        /// </summary>
        private void UpdateRenderTransFormation()
        {
            if (flipUpDownOn)
            {
                // Mirrors y and shifts it by the displayed height. With CropImageHeight 200, y = 0
                // maps to 200 and y = 200 maps to 0, so the image appears upside down inside the
                // same area.
                transformationMatrix = new Matrix(1, 0, 0, -1, 0, 0);
                transformationMatrix.Translate(0, (float)CropImageHeight, MatrixOrder.Append);
            }

            // This branch replaces the matrix, so when both flags are on only the shrink transform
            // remains.
            if (shrinkOn)
            {
                transformationMatrix = new Matrix();
                // Example: control 265 by 259, CropImageWidth 265, CropImageHeight 259,
                // shrinkInPixel 10. Then scaleX = 245/265 ≈ 0.925 and scaleY = 239/259 ≈ 0.923, so
                // size ≈ 0.923. Translate uses the default prepend order, so the offset is applied
                // before the scale and lands at about 9.2 control pixels.
                float scaleX = (float)((this.Width - 2*shrinkInPixel) / CropImageWidth);
                float scaleY = (float)((this.Height - 2*shrinkInPixel) / CropImageHeight);
                float size = Math.Min(scaleX, scaleY);
                transformationMatrix.Scale(size, size);
                transformationMatrix.Translate(shrinkInPixel, shrinkInPixel);
            }
        }

        /// <summary>
        /// The new margin takes effect at the next DisplayFit, for example through UpdateScale or a
        /// resize.
        /// </summary>
        public void ShrinkBy(float pixel)
        {
            shrinkOn = true;
            shrinkInPixel = pixel;
        }


        private void AddCircleObject(OverlayObjCircle anOverlayObjCircleRadius)
        {
            AddOverlayObject(anOverlayObjCircleRadius);
        }

        /// <summary>
        /// Only one callback is held, and a later call replaces it. It stays set after firing, so
        /// the next GetPoints delivers to it again.
        /// </summary>
        public void SetPointsSelectedCallback(PointsSelectedCallback aPointsSelectedCallback)
        {
            pointsSelectedCallback = aPointsSelectedCallback;
        }

        public void SetMouseDownOverObjCallBack(MouseDownOverObjCallBack aMouseDownOverObjCallBack)
        {
            this.mouseDownOverObjCallBack = aMouseDownOverObjCallBack;
        }

        /// <summary>
        /// Uniform fit scale. For a 265 by 259 control and a 530 by 259 image, xScale = 0.5 and
        /// yScale = 1, so Scale = 0.5 and the displayed size is 265 by 129.5. The aspect ratio is
        /// kept and the unused strip stays empty.
        /// </summary>
        private void DisplayFit()
        {
            double xScaleV = (double)Width / cropArea.Width;
            double yScaleV = (double)Height / cropArea.Height;

            scaleTrans.Scale = Math.Min(xScaleV, yScaleV);

            CropImageWidth = cropArea.Width * scaleTrans.Scale;
            CropImageHeight = cropArea.Height * scaleTrans.Scale;

            UpdateRenderTransFormation();
        }

        /// <summary>
        /// Draws in the order image, overlays, then the live preview of the current mode, so
        /// previews stay on top.
        /// </summary>
        private void AddDataToGraphics(Graphics aGraphic)
        {
            aGraphic.PageUnit = GraphicsUnit.Pixel;

            if (displayImage && image != null)
            {
                // Scales the cropArea-sized source into the displayed size. The source rectangle
                // starts half a pixel before the origin, so the first row and column are not
                // clipped at the edge.
                aGraphic.DrawImage(image, new RectangleF(0, 0, (float)CropImageWidth,
                                                            (float)CropImageHeight), new RectangleF(-0.5f, -0.5f,
                                                                                                    cropArea.Width,
                                                                                                    cropArea.Height),
                                   GraphicsUnit.Pixel);
            }

            // Both flags must be on for any overlay to be drawn. Each object's own OverlayOn is
            // checked as well.
            if ((overlayOn) && (overlayCirclesOn))
            {
                OverlayObjects(aGraphic);
            }

            switch (mouseMode)
            {
                case MouseModes.SelectArea:
                    // The path needs at least two points before it is stroked and filled. The
                    // rubber-band line runs from the last clicked point to the cursor once an
                    // anchor exists.
                    if (selectionPath.PointCount > 1)
                    {
                        aGraphic.DrawPath(new Pen(Color.Red), selectionPath);
                        aGraphic.FillPath(fillBrush, selectionPath);
                    }
                    if (!selectionPathPoint.IsEmpty)
                    {
                        aGraphic.DrawLine(new Pen(Color.LightSalmon), selectionPathPoint, mouseCurrentPoint);
                    }
                    break;
                case MouseModes.DrawOverlayObject:
                    // The object previews itself from the clicks so far plus the live cursor
                    // position.
                    overlayObjToBeDrawn.InteractiveDrawing(aGraphic, mouseSelectedPoints, mouseCurrentPoint);
                    break;
                case MouseModes.EditOverlayObject:
                    if (overlayObjToBeEditingPoint)
                    {
                        overlayObjToBeEdited.InteractiveEditing(aGraphic, mouseCurrentPoint, scaleTrans);
                    }
                    break;
            }
        }

        /// <summary>
        /// The lock is held for the whole drawing pass, so a worker-thread add waits until painting
        /// ends.
        /// </summary>
        private void OverlayObjects(Graphics anBackGroundImage)
        {
            if (overlayObjectList != null)
            {
                lock (overlayObjectListLock)
                {
                    foreach (OverlayObj overlayObj in overlayObjectList)
                    {
                        if (overlayObj.OverlayOn)
                        {
                            overlayObj.DrawObject(anBackGroundImage, scaleTrans);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms point picking. Each of the next n mouse downs, with any button, stores an image
        /// point and adds a red marker. The array goes to the points-selected callback after the
        /// last one. The markers stay in the overlay list.
        /// </summary>
        public void GetPoints(int n)
        {
            pointCounter = 0;
            numberOfPointsToSelect = n;
            pointSelect = true;
            pointAquirred = false;
            imagePoints = new PointF[numberOfPointsToSelect];
            // The current cursor is saved so that the mouse-down handler can restore it after the
            // last point.
            cursorPrevious = Cursor;
            Cursor = SelectCursor;
        }

        /// <summary>
        /// Enters rectangle mode. The next mouse down sets the corner, moves size the rectangle,
        /// and mouse up returns to Nothing.
        /// </summary>
        public void SelectRectangle()
        {
            mouseMode = MouseModes.SelectRectangle;
        }

        private void GetSubImage()
        {
            SetPointsSelectedCallback(CropImageAndOpenNew);
            GetPoints(2);
        }

        /// <summary>
        /// Only two orders are accepted: point 0 above and left of point 1, or below and right of
        /// it. The points (10,20) and (50,80), in either order, give the rectangle (10,20,40,60). A
        /// top-right and bottom-left pair, or any shared X or Y, returns without cropping.
        /// </summary>
        private void CropImageAndOpenNew(PointF[] cropPoints)
        {
            Point pointA;
            Point pointB;

            if ((cropPoints[0].Y < cropPoints[1].Y) && (cropPoints[0].X < cropPoints[1].X))
            {
                pointA = new Point((int)cropPoints[0].X, (int)cropPoints[0].Y);
                pointB = new Point((int)cropPoints[1].X, (int)cropPoints[1].Y);
            }
            else if ((cropPoints[0].Y > cropPoints[1].Y) && (cropPoints[0].X > cropPoints[1].X))
            {
                pointA = new Point((int)cropPoints[1].X, (int)cropPoints[1].Y);
                pointB = new Point((int)cropPoints[0].X, (int)cropPoints[0].Y);
            }
            else
            {
                return;
            }

            // The rectangle is in image pixels because the points were converted with
            // invScalePoint. Bitmap.Clone throws if the rectangle extends past the image, so the
            // rectangle is limited to the image first.
            var cropRectangle = Rectangle.Intersect(new Rectangle(pointA, new Size(pointB.X - pointA.X, pointB.Y - pointA.Y)),
                                                    new Rectangle(0, 0, image.Width, image.Height));
            if (cropRectangle.Width <= 0 || cropRectangle.Height <= 0)
            {
                return;
            }
            Bitmap cropedImage = image.Clone(cropRectangle, image.PixelFormat);
            OpenImageInNewForm(cropedImage, false);
        }

        /// <summary>
        /// Inverts the render matrix so a control-pixel position lands in the coordinates overlays
        /// are drawn in. With a flip and CropImageHeight 200, the point (30,50) becomes (30,150). A
        /// matrix that cannot be inverted leaves the point unchanged.
        /// </summary>
        private Point ToRenderPoint(Point location)
        {
            using (var inverse = transformationMatrix.Clone())
            {
                if (!inverse.IsInvertible)
                {
                    return location;
                }
                inverse.Invert();
                var points = new[] { new PointF(location.X, location.Y) };
                inverse.TransformPoints(points);
                return Point.Round(points[0]);
            }
        }

        /// <summary>
        /// Expects image-pixel coordinates. With cropArea at (0, 0, w, h), X must lie in [0, w) and
        /// Y in [0, h), which keeps the later GetPixel call in range.
        /// </summary>
        private bool OverImage(Point location)
        {
            return (cropArea.Contains(location.X, location.Y));
        }

        /// <summary>
        /// Returns the first object in list order whose hit test succeeds, or null. The list is
        /// walked without taking the lock.
        /// </summary>
        private OverlayObj OverOverlayObject(Point location)
        {
            PointF relativeLocation = scaleTrans.invScalePointF(location);
            OverlayObj retOverlayObj = null;
            foreach (OverlayObj overlayObj in OverlayObjectList)
            {
                if (overlayObj.IsOnOverlayObject(relativeLocation, scaleTrans))
                {
                    retOverlayObj = overlayObj;
                    break;
                }
            }

            return retOverlayObj;
        }

        /// <summary>
        /// The copied list holds the same object references, so edits to an object show in both
        /// windows, but adding or removing objects does not.
        /// </summary>
        private void OpenImageInNewForm(Bitmap anImage, bool withOverlay)
        {
            var imageForm = new ImbadaImageForm();

            imageForm.Image = anImage;
            if (withOverlay)
            {
                imageForm.OverlayObjectList = new List<IOverlayObj>(overlayObjectList);
            }
            imageForm.Show();
        }

        /// <summary>
        /// Callbacks run in registration order on the caller's thread.
        /// </summary>
        private void InteractiveEditObjectEdited(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aCommand)
        {
            if (overlayObjectEditedCallBacks != null)
            {
                foreach (OverlayObjectEditedCallBack overlayObjectEditedCallBack in overlayObjectEditedCallBacks)
                {
                    overlayObjectEditedCallBack(anOverlayObj, aCommand);
                }
            }
        }

        /// <summary>
        /// Appends the finished object to the list and leaves draw mode before notifying. Callbacks
        /// therefore see the object already in the list and the control idle.
        /// </summary>
        private void InteractiveObjectDrawingFinished()
        {
            mouseMode = MouseModes.Nothing;
            lock (overlayObjectListLock)
            {
                OverlayObjectList.Add(overlayObjToBeDrawn);
            }
            mouseSelectedPoints.Clear();
            Cursor = Cursors.Default;
            Refresh();
            InteractiveEditObjectEdited(overlayObjToBeDrawn, interactiveOverlayEditCommand);
        }

        /// <summary>
        /// Ends any select-type mode and clears IsSelectable on every object, including objects
        /// that were never made selectable.
        /// </summary>
        private void InteractiveObjectSelectFinished()
        {
            mouseMode = MouseModes.Nothing;
            lock (overlayObjectListLock)
            {
                foreach (OverlayObj overlayObj in overlayObjectList)
                {
                    overlayObj.IsSelectable = false;
                }
            }
            Cursor = Cursors.Default;
            Refresh();
        }

        /// <summary>
        /// Callbacks receive the edit target, which may be null when no object was clicked,
        /// together with the command that was last set.
        /// </summary>
        private void InteractiveObjectEditFinished()
        {
            mouseMode = MouseModes.Nothing;
            overlayObjToBeEditingPoint = false;
            lock (overlayObjectListLock)
            {
                foreach (OverlayObj overlayObj in overlayObjectList)
                {
                    overlayObj.IsEditing = false;
                }
            }
            Cursor = Cursors.Default;
            Refresh();
            InteractiveEditObjectEdited(overlayObjToBeEdited, interactiveOverlayEditCommand);
        }

        private void InteractiveObjectEditRestart()
        {
            mouseMode = MouseModes.EditOverlayObject;
            InteractiveEditObjectEdited(overlayObjToBeEdited, interactiveOverlayEditCommand);
        }

        /// <summary>
        /// Starts a fresh path with alternate fill and no anchor. Clicks in SelectArea mode then
        /// build segments.
        /// </summary>
        private void InteractiveStartSelectArea()
        {
            selectionPath = new GraphicsPath();
            selectionPath.FillMode = FillMode.Alternate;
            selectionPathPoint = Point.Empty;
            mouseMode = MouseModes.SelectArea;
        }

        /// <summary>
        /// Closing the figures joins the last point back to the first, so the final fill covers the
        /// traced polygon.
        /// </summary>
        private void InteractiveFinishSelectionArea()
        {
            mouseMode = MouseModes.Nothing;
            selectionPath.CloseAllFigures();
            Refresh();
        }

        /// <summary>
        /// Image goes through the setter, so the copy gets its own bitmap. The overlay list is a
        /// new list holding the same objects, and scaleTrans is cloned after the setter has fitted
        /// the new control.
        /// </summary>
        public ImbadaImageControl Clone()
        {
            var retImbadaImageControl = new ImbadaImageControl();
            retImbadaImageControl.Image = Image;
            retImbadaImageControl.OverlayObjectList = new List<IOverlayObj>(OverlayObjectList);
            retImbadaImageControl.IsActive = IsActive;
            retImbadaImageControl.scaleTrans = (OverlayObjTransform)scaleTrans.Clone();
            retImbadaImageControl.DisplayName = DisplayName;
            retImbadaImageControl.DisplayNameKey = DisplayNameKey;
            return retImbadaImageControl;
        }

        /// <summary>
        /// Bounds are in the parent's client coordinates, so intersecting them with
        /// parent.ClientRectangle keeps only the part of the child inside the parent.
        /// </summary>
        private static Rectangle GetVisibleRectangle(Control parent, Control child)
        {
            var visibleRegion = child.Bounds;
            visibleRegion.Intersect(parent.ClientRectangle);
            return visibleRegion;
        }

        private bool IsMouseOverControl(Control aParentControl)
        {
            if (GetVisibleRectangle(aParentControl, this).Contains(PointToClient(Cursor.Position)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Passes the location through scaleTrans.scalePoint, truncates it to int, and raises
        /// MouseClick with it. The same MouseClick subscribers as for a real click run.
        /// </summary>
        public void TriggerMouseClick(MouseEventArgs aMouseEvent)
        {
            var scaledLocation = scaleTrans.scalePoint(aMouseEvent.Location);
            var me = new MouseEventArgs(aMouseEvent.Button, aMouseEvent.Clicks, (int)scaledLocation.X, (int)scaledLocation.Y, aMouseEvent.Delta);
            OnMouseClick(me);
        }

        /// <summary>
        /// Arms point picking and starts the worker that waits for pointAquirred.
        /// </summary>
        private void SelectPoints(int n)
        {
            pointSelectionOn = true;
            pointSelect = true;

            SetupPointSelectionThread();
            StartPointSelectionThread();
        }

        private void SetupPointSelectionThread()
        {
            pointSelectionThreadEntryPoint = PointSelectionThread;
            pointSelectionThread = new Thread(pointSelectionThreadEntryPoint);
            pointSelectionThread.Name = "PointSelectionThread";
        }

        /// <summary>
        /// A Thread object cannot be started again once it has stopped, so a new one is built in
        /// that state.
        /// </summary>
        private void StartPointSelectionThread()
        {
            if (!pointSelectionThread.IsAlive)
            {
                if (pointSelectionThread.ThreadState == ThreadState.Stopped)
                {
                    SetupPointSelectionThread();
                }
                pointSelectionThread.Start();
            }
        }

        /// <summary>
        /// The loop flag is cleared before the abort, so the worker loops would also end on their
        /// own.
        /// </summary>
        private void StopPointSelectionThread()
        {
            if (pointSelectionThread.IsAlive)
            {
                pointSelectionOn = false;
                pointSelectionThread.Abort();
            }
        }

        private void PointSelectionThread()
        {
            while (pointSelectionOn)
            {
                SelectAPointWorker();
            }
        }

        /// <summary>
        /// Polls every 100 ms until a point has been acquired. It then records it with a 10-pixel
        /// marker, which is larger than the 2-pixel marker the click handler adds.
        /// </summary>
        private void SelectAPointWorker()
        {
            while (pointSelectionOn)
            {
                if (!PointAquirred)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // Clearing the flag first makes this the last pass of both loops, so one worker
                // run records one point.
                pointSelectionOn = false;
                lastSelectedPoint = PointSelectMouseLocatoin;
                var anOverlayObjCircle = new OverlayObjCircle();
                anOverlayObjCircle.CircleCenter = lastSelectedPoint;
                anOverlayObjCircle.CircleDiameter = 10;
                anOverlayObjCircle.ObjectPen = new Pen(Color.Red);
                AddCircleObject(anOverlayObjCircle);
                imagePoints[pointCounter] = lastSelectedPoint;
                pointCounter++;
            }
        }

        private void ImbadaImageControlPaint(object sender, PaintEventArgs e)
        {
            Graphics imbadaImageControlPaintGraphics = e.Graphics;
            DrawGraphics(imbadaImageControlPaintGraphics);
        }

        /// <summary>
        /// Paint and both metafile exports share this method, so exported drawings use the same
        /// transform and the same nearest-neighbour interpolation as the screen.
        /// </summary>
        private void DrawGraphics(Graphics graphic)
        {
            SuspendLayout();
            graphic.SmoothingMode = SmoothingMode.AntiAlias;
            graphic.Transform = transformationMatrix;

            graphic.InterpolationMode = InterpolationMode.NearestNeighbor;
            AddDataToGraphics(graphic);
            ResumeLayout(true);
        }

        #endregion private memebers (GUI)

        #region ImageControlMouseEvents

        /// <summary>
        /// Refits before the base raises Resize, so Resize subscribers already see the new scale.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            UpdateScale();
            base.OnResize(e);
        }

        /// <summary>
        /// Key events only arrive while the control has focus, so the shortcut keys work only on a
        /// focused control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            pressedKey = e.KeyCode;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            pressedKey = Keys.None;
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Raised after MouseDown and MouseUp. Hit testing uses drawing coordinates, but the
        /// callback receives the raw control-space location of the click.
        /// </summary>
        private void ImbadaImageControlMouseClick(object sender, MouseEventArgs e)
        {
            var imageCurrentLocation = e.Location;
            MouseButtons mouseButtons = e.Button;

            if (mouseDownOverObjCallBack != null)
            {
                if (mouseButtons == MouseButtons.Left)
                {
                    var aOverlayObj = OverOverlayObject(ToRenderPoint(imageCurrentLocation));
                    if (aOverlayObj != null)
                    {
                        mouseDownOverObjCallBack(imageCurrentLocation, aOverlayObj);
                    }
                }
            }
        }

        /// <summary>
        /// Works in a fixed order: context menu on right click, point picking, shortcut keys, then
        /// the current mode. A mode entered by a shortcut already handles the same click further
        /// down.
        /// </summary>
        private void StandartImageControlMouseDown(object sender, MouseEventArgs e)
        {
            MouseButtons mouseButtons = e.Button;
            if (imbadaControlContextMenu != null)
            {
                if (mouseButtons == MouseButtons.Right)
                {
                    imbadaControlContextMenu.Show(MousePosition);
                }
            }

            // Each branch below works in drawing coordinates. The rectangle branch is the
            // exception and reads raw e.X and e.Y.
            var imageCurrentLocation = ToRenderPoint(e.Location);

            if (pointSelect && !pointAquirred)
            {
                // Converted to image pixels before storing. For this reason CropImageAndOpenNew
                // can treat the points as bitmap coordinates.
                pointSelectMouseLocatoin = scaleTrans.invScalePoint(imageCurrentLocation);
                imagePoints[pointCounter] = pointSelectMouseLocatoin;
                pointCounter++;
                var anOverlayObjCircle = new OverlayObjCircle();
                anOverlayObjCircle.CircleCenter = pointSelectMouseLocatoin;
                anOverlayObjCircle.CircleDiameter = 2;
                anOverlayObjCircle.ObjectPen = new Pen(Color.Red);
                AddCircleObject(anOverlayObjCircle);
                // After the last point, picking stops because pointAquirred blocks further clicks.
                // The old cursor comes back and the callback gets the filled array.
                if (pointCounter >= numberOfPointsToSelect)
                {
                    pointAquirred = true;
                    Cursor = cursorPrevious;
                    if (pointsSelectedCallback != null)
                    {
                        pointsSelectedCallback.Invoke(imagePoints);
                    }
                }
                Refresh();
            }

            // The shortcuts act only when idle and while the key is held during the click. With C
            // held, the new point object immediately gets this click as its first point. With D
            // held, this click already deletes the object under the cursor.
            if (mouseMode == MouseModes.Nothing)
            {
                switch (pressedKey)
                {
                    case SHORTCUT_KEYS_DRAW_POINT_OBJECT:
                        var overlayObjPoint = new OverlayObjPoint();
                        InteractiveEditObject(overlayObjPoint, InteractiveOverlayEditCommands.draw);
                        break;

                    case SHORTCUT_KEYS_DELETE_OBJECT:
                        InteractiveEditObject(null, InteractiveOverlayEditCommands.delete);
                        break;
                }
            }

            switch (mouseMode)
            {
                case MouseModes.SelectRectangle:
                    selectedRectangle.X = e.X;
                    selectedRectangle.Y = e.Y;
                    break;

                // The first left click sets the anchor, and each further click adds a segment from
                // the previous point. Shift with a click adds the last segment, closes the path
                // and leaves the mode.
                case MouseModes.SelectArea:

                    if (mouseButtons == MouseButtons.Left)
                    {
                        if (selectionPathPoint.IsEmpty)
                        {
                            selectionPathPoint = imageCurrentLocation;
                        }
                        else
                        {
                            selectionPath.AddLine(selectionPathPoint, imageCurrentLocation);
                            selectionPathPoint = imageCurrentLocation;
                        }
                        if ((ModifierKeys & Keys.Shift) == Keys.Shift)
                        {
                            InteractiveFinishSelectionArea();
                        }
                    }
                    break;

                case MouseModes.DrawOverlayObject:
                    if (mouseButtons == MouseButtons.Left)
                    {
                        mouseSelectedPoints.Add(imageCurrentLocation);
                        // The object decides from its own gathered points when it is complete.
                        // scaleTrans is passed so the object can interpret the control-based
                        // clicks.
                        if (overlayObjToBeDrawn.IsInteractiveDrawingFinished(mouseSelectedPoints, scaleTrans))
                        {
                            InteractiveObjectDrawingFinished();
                        }
                    }
                    break;

                case MouseModes.EditOverlayObject:
                    switch (mouseButtons)
                    {
                        case MouseButtons.Left:

                            // A second click while a ClickToLiftAndClickToDrop point is lifted
                            // drops it. Drag-and-drop objects finish on mouse up instead.
                            if (overlayObjToBeEditingPoint && overlayObjToBeEdited != null)
                            {
                                switch (overlayObjToBeEdited.EditingType)
                                {
                                    case OverlayObj.EditingTypes.StandardDragAndDrop:
                                        //all is done in stadard mouse move and mouse up
                                        break;

                                    case OverlayObj.EditingTypes.ClickToLiftAndClickToDrop:
                                        overlayObjToBeEdited.InteractiveEditingFinished(scaleTrans);
                                        overlayObjToBeEditingPoint = false;

                                        FireOverlayObjEditedHandler(new OverlayObjEvent
                                                                        {
                                                                            TheOverlayObj = overlayObjToBeEdited
                                                                        });
                                        break;
                                }
                            }
                            else
                            {
                                // Every hit object is visited. The first hit picks the target when
                                // none is set, and the lifted flag is set only if the target
                                // itself was hit.
                                PointF imagePointF = scaleTrans.invScalePointF(imageCurrentLocation);

                                foreach (OverlayObj overlayObj in OverlayObjectList)
                                {
                                    if (overlayObj.IsOnOverlayObject(imagePointF, scaleTrans))
                                    {
                                        if (overlayObjToBeEdited == null)
                                        {
                                            overlayObjToBeEdited = overlayObj;
                                        }

                                        if (overlayObjToBeEdited == overlayObj)
                                        {
                                            overlayObjToBeEditingPoint = true;
                                        }
                                    }
                                }
                            }

                            break;

                        // A right click ends editing and notifies callbacks with the target.
                        case MouseButtons.Right:
                            InteractiveObjectEditFinished();
                            break;
                    }
                    break;

                // Only the first deletable object under the cursor is removed per click. A right
                // click leaves the mode.
                case MouseModes.DeleteOverlayObjectContinous:
                case MouseModes.DeleteOverlayObject:
                    if (mouseButtons == MouseButtons.Left)
                    {
                        OverlayObj aOverlayObj = null;
                        lock (overlayObjectListLock)
                        {
                            var imagePointF = scaleTrans.invScalePointF(imageCurrentLocation);

                            foreach (OverlayObj overlayObj in OverlayObjectList)
                            {
                                if (overlayObj.IsDeletable)
                                {
                                    if (overlayObj.IsOnOverlayObject(imagePointF, scaleTrans))
                                    {
                                        aOverlayObj = overlayObj;
                                        // The loop breaks right after Remove, so the enumerator is
                                        // never advanced over the modified list, which would
                                        // throw.
                                        overlayObjectList.Remove(aOverlayObj);
                                        break;
                                    }
                                }
                            }
                        }
                        if (aOverlayObj != null)
                        {
                            // UpdateScale refits and repaints so the deleted object disappears.
                            // Callbacks then get the removed object and the active delete command.
                            UpdateScale();
                            InteractiveEditObjectEdited(aOverlayObj, interactiveOverlayEditCommand);
                        }
                    }
                    else if (mouseButtons == MouseButtons.Right)
                    {
                        InteractiveObjectSelectFinished();
                    }
                    break;

                // Selection only reports the first object hit to callbacks. The mode stays active
                // until a right click.
                case MouseModes.SelectOverlayObject:
                    if (mouseButtons == MouseButtons.Left)
                    {
                        OverlayObj aOverlayObj = null;
                        var imagePointF = scaleTrans.invScalePointF(imageCurrentLocation);

                        lock (overlayObjectListLock)
                        {
                            foreach (OverlayObj overlayObj in OverlayObjectList)
                            {
                                if (overlayObj.IsOnOverlayObject(imagePointF, scaleTrans))
                                {
                                    aOverlayObj = overlayObj;
                                    break;
                                }
                            }
                        }
                        if (aOverlayObj != null)
                        {
                            InteractiveEditObjectEdited(aOverlayObj, interactiveOverlayEditCommand);
                        }
                    }
                    else if (mouseButtons == MouseButtons.Right)
                    {
                        InteractiveObjectSelectFinished();
                    }

                    break;
                // Moving is two clicks. The first left click grabs a movable object and reports
                // moveStart, mouse moves set its Location, and the second left click reports
                // moveEnd and releases it.
                case MouseModes.MoveOverlayObject:
                    if (mouseButtons == MouseButtons.Left)
                    {
                        if (selectedOverlayObj == null)
                        {
                            interactiveOverlayEditCommand = InteractiveOverlayEditCommands.moveStart;

                            var imagePointF = scaleTrans.invScalePointF(imageCurrentLocation);

                            lock (overlayObjectListLock)
                            {
                                foreach (OverlayObj overlayObj in OverlayObjectList)
                                {
                                    if (overlayObj.IsMoveable)
                                    {
                                        if (overlayObj.IsOnOverlayObject(imagePointF, scaleTrans))
                                        {
                                            selectedOverlayObj = overlayObj;
                                            break;
                                        }
                                    }
                                }
                            }

                            if (selectedOverlayObj != null)
                            {
                                InteractiveEditObjectEdited(selectedOverlayObj, interactiveOverlayEditCommand);
                            }
                        }

                        else
                        {
                            interactiveOverlayEditCommand = InteractiveOverlayEditCommands.moveEnd;
                            InteractiveEditObjectEdited(selectedOverlayObj, interactiveOverlayEditCommand);
                            selectedOverlayObj = null;
                        }
                    }
                    else if (mouseButtons == MouseButtons.Right)
                    {
                        selectedOverlayObj = null;
                        InteractiveObjectSelectFinished();
                    }

                    break;
            }
        }

        /// <summary>
        /// Coordinate reporting runs on every move in every mode. Any exception from it, such as a
        /// GetPixel failure, is written to the console, so the mode handling below still runs.
        /// </summary>
        private void StandartImageControlMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (mouseCoordinateDisplayOn)
                {
                    if (mouseLocationCallbackList != null)
                    {
                        // Two-step mapping: the inverse render matrix gives drawing coordinates,
                        // and invScalePoint gives image pixels that can be compared with cropArea.
                        var imageCurrentLocation = scaleTrans.invScalePoint(ToRenderPoint(e.Location));

                        if ((image != null) && OverImage(imageCurrentLocation))
                        {
                            var pixel = new Pixel(imageCurrentLocation,
                                                    image.GetPixel(imageCurrentLocation.X, imageCurrentLocation.Y));

                            foreach (MouseLocationCallback mouseLocationCallback in mouseLocationCallbackList)
                            {
                                mouseLocationCallback(this, pixel);
                            }
                        }
                        else
                        {
                            foreach (MouseLocationCallback mouseLocationCallback in mouseLocationCallbackList)
                            {
                                mouseLocationCallback(this, Pixel.getEmptyPixel());
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Console.WriteLine(err.ToString());
            }

            switch (mouseMode)
            {
                case MouseModes.SelectRectangle:
                    // The width and height become negative when the mouse is dragged up or left of
                    // the start corner.
                    selectedRectangle.Width = e.X - selectedRectangle.X;
                    selectedRectangle.Height = e.Y - selectedRectangle.Y;
                    break;

                case MouseModes.SelectArea:
                    mouseCurrentPoint = ToRenderPoint(e.Location);
                    Refresh();
                    break;

                case MouseModes.DrawOverlayObject:
                    mouseCurrentPoint = ToRenderPoint(e.Location);
                    Refresh();
                    break;

                case MouseModes.MoveOverlayObject:
                    if (selectedOverlayObj != null)
                    {
                        // The object follows the cursor in image coordinates while it is grabbed,
                        // and the display repaints on each move.
                        selectedOverlayObj.Location = scaleTrans.invScalePointF(ToRenderPoint(e.Location));
                        Refresh();
                    }
                    break;
                case MouseModes.EditOverlayObject:
                    mouseCurrentPoint = ToRenderPoint(e.Location);
                    if (overlayObjToBeEditingPoint)
                    {
                        Refresh();
                    }
                    break;
                // Holding the left button while moving deletes the first object under the cursor
                // on each move event. As in click deletion, objects not marked deletable are
                // skipped.
                case MouseModes.DeleteOverlayObjectContinous:

                    if (e.Button == MouseButtons.Left)
                    {
                        var imagePointF = scaleTrans.invScalePointF(ToRenderPoint(e.Location));
                        OverlayObj aOverlayObj = null;
                        lock (overlayObjectListLock)
                        {
                            foreach (OverlayObj overlayObj in OverlayObjectList)
                            {
                                if (overlayObj.IsDeletable && overlayObj.IsOnOverlayObject(imagePointF, scaleTrans))
                                {
                                    aOverlayObj = overlayObj;
                                    overlayObjectList.Remove(aOverlayObj);
                                    break;
                                }
                            }
                        }

                        if (aOverlayObj != null)
                        {
                            UpdateScale();
                            InteractiveEditObjectEdited(aOverlayObj,
                                                        InteractiveOverlayEditCommands.deleteContinously);
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Mouse up ends rectangle selection. In edit mode it finishes drag-and-drop objects and
        /// raises OverlayObjEditedHandler whenever a target exists, whether or not a point was
        /// lifted.
        /// </summary>
        private void StandartImageControlMouseUp(object sender, MouseEventArgs e)
        {
            switch (mouseMode)
            {
                case MouseModes.SelectRectangle:
                    mouseMode = MouseModes.Nothing;
                    break;

                case MouseModes.EditOverlayObject:
                    if (overlayObjToBeEdited != null)
                    {
                        switch (overlayObjToBeEdited.EditingType)
                        {
                            case OverlayObj.EditingTypes.StandardDragAndDrop:
                                overlayObjToBeEdited.InteractiveEditingFinished(scaleTrans);
                                overlayObjToBeEditingPoint = false;

                                FireOverlayObjEditedHandler(new OverlayObjEvent { TheOverlayObj = overlayObjToBeEdited });
                                break;

                            default:
                                break;
                        }
                    }
                    break;
            }
        }

        #endregion ImageControlMouseEvents

        #region Save and Retrun Image as Imgae

        /// <summary>
        /// Renders the control as it currently appears, including its overlays, into a new bitmap
        /// sized to the control.
        /// </summary>
        public Bitmap ControlToImage()
        {
            Graphics graphics = null;
            graphics = CreateGraphics();
            graphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
            graphics.SmoothingMode = SmoothingMode.HighQuality;

            Bitmap bitmap;
            // Graphics cannot draw into indexed pixel formats, so these formats, and the case
            // without an image, fall back to 24-bit RGB.
            if (image == null || image.PixelFormat == PixelFormat.Format8bppIndexed
                || image.PixelFormat == PixelFormat.Format1bppIndexed
                || image.PixelFormat == PixelFormat.Format4bppIndexed)
            {
                bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb);
            }
            else
            {
                bitmap = new Bitmap(Width, Height, image.PixelFormat);
            }
            DrawToBitmap(bitmap, new Rectangle(0, 0, Width, Height));
            return bitmap;
        }

        /// <summary>
        /// Records one DrawGraphics pass into an EMF file. The control's device context serves as
        /// the reference for resolution.
        /// </summary>
        public void SaveDrawingToMetafile(string aFileName, ImageFormat aImageFormat)
        {
            using (Graphics controlGraphics = CreateGraphics())
            {
                using (var metafile = new Metafile(aFileName, controlGraphics.GetHdc()))
                {
                    using (var g = Graphics.FromImage(metafile))
                    {
                        DrawGraphics(g);
                    }
                }
            }
        }

        /// <summary>
        /// The metafile is disposed after saving, and SaveMetaFileToEmf has already released its
        /// handle by then.
        /// </summary>
        public void SaveToMetafile(string aFileName)
        {
            using (Metafile metafile = GetMetafile())
            {
                SaveMetaFileToEmf(aFileName, metafile);
            }
        }

        public static void SaveMetaFileToEmf(string aFileName, Metafile aMetafile)
        {
            try
            {
                var henhmetafile = aMetafile.GetHenhmetafile(); // invalidates aMetafile

                // Passing a file name makes CopyEnhMetaFile write the copy to disk. Both the
                // returned handle and the source handle are then freed with DeleteEnhMetaFile.
                var copyHandle = CopyEnhMetaFile(henhmetafile, aFileName);

                DeleteEnhMetaFile(copyHandle);
                DeleteEnhMetaFile(henhmetafile);
            }
            catch (Exception exception)
            {
                // Failures are reported through MessageHandler instead of being thrown to the
                // caller.
                MessageHandler.Instance.ExceptionOccured("Saving Metafile image to file: " + aFileName, exception);
            }
        }

        /// <summary>
        /// Records the drawing into an in-memory metafile. The method returns null if creation
        /// fails, after reporting the error.
        /// </summary>
        public Metafile GetMetafile()
        {
            Metafile metafile = null;
            try
            {
                using (Graphics controlGraphics = CreateGraphics())
                {
                    using (var aMemoryStream = new System.IO.MemoryStream())
                    {
                        metafile = new Metafile(aMemoryStream, controlGraphics.GetHdc());
                        using (var g = Graphics.FromImage(metafile))
                        {
                            DrawGraphics(g);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                MessageHandler.Instance.ExceptionOccured("Creating Metafile from control", err);
            }

            return metafile;
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Also disposes the control's own image copy, which the Image setter created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing && image != null)
            {
                image.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion Dispose

        #region Component Designer generated code

        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // ImbadaImageControl
            // 
            BackColor = SystemColors.Control;
            Name = "ImbadaImageControl";
            Size = new Size(265, 259);
            ResumeLayout(false);
        }

        #endregion Component Designer generated code

        #region Delegates

        public delegate void OverlayObjectHandler(object sender, OverlayObjEvent e);

        private delegate void RefreshCallback();

        #endregion Delegates

        #region Memebers

        private enum displayModes
        {
            fit,
            scale
        }

        /// <summary>
        /// Interaction states read by the three mouse handlers and by AddDataToGraphics. Nothing is
        /// the idle state, in which shortcut keys are read.
        /// </summary>
        private enum MouseModes
        {
            Nothing,
            SelectRectangle,
            Tracking,
            SelectArea,
            DrawOverlayObject,
            DeleteOverlayObject,
            DeleteOverlayObjectContinous,
            SelectOverlayObject,
            MoveOverlayObject,
            EditOverlayObject
        } ;

        /// <summary>
        /// Shared between the UI thread and the point-selection worker. Every Add, Remove and Clear
        /// on it in this class happens under overlayObjectListLock, as does drawing.
        /// </summary>
        private List<IOverlayObj> overlayObjectList = new List<IOverlayObj>();

        private IContainer components;

        #endregion Memebers

        #region EventHandling

        /// <summary>
        /// Raised when an overlay object has been edited interactively.
        /// </summary>
        public event OverlayObjectHandler OverlayObjEditedHandler;

        /// <summary>
        /// Fires the OverlayObj event.
        /// </summary>
        private void FireOverlayObjEditedHandler(OverlayObjEvent e)
        {
            // Copying to a local keeps the null check and the call on the same delegate, even if a
            // handler unsubscribes on another thread in between.
            OverlayObjectHandler delegateObj = OverlayObjEditedHandler;
            if (delegateObj != null)
            {
                delegateObj(this, e);
            }
        }

        /// <summary>
        /// Event data carrying the edited overlay object.
        /// </summary>
        public class OverlayObjEvent : EventArgs
        {
            /// <summary>
            /// The object being edited, set by the mouse handlers when a drag-and-drop or
            /// click-to-drop edit finishes.
            /// </summary>
            public OverlayObj TheOverlayObj;
        }

        #endregion EventHandling
    }
}
