/*
 * Wraps an ImbadaImageControlList in a form with a menu strip and a status strip, and forwards
 * image, overlay and image-list calls to that user control. Construction runs the designer code
 * first, which installs a fresh display list. It then registers the initial image control, builds
 * the menus and sets label visibility, and finally attaches the pixel readout callback and sets
 * the caption. Status text comes from three sources: the mouse position on the active control, the
 * size of each image assigned, and frame and timing data read from a processing thread when the
 * form also implements IImageProcessingThreadOwner. Methods that may be reached from worker
 * threads marshal to the UI thread first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Interfaces;
using GuiTools.Menu;
using GuiTools.OverlayObjects;
using ImageProcessing;


namespace GuiTools
{
    public partial class ImbadaImageForm : Form, IImageOwner, IImageListOwner
    {
        public ImbadaImageForm()
        {
            InitializeComponent();
            // InitializeCustomComponent uses menuStrip1 and the user control that the designer
            // code creates, so it must follow InitializeComponent.
            InitializeCustomComponent();
            init();
        }

        #region Private Members

        private string titleName = "Imbada Image";
        private const string STATUS_BAR_TIME_FORMAT = "hh:mm:ss.fff";

        /// <summary>
        /// Last bitmap passed to the Image setter. The getter does not read it but asks the hosted
        /// control, so after a switch the two can differ.
        /// </summary>
        private Bitmap currentImage;
        /// <summary>
        /// Appended to the caption by setTitle when non-empty; nothing in this class assigns it.
        /// </summary>
        protected string currentImagePath;
 
        private NorrotraMenu imbadaMenu;

        private ToolStripMenuItem toolStripMenuItemFile;

        /// <summary>
        /// Created in init, so addChildForm works only once the constructor has finished.
        /// </summary>
        private List<ImbadaImageForm> childrenImbadaForms;
        #endregion


        #region Properties
        public string TitleName
        {
            get { return titleName; }
            // Setting the name rebuilds the caption at once.
            set { titleName = value; setTitle(); }
        }

        public List<IOverlayObj> OverlayObjectList
        {
            get { return imbadaImageControlListUserControl.OverlayObjectList; }
            set { imbadaImageControlListUserControl.OverlayObjectList = value; }
        }
        public bool OverlayOn
        {
            get { return imbadaImageControlListUserControl.OverlayOn; }
            set { imbadaImageControlListUserControl.OverlayOn = value; }
        }
        public InteractiveOverlayEditCommands InteractiveOverlayEditCommand
        {
            get { return imbadaImageControlListUserControl.InteractiveOverlayEditCommand; }
        }
        public void InteractiveEditObject(IOverlayObj anOverlayObj, InteractiveOverlayEditCommands aComamnd)
        {
            imbadaImageControlListUserControl.InteractiveEditObject(anOverlayObj, aComamnd);
        }
        public void AddOverlayObjectEditedCallBack(OverlayObjectEditedCallBack aOverlayObjectEditedCallBack)
        {
            imbadaImageControlListUserControl.AddOverlayObjectEditedCallBack(aOverlayObjectEditedCallBack);
        }



        public Bitmap ControlToImage()
        {
            return imbadaImageControlListUserControl.ControlToImage();
        }

        public Bitmap Image
        {
            get { return imbadaImageControlListUserControl.ActiveImbadaImageControl.Image; }
            set
            {
                currentImage = value;
                imbadaImageControlListUserControl.Image = currentImage;
                showImageInfo(currentImage);
            }
        }
        /// <summary>
        /// Rescales only the control hosted now; other list entries are not touched.
        /// </summary>
        public void updateScale()
        {
            imbadaImageControlListUserControl.ActiveImbadaImageControl.UpdateScale();
        }

        /// <summary>
        /// Writes the offset into the hosted control's transform as doubles. It does not call
        /// updateScale itself.
        /// </summary>
        public void offsetPoint(PointF offsetPoint)
        {
            imbadaImageControlListUserControl.ActiveImbadaImageControl.ScaleTrans.OffsetX = Convert.ToDouble(offsetPoint.X);
            imbadaImageControlListUserControl.ActiveImbadaImageControl.ScaleTrans.OffsetY = Convert.ToDouble(offsetPoint.Y);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Joins the name and the path with one space; for example, "Imbada Image" and "a.png" give
        /// "Imbada Image a.png". With only a path set the caption starts with a space, and with
        /// neither set it is empty.
        /// </summary>
        private void setTitle()
        {
            string title = "";
            if (!string.IsNullOrEmpty(titleName)) {
                title += titleName;
            }
            if (!string.IsNullOrEmpty(currentImagePath)) {
                title = title + " " + currentImagePath;
            }
            Text = title;
        }

        /// <summary>
        /// Goes through the Image setter so the size label updates, then clears the overlays of the
        /// hosted control. currentImagePath is not changed, so the caption stays as it was.
        /// </summary>
        private void loadAndDisplay(string imagePath)
        {
            Image = new Bitmap(imagePath);
            imbadaImageControlListUserControl.ActiveImbadaImageControl.ClearOverlayList();
        }

        /// <summary>
        /// Builds text such as "(10,20) RGB[255,0,0] HSB[0,1,0.5]" for a pure red pixel. Hue is in
        /// degrees, saturation and brightness run from 0 to 1, and "0.##" keeps at most two
        /// decimals.
        /// </summary>
        private void showMouseLocationInStatusBar(object sender, IPixel aPixel)
        {
            toolStripStatusLabelPixelInfo.Text =
                "(" + aPixel.Location.X + "," + aPixel.Location.Y + ") " +
                "RGB[" + aPixel.PixelColor.R + "," + aPixel.PixelColor.G +
                "," + aPixel.PixelColor.B + "] " +
                "HSB[" + aPixel.PixelColor.GetHue().ToString("0.##") + "," +
                aPixel.PixelColor.GetSaturation().ToString("0.##") + "," +
                aPixel.PixelColor.GetBrightness().ToString("0.##") + "]";
        }

        private void showImageInfo(Bitmap anImage)
        {
            // A null image leaves the size label showing its previous text.
            if (anImage != null) {
                toolStripStatusLabelImageInfo.Text = "(" + anImage.Width + "x" + anImage.Height + ")";
            }
        }


        /// <summary>
        /// Callable only on forms that implement IImageProcessingThreadOwner, because the cast is
        /// unconditional and throws otherwise. A null thread leaves both labels untouched.
        /// </summary>
        protected void updateProcessingStatusStrip()
        {
            
            IImageProcessingThread processingThread = ((IImageProcessingThreadOwner)this).ImageProcessingThread;
            if (processingThread != null) {
                string frameProcessingInfo = "";
                // The five running means exist only on the concrete ImageProcessingThread; other
                // implementations show just the frame counter.
                if (processingThread is ImageProcessingThread) {
                    ImageProcessingThread myProcessingThread = (ImageProcessingThread)processingThread;
                    frameProcessingInfo += "[load " + (int)myProcessingThread.GetMeanImageLoadTimeMS + "ms]";
                    frameProcessingInfo += "[loaded " + (int)myProcessingThread.GetMeanImageLoadedTimeMS + "ms]";
                    frameProcessingInfo += "[proc " + (int)myProcessingThread.GetMeanProcessingTimeMS + "ms]";
                    frameProcessingInfo += "[disp " + (int)myProcessingThread.GetMeanProcessFinishedTimeMS + "ms]";
                    frameProcessingInfo += "[rt wait " + (int)myProcessingThread.GetRealTimeErrorRunningMean + "ms]";
                }
                // The zero-based index becomes one-based and is clamped into 1..frameTotal: index
                // -1 shows 1, and index 12 of 10 frames shows 10. With 0 frames and index 0, the
                // upper clamp gives (0/0).
                int frameIndex = processingThread.CurrentFrameIndex + 1;
                int frameTotal = processingThread.TotalFrameCount;
                
                
                if (frameIndex < 1) {
                    frameIndex = 1;
                } else if (frameIndex > frameTotal) {
                    frameIndex = frameTotal;
                }
                SetFrameText("(" + frameIndex + "/" + frameTotal + ") " + frameProcessingInfo);
                // A time of zero or less skips the update, so the date label keeps its last text.
                if (processingThread.CurrentJpgImage != null
                    && processingThread.CurrentJpgImage.TimeMilli > 0)
                {
                    // The milliseconds are converted to a TimeSpan and formatted as a time of
                    // day; for example 3723004 ms becomes 01:02:03.004.
                    // Values of 24 hours or more render with a day part.
                    TimeSpan frameTime = TimeSpan.FromMilliseconds(
                            processingThread.CurrentJpgImage.TimeMilli);
                    // The modulo removes whole days, which are then written in front: 90123004 ms
                    // is one day plus 3723004 ms and shows as 1.01:02:03.004.
                    SetDateTimeText((frameTime.Days > 0 ? frameTime.Days + "." : "") +
                        new DateTime(frameTime.Ticks % TimeSpan.TicksPerDay).
                        ToString(STATUS_BAR_TIME_FORMAT));
                }
            }
        }

        private delegate void SetTextCallback(string text);

        /// <summary>
        /// BeginInvoke queues the update and returns at once, so a worker thread reporting frames
        /// is not held up waiting for the UI thread.
        /// </summary>
        private void SetDateTimeText(string text)
        {
            if (statusStrip1.InvokeRequired) {
                // it's on a different thread, so use Invoke
                SetTextCallback d = new SetTextCallback(SetDateTimeText);
                this.BeginInvoke(d, new object[] { text });
                return;
            }
            this.toolStripStatusLabelTimeDateInfo.Text = text;
        }

        /// <summary>
        /// Uses the same non-blocking marshalling as SetDateTimeText, for the frame and timing
        /// label.
        /// </summary>
        private void SetFrameText(string text)
        {
            if (statusStrip1.InvokeRequired)
            {
                // it's on a different thread, so use Invoke
                SetTextCallback d = new SetTextCallback(SetFrameText);
                this.BeginInvoke(d, new object[] { text });
                return;
            }
            this.toolStripStatusLabelProcessinThread.Text = text;
           
        }
        #endregion

        #region Callback Methods to be used by Menu objects
    
        /// <summary>
        /// Shows the child modelessly and keeps a reference to it in childrenImbadaForms.
        /// </summary>
        public void addChildForm(ImbadaImageForm anImbadaImageForm)
        {
            childrenImbadaForms.Add(anImbadaImageForm);
            anImbadaImageForm.Show();
        }

        /// <summary>
        /// The callback goes only to the control hosted now; SetImageContainerActive does not carry
        /// it over to the next control.
        /// </summary>
        public void setMouseLocationCallBack(MouseLocationCallback aMouseLocationCallback)
        {
            imbadaImageControlListUserControl.ActiveImbadaImageControl.AddMouseLocationCallBack(aMouseLocationCallback);
        }

        public MenuStrip MenuStrip1 {
            get { return menuStrip1; }
        }

        /// <summary>
        /// Creates the Image List top-level menu. addImageListMenu runs once here and again each
        /// time the drop-down opens.
        /// </summary>
        protected void CreateImageListMenu()
        {
            if (this != null) {
                NorrotraMenuItem imageListItem = new NorrotraMenuItem("Image List", null, this);
                CommenMenus.addImageListMenu(imageListItem, this);
                imageListItem.DropDownOpening += new EventHandler(ImageListMenu_Opening);
                menuStrip1.Items.Add(imageListItem);
            }
        }

        private void ImageListMenu_Opening(object sender, EventArgs e)
        {
            CommenMenus.addImageListMenu((NorrotraMenuItem)sender, this);
        }

        /// <summary>
        /// The Processing menu is added only when the form implements IImageProcessingThreadOwner
        /// and its thread is non-null at the moment the constructor runs setupMenu. A thread
        /// assigned later does not add the menu.
        /// </summary>
        protected void createImageProcessingMenu()
        {
            if (this is IImageProcessingThreadOwner) {
                if (((IImageProcessingThreadOwner)this).ImageProcessingThread != null) {
                    NorrotraMenuItem imageProcessingItem = new NorrotraMenuItem("Processing", null, this);
                    CommenMenus.addStandartNorrotraProcessingMenu(imageProcessingItem, this);
                    imageProcessingItem.DropDownOpening += new EventHandler(ProcessingMenu_Opening);
                    menuStrip1.Items.Add(imageProcessingItem);
                }
            }
        }
        

        private void ProcessingMenu_Opening(object sender, EventArgs e)
        {
            CommenMenus.addStandartNorrotraProcessingMenu((NorrotraMenuItem)sender, this);
        }

        /// <summary>
        /// Appends after the built-in menus, so added items appear to their right.
        /// </summary>
        public void AddDropDownMenu(ToolStripMenuItem toolStripMenuItem)
        {
            menuStrip1.Items.Add(toolStripMenuItem);
        }
        #endregion

        #region SetupMethods
        private void InitializeCustomComponent()
        {
            imbadaImageControlListUserControl.setupEmptyImageControl();
            setupMenu();
            setupStatusStrip();
        }

        /// <summary>
        /// Item order on the strip is File, Image List, Processing when present, then the overlay
        /// menu.
        /// </summary>
        private void setupMenu()
        {
            menuStrip1.Items.AddRange(new ToolStripItem[] 
            {
                CommenMenus.GetStandartFileMenuStrip(this),
            });

            CreateImageListMenu();
            createImageProcessingMenu();
            menuStrip1.Items.AddRange(new ToolStripItem[] { 
                CommenMenus.getStandartOverlayObjectMenu(this) });
        }

        

        /// <summary>
        /// The processing and time labels are filled only from a processing thread, so they are
        /// hidden on forms without one.
        /// </summary>
        private void setupStatusStrip()
        {
            if (this is IImageProcessingThreadOwner) {
                toolStripStatusLabelProcessinThread.Visible = true;
                toolStripStatusLabelTimeDateInfo.Visible = true;
            } else {
                toolStripStatusLabelProcessinThread.Visible = false;
                toolStripStatusLabelTimeDateInfo.Visible = false;
            }
        }
        #endregion

        #region Initilization
        /// <summary>
        /// Hooks the pixel readout to the initial control and sets the first caption.
        /// </summary>
        private void init()
        {
              imbadaImageControlListUserControl.ActiveImbadaImageControl.AddMouseLocationCallBack(
                     new MouseLocationCallback(this.showMouseLocationInStatusBar));
           setTitle();
           childrenImbadaForms = new List<ImbadaImageForm>();

        }
        #endregion

        #region Thread Safe Calls
        private delegate void NoParDelegate();

        /// <summary>
        /// Invoke makes a worker caller wait until the UI thread has closed the form.
        /// </summary>
        public void CloseThreadSafe()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new NoParDelegate(this.CloseThreadSafe));
                return;
            }
            this.Close();
        }





        #endregion

        public IImbadaDisplayImageList ImbadaDisplayImageList
        {
            get { return imbadaImageControlListUserControl.ImbadaDisplayImageList; }
            set { imbadaImageControlListUserControl.ImbadaDisplayImageList = value; }
        }

        public IImbadaImageControl ActiveImbadaImageControl
        {
            get { return imbadaImageControlListUserControl.ActiveImbadaImageControl; }
        }

        /// <summary>
        /// After the swap, the pixel readout is attached to the new hosted control and the caption
        /// becomes "Imbada Form (" plus its DisplayName, replacing the caption setTitle built. The
        /// callback is added on every call, including when key names the control already hosted.
        /// </summary>
        public void SetImageContainerActive(string key)
        {
            imbadaImageControlListUserControl.SetImageContainerActive(key);
            
            imbadaImageControlListUserControl.ActiveImbadaImageControl.
                    AddMouseLocationCallBack(
                        new MouseLocationCallback(this.showMouseLocationInStatusBar));
            SetText("Imbada Form (" + imbadaImageControlListUserControl.ActiveImbadaImageControl.DisplayName + ")");
        }

        /// <summary>
        /// Unlike the user control's AddImageControl, this also attaches the pixel readout to the
        /// new entry, so the status bar updates once that entry is made active.
        /// </summary>
        public string AddImageControl(string aDisplayName)
        {
            string keyValue = imbadaImageControlListUserControl.ImbadaDisplayImageList.AddImageControl(aDisplayName);
            imbadaImageControlListUserControl.ImbadaDisplayImageList[keyValue].AddMouseLocationCallBack(
                        new MouseLocationCallback(this.showMouseLocationInStatusBar));
            return keyValue;
        }

        public void ClearImages()
        {
            imbadaImageControlListUserControl.ImbadaDisplayImageList.ClearList();
        }


        #region Thread Safe Calls
        private delegate void TextDelegate(string aText);
        
        /// <summary>
        /// Invoke waits for the UI thread. The caption set here is overwritten by the next setTitle
        /// call, for example when TitleName is set.
        /// </summary>
        private void SetText(string aText)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TextDelegate(SetText), new object[] { aText });
                return ;
            }
            this.Text = aText;
        }

        #endregion
    }
}
