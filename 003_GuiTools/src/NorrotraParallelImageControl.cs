/*
 * Shows a zoomed window onto the image of a parent ImbadaImageControl, as one of several sibling
 * panes listed by an ImbadaParallelImagesControl. The inner image control is sized to the image
 * times zoomFactor and shifted by a negative Location inside panelMain so that a chosen image
 * point sits at the panel centre. A translucent blue rectangle drawn on the parent marks the part
 * shown. Positions travel between siblings in shared coordinates: the optional AffineTransform2D
 * maps this pane's pixels forward into them and back by its inverse, and with a null transform the
 * two are the same. A middle click or an arrow key on the parent or the zoomed image computes a
 * shared point and recentres every listed pane. The IImbadaImageControl members forward to the
 * inner control.
 */
using System;
using System.Windows.Forms;
using Interfaces;

using ElbeRen.Geometry;
using System.Drawing;

using GuiTools.OverlayObjects;
using System.Collections.Generic;


namespace GuiTools
{
    public class NorrotraParallelImageControl : UserControl, IImbadaImageControl, IImageOwner
    {
        #region Definitions

        /// <summary>
        /// Names given to the pointer circle and the zoom area rectangle overlays.
        /// </summary>
        public const string OverlayNamePointer = "ParallelImagePointer";
        public const string OverlayNameZoomAreaIndicator = "zoomAreaIndicator";

        private enum RoiMovements
        {
            Right, Left, Up, Down
        };

        /// <summary>
        /// One pen shared by the pointer circles of all instances.
        /// </summary>
        private static readonly Pen CirclePen = new Pen(Color.White)
            {
                Width = 2
            };
        
        private const Keys KEY_RIGHT = Keys.Right;
        private const Keys KEY_LEFT = Keys.Left;
        private const Keys KEY_UP = Keys.Up;
        private const Keys KEY_DOWN = Keys.Down;

        #endregion

        #region Fields

        private ImbadaImageControl theNorrotraImageControl;
        /// <summary>
        /// White circle of diameter 4 that ShowMouseLocation places on the zoomed image; it cannot
        /// be selected, moved, edited or deleted.
        /// </summary>
        private readonly OverlayObjCircle overlayObjPointer = new OverlayObjCircle
        {
            CircleDiameter = 4,
            ObjectPen = CirclePen,
            OverlayOn = true,
            Name = OverlayNamePointer,
            IsDeletable = false,
            IsEditable = false,
            IsSelectable = false,
            IsMoveable = false,
            NeverShowMarker = true
        };

        /// <summary>
        /// Rectangle that is added to the parent image control, not to the zoomed one; its size
        /// comes from the panel size and zoomFactor, and it is non-interactive too.
        /// </summary>
        private readonly OverlayObjRectangle zoomAreaIndicator = new OverlayObjRectangle
        {
            ObjectPen = new Pen(Color.FromArgb(100, 0, 0, 255)),
            Name = OverlayNameZoomAreaIndicator,
            IsDeletable = false,
            IsEditable = false,
            IsSelectable = false,
            IsMoveable = false,
            NeverShowMarker = true
        };

        /// <summary>
        /// Supplies zoomFactor, the sibling list and the mouse-location callback; only the
        /// three-argument constructor sets it.
        /// </summary>
        private ImbadaParallelImagesControl theParentControl;

        /// <summary>
        /// Half the panel size in screen pixels; divided by zoomFactor it gives half the visible
        /// area in image pixels.
        /// </summary>
        private Vector2D mainPanelCenter;
        /// <summary>
        /// Maps this pane's pixels to shared coordinates; null means no mapping.
        /// </summary>
        private AffineTransform2D theTransform2D;
        internal ImbadaImageControl theParentNorrotraImageControl;        
        
        private bool mouseInControl;

        private System.ComponentModel.IContainer components;
        private GroupBox groupBox;
        private Panel panelMain;

        #endregion
        
        /// <summary>
        /// Leaves the parent controls and the transform unset, so members that reach
        /// theParentControl or the parent image control need the three-argument constructor.
        /// </summary>
        public NorrotraParallelImageControl()
        {            
            InitializeComponent();
            InitCustomComponents();
        }

        /// <summary>
        /// The parent fields are assigned before InitCustomComponents because it reads the parent
        /// image control's context menu.
        /// </summary>
        public NorrotraParallelImageControl(ImbadaImageControl anNorrotraImageControl, AffineTransform2D aTransform2D, ImbadaParallelImagesControl aParentControl)
        {           
            theParentControl = aParentControl;
            theTransform2D = aTransform2D;
            
            theParentNorrotraImageControl = anNorrotraImageControl;
            // The key and middle-click handlers go on the parent image as well as on the zoomed
            // copy; Dispose removes the parent ones.
            theParentNorrotraImageControl.PreviewKeyDown += ParallelImageControlPreviewKeyDown;
            theParentNorrotraImageControl.MouseClick += ParentNorrotraImageControlMouseClick;
            
            InitializeComponent();
            InitCustomComponents();

                        
            // The zoomed copy gets the parent's Image object and is given the parent's overlay
            // objects.
            theNorrotraImageControl.Image = anNorrotraImageControl.Image;
            theNorrotraImageControl.AddOverlayObjects(anNorrotraImageControl.OverlayObjectList);
            // Example: an 800 by 600 image at zoomFactor 2 gives a 1600 by 1200 inner control.
            theNorrotraImageControl.Size = new Size(
                (int)(theNorrotraImageControl.Image.Width * theParentControl.zoomFactor),
                (int)(theNorrotraImageControl.Image.Height * theParentControl.zoomFactor));
            // The indicator starts at the image origin and covers the panel size divided by zoom,
            // for example 115 by 108.5 image pixels for a 230 by 217 panel at zoom 2.
            zoomAreaIndicator.TheRectangle = new RectangleF(0, 0, (float)(panelMain.Width / theParentControl.zoomFactor), (float)(panelMain.Height / theParentControl.zoomFactor));                   
            
            theNorrotraImageControl.AddMouseLocationCallBack(theParentControl.ShowSourceMouseLocationInControls);
            
            if (!string.IsNullOrEmpty(anNorrotraImageControl.DisplayName))
            {
                groupBox.Text = anNorrotraImageControl.DisplayName;
            }

            // mainPanelCenter divided by zoom is half the visible area, so centring there puts the
            // view's top-left at the shared origin, before the inverse transform and clamping.
            SetNewCenterPointMousePos(mainPanelCenter/theParentControl.zoomFactor);
        }
        

        #region Methods

        /// <summary>
        /// The inner control is not docked so that its Location can be set freely to scroll it
        /// within panelMain.
        /// </summary>
        private void InitCustomComponents()
        {
            this.SuspendLayout();

            theNorrotraImageControl = new ImbadaImageControl();
            theNorrotraImageControl.Dock = DockStyle.None;

            // The zoomed control drops its context menu when the parent has none.
            // theParentNorrotraImageControl is set before this call only by the three-argument
            // constructor.
            if (theParentNorrotraImageControl != null && theParentNorrotraImageControl.ImbadaControlContextMenu == null)
            {
                theNorrotraImageControl.ImbadaControlContextMenu = null;
            }

            // The same handlers as on the parent image, so clicks and keys on either surface drive
            // the siblings.
            theNorrotraImageControl.PreviewKeyDown += ParallelImageControlPreviewKeyDown;
            theNorrotraImageControl.MouseClick += ParentNorrotraImageControlMouseClick;

            panelMain.Controls.Add(theNorrotraImageControl);

            this.ResumeLayout(false);
            this.PerformLayout();

            // Read after layout resumes, so it reflects panelMain's size at this point; ZoomReset
            // computes it again.
            mainPanelCenter = new Vector2D(panelMain.Width*0.5f, panelMain.Height*0.5f);
        }
        
        #region Properties

        public ImbadaImageControl TheNorrotraImageControl
        {
            get
            {
                return theNorrotraImageControl;
            }
        }

        public AffineTransform2D TheTransform2D
        {
            get
            {
                return theTransform2D;
            }
            set
            {
                theTransform2D = value;
            }
        }

        #endregion
        
        /// <summary>
        /// Returns the child's bounds clipped to the parent's client area, in the parent's client
        /// coordinates because Bounds is relative to the parent; the result is empty when the two
        /// do not overlap.
        /// </summary>
        private static Rectangle GetVisibleRectangle(Control parent, Control child)
        {
            Rectangle childBounds = child.Bounds;
            childBounds.Intersect(parent.ClientRectangle);
            return childBounds;
        }

        /// <summary>
        /// aPixel is in shared coordinates and is mapped into this pane with the inverse transform.
        /// </summary>
        public void ShowMouseLocation(Vector2D aPixel)
        {
            // While the cursor is over the visible zoomed image, the pointer circle is taken off
            // and nothing more is drawn.
            if (GetVisibleRectangle(panelMain, theNorrotraImageControl).Contains(
                PointToClient(System.Windows.Forms.Cursor.Position)))
            {
                if (theNorrotraImageControl.OverlayObjectList.Contains(overlayObjPointer))
                {
                    theNorrotraImageControl.OverlayObjectList.Remove(overlayObjPointer);
                    theNorrotraImageControl.UpdateScale();
                }

                return;
            }

            if(TheTransform2D == null)
            {
                overlayObjPointer.CircleCenter = (PointF)aPixel;
            }
            else
            {
                overlayObjPointer.CircleCenter = (PointF)TheTransform2D.InverseTransformation(aPixel);
            }
                        
            // The circle is added only once and then just moved, so repeated calls do not stack
            // copies.
            if (theNorrotraImageControl.OverlayObjectList != null && 
                !theNorrotraImageControl.OverlayObjectList.Contains(overlayObjPointer))
            {
                theNorrotraImageControl.AddOverlayObject(overlayObjPointer);
            }

            theNorrotraImageControl.UpdateScale();
        }

        /// <summary>
        /// Takes shared coordinates; the inverse transform turns them into this pane's image pixels
        /// before centring.
        /// </summary>
        public void SetNewCenterPointMousePos(Vector2D aMousePos)
        {
            Vector2D newPos;

            if (TheTransform2D == null)
            {
                newPos = aMousePos;
            }
            else
            {
                //transform the center point to the point where we will move the actual image                
                newPos = TheTransform2D.InverseTransformation(aMousePos);
            }

            SetNewCenterPosition(newPos);
        }

        private void SetNewCenterPosition(Vector2D aPosition)
        {
            // the code in this function is needed because the mouse position is not always in the image and needs 
            // to be mapped to the edge so the image does not show blank areas where there is no image data
            Vector2D halfRectangleSize = mainPanelCenter / theParentControl.zoomFactor;
            Vector2D pointToTest = aPosition - halfRectangleSize;
            // Example with a 230 by 217 panel at zoom 2, so a half size of (57.5, 54.25), and an
            // 800 by 600 image: x 20 becomes 57.5 and x 790 becomes 742.5, which keeps the view
            // inside the image.
            Vector2D lowerRightPoint = aPosition + halfRectangleSize;

            // test the box left upper corner, then the box right lower corner
            if (pointToTest.X < 0) //left edge
            {
                // When the image is narrower than the view, both tests would hold; the left edge
                // wins because the right test is an else branch, and the top edge likewise wins
                // over the bottom.
                aPosition.X = halfRectangleSize.X;
            }
            else if (lowerRightPoint.X > theNorrotraImageControl.Image.Width) //right edge
            {
                aPosition.X = theNorrotraImageControl.Image.Width - halfRectangleSize.X;
            }

            if (pointToTest.Y < 0) //top edge
            {
                aPosition.Y = halfRectangleSize.Y;
            }
            else if (lowerRightPoint.Y > theNorrotraImageControl.Image.Height) //bottom edge
            {
                aPosition.Y = theNorrotraImageControl.Image.Height - halfRectangleSize.Y;
            }

            // Example: the centre (57.5, 300) at zoom 2 scales to (115, 600); after subtracting
            // the panel centre (115, 108.5) and negating, the inner control moves to about (0,
            // -491.5), which puts that point at the panel centre.
            Vector2D offsetFromCenter = -(aPosition*theParentControl.zoomFactor - mainPanelCenter);            
            theNorrotraImageControl.Location = (Point)offsetFromCenter;

            // The indicator's top-left is the clamped centre minus half the visible size, in this
            // pane's image pixels.
            zoomAreaIndicator.Location = (PointF)(aPosition - halfRectangleSize);
            RefreshzoomAreaIndicator();
        }

        /// <summary>
        /// Reapplies the current zoomFactor and panel size while keeping the point at the
        /// indicator's centre in view.
        /// </summary>
        internal void ZoomReset()
        {
            Vector2D zoomIndicatorCenter = (Vector2D)zoomAreaIndicator.TheRectangle.Location + new Vector2D(zoomAreaIndicator.TheRectangle.Width * 0.5f, zoomAreaIndicator.TheRectangle.Height * 0.5f);
            theNorrotraImageControl.Size = new Size((int)(theNorrotraImageControl.Image.Width * theParentControl.zoomFactor), (int)(theNorrotraImageControl.Image.Height * theParentControl.zoomFactor));
            // Example: a centre of (400, 300) at zoom 4 with a 230 by 217 panel gives a 57.5 by
            // 54.25 indicator whose origin is (371.25, 272.875).
            Vector2D newOrigin = zoomIndicatorCenter -
                                 new Vector2D((float) (panelMain.Width/theParentControl.zoomFactor*0.5), (float) (panelMain.Height/theParentControl.zoomFactor*0.5));
            RectangleF newRectangle = new RectangleF(newOrigin.X, newOrigin.Y,
                                                     (float) (panelMain.Width/theParentControl.zoomFactor),
                                                     (float) (panelMain.Height/theParentControl.zoomFactor));
            zoomAreaIndicator.TheRectangle = newRectangle;
            // Must be updated before SetNewCenterPosition, which derives the half size from it.
            mainPanelCenter = new Vector2D(panelMain.Width * 0.5f, panelMain.Height * 0.5f);
            SetNewCenterPosition(zoomIndicatorCenter);
        }
       
        /// <summary>
        /// Adds the indicator to the parent image control only once, then redraws the parent on
        /// every call; it needs the parent image control that the three-argument constructor sets.
        /// </summary>
        public void RefreshzoomAreaIndicator()
        {
            if (theParentNorrotraImageControl.OverlayObjectList != null &&
                    !theParentNorrotraImageControl.OverlayObjectList.Contains(zoomAreaIndicator))
            {
                theParentNorrotraImageControl.AddOverlayObject(zoomAreaIndicator);
            }

            theParentNorrotraImageControl.UpdateScale();
        }

        /// <summary>
        /// This member and the ones below pass straight through to the zoomed inner control.
        /// </summary>
        public Bitmap Image
        {
            get
            {
                return theNorrotraImageControl.Image;
            }
            set
            {
                theNorrotraImageControl.Image = value;
            }
        }

        public List<IOverlayObj> OverlayObjectList
        {
            get
            {
                return theNorrotraImageControl.OverlayObjectList;
            }
            set
            {
                theNorrotraImageControl.OverlayObjectList = value;
            }
        }

        public bool OverlayOn
        {
            get
            {
                return theNorrotraImageControl.OverlayOn;
            }
            set
            {
                theNorrotraImageControl.OverlayOn = value;
            }
        }

        public InteractiveOverlayEditCommands InteractiveOverlayEditCommand
        {
            get
            {
                return theNorrotraImageControl.InteractiveOverlayEditCommand;
            }
        }

        public void InteractiveEditObject(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aCommand)
        {
            theNorrotraImageControl.InteractiveEditObject(anOverlayObj, aCommand);
        }

        public void AddOverlayObjectEditedCallBack(OverlayObjectEditedCallBack aOverlayObjectEditedCallBack)
        {
            theNorrotraImageControl.AddOverlayObjectEditedCallBack(aOverlayObjectEditedCallBack);
        }


        public Bitmap ControlToImage()
        {
            return theNorrotraImageControl.ControlToImage();
        }

        public string DisplayName
        {
            get
            {
                return theNorrotraImageControl.DisplayName;
            }
            set
            {
                theNorrotraImageControl.DisplayName = value;
            }
        }

        public string DisplayNameKey
        {
            get
            {
                return theNorrotraImageControl.DisplayNameKey;
            }
            set
            {
                theNorrotraImageControl.DisplayNameKey = value;
            }
        }

        public IOverlayObjTransform ScaleTrans
        {
            get
            {
                return theNorrotraImageControl.ScaleTrans;
            }
            set
            {
                theNorrotraImageControl.ScaleTrans = value;
            }
        }

        public void AddMouseLocationCallBack(MouseLocationCallback aMouseLocationCallback)
        {
            theNorrotraImageControl.AddMouseLocationCallBack(aMouseLocationCallback);
        }

        public void UpdateScale()
        {
            theNorrotraImageControl.UpdateScale();
        }

        public void ClearOverlayList()
        {
            theNorrotraImageControl.ClearOverlayList();
        }

        public void AddOverlayObject(IOverlayObj anOverlayObj)
        {
            theNorrotraImageControl.AddOverlayObject(anOverlayObj);
        }

        public void AddOverlayObjects(List<IOverlayObj> overlayObjs)
        {
            theNorrotraImageControl.AddOverlayObjects(overlayObjs);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// These overrides only record whether the pointer is over the control; they do not call
        /// the base handlers, so this control's MouseEnter, MouseLeave and MouseMove events are not
        /// raised.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            mouseInControl = true;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            mouseInControl = false;
        }
               
        protected override void OnMouseMove(MouseEventArgs e)
        {
            mouseInControl = true;
        }

        #endregion

    
        /// <summary>
        /// Bound to both the parent image and the zoomed copy; the sender tells which one, so
        /// e.Location is unscaled with that control's own ScaleTrans.
        /// </summary>
        private void ParentNorrotraImageControlMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Middle)
            {
                // This local shadows the field of the same name and refers to whichever control
                // raised the click.
                ImbadaImageControl theNorrotraImageControl = (ImbadaImageControl)sender;
                Vector2D pixel = (Vector2D) theNorrotraImageControl.ScaleTrans.invScaleVector2D(e.Location);
                Vector2D pixelTransformed;

                if (TheTransform2D == null)
                {
                    pixelTransformed = pixel;
                }
                else
                {
                    // The forward transform takes this pane's pixel into shared coordinates, which
                    // each sibling then maps back with its own inverse.
                    pixelTransformed = TheTransform2D.ForwardTransformation(pixel);
                }

                // Every pane in the parent's list recentres on the same shared point.
                foreach (NorrotraParallelImageControl imageControl in theParentControl.TheImbadaParallelImageControls)
                {
                    imageControl.SetNewCenterPointMousePos(pixelTransformed);
                }
            }
        }

        /// <summary>
        /// Each arrow key is tested separately; any other key does nothing.
        /// </summary>
        private void ParallelImageControlPreviewKeyDown(object sender, PreviewKeyDownEventArgs keyEventArgs)
        {
            if (keyEventArgs.KeyCode == KEY_RIGHT)
            {
                MoveRoiFromParallelImageControl(RoiMovements.Right);
            }

            if (keyEventArgs.KeyCode == KEY_LEFT)
            {
                MoveRoiFromParallelImageControl(RoiMovements.Left);
            }

            if (keyEventArgs.KeyCode == KEY_UP)
            {
                MoveRoiFromParallelImageControl(RoiMovements.Up);
            }

            if (keyEventArgs.KeyCode == KEY_DOWN)
            {
                MoveRoiFromParallelImageControl(RoiMovements.Down);
            }
        }

        /// <summary>
        /// Moves the view by about one visible area in the pressed direction by picking a new
        /// centre from the indicator's top-left corner.
        /// </summary>
        private void MoveRoiFromParallelImageControl(RoiMovements aRoiMovement)
        {
            var newLocation = Point.Empty;

            if (zoomAreaIndicator == null)
            {
                return;
            }

            switch (aRoiMovement)
            {
                case RoiMovements.Left:                    
                    // Example: an indicator at (100, 80) sized 57.5 by 54.25 gives the ceilings 29
                    // and 28, so Left aims at (71, 108) and Right at (187, 108), about one width
                    // either side of the centre (128.75, 107.125).
                    newLocation = (Point)((Vector2D)zoomAreaIndicator.Location +
                                          new Vector2D(-(float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Width*0.5f),
                                                       (float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Height*0.5f)));
                    break;

                case RoiMovements.Right:
                    newLocation = (Point)((Vector2D)zoomAreaIndicator.Location +
                                          new Vector2D((float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Width*1.5f),
                                                       (float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Height*0.5f)));
                    break;

                case RoiMovements.Up:
                    newLocation = (Point)((Vector2D)zoomAreaIndicator.Location  +
                                          new Vector2D((float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Width * 0.5f),
                                                       -(float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Height * 0.5f)));
                    break;

                case RoiMovements.Down:
                    newLocation = (Point)((Vector2D)zoomAreaIndicator.Location +
                                          new Vector2D((float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Width * 0.5f),
                                                       (float)Math.Ceiling(zoomAreaIndicator.TheRectangle.Height * 1.5f)));
                    break;
            }

            // A target of exactly (0, 0) counts as empty and is skipped; SetNewCenterPosition
            // clamps every other target to the image.
            if (!newLocation.IsEmpty)
            {
                // The pane-coordinate centre is mapped to shared coordinates, like a middle click,
                // so each sibling applies its own inverse transform.
                Vector2D newLocationTransformed = (TheTransform2D == null) ? (Vector2D)newLocation : TheTransform2D.ForwardTransformation((Vector2D)newLocation);
                foreach (
                    NorrotraParallelImageControl imageControl in
                        theParentControl.TheImbadaParallelImageControls)
                {
                    imageControl.SetNewCenterPointMousePos(newLocationTransformed);
                }
            }          
        }
        
        /// <summary>
        /// Highlights the groupbox.
        /// </summary>
        public void Highlight(bool b)
        {
            // True bolds the current font; false sets DefaultFont, not whatever font the group box
            // had before.
            if (b)
            {
                groupBox.Font = new Font(groupBox.Font, (groupBox.Font.Style | System.Drawing.FontStyle.Bold));
            }
            else
            {
                groupBox.Font = DefaultFont;
            }
        }

        /// <summary>
        /// Returns the used groupbox
        /// </summary>
        public GroupBox GetTheGroupBox()
        {
            return groupBox;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            // The parent image control outlives this pane, so its handlers are taken off again.
            if (disposing && theParentNorrotraImageControl != null)
            {
                theParentNorrotraImageControl.PreviewKeyDown -= ParallelImageControlPreviewKeyDown;
                theParentNorrotraImageControl.MouseClick -= ParentNorrotraImageControlMouseClick;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel size after this layout is what InitCustomComponents reads for mainPanelCenter,
        /// and so it sets the size of the visible area.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox = new System.Windows.Forms.GroupBox();
            this.panelMain = new System.Windows.Forms.Panel();
            this.groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox
            // 
            this.groupBox.Controls.Add(this.panelMain);
            this.groupBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox.Location = new System.Drawing.Point(0, 0);
            this.groupBox.Name = "groupBox";
            this.groupBox.Padding = new System.Windows.Forms.Padding(5);
            this.groupBox.Size = new System.Drawing.Size(240, 240);
            this.groupBox.TabIndex = 0;
            this.groupBox.TabStop = false;
            this.groupBox.Text = "Norrotra Image";
            // 
            // panelMain
            // 
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(5, 18);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(230, 217);
            this.panelMain.TabIndex = 0;
            // 
            // NorrotraParallelImageControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox);
            this.Name = "NorrotraParallelImageControl";
            this.Size = new System.Drawing.Size(240, 240);
            this.groupBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
