/*
 * Builds WinForms menus whose items act on an owner object handed in when the menu is built. Each
 * factory method creates a fresh NorrotraMenuItem that carries the owner and a click handler. On a
 * click, the handler gets the owner back from the clicked item through getImageOwner,
 * getImageProcessing or getImageListOwner. It then forwards the work to that owner as IImageOwner
 * (image files, overlays, histograms), IImageProcessingThreadOwner (video playback) or
 * IImageListOwner (choosing the active image control). The composite builders put these items into
 * context menus, drop-downs and strips, making new instances on every call, and toggle items
 * rewrite their own Text after each click.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Interfaces;
using System.Windows.Forms;
using System.IO;
using ImageProcessing;
using GuiTools.OverlayObjects;
using GuiTools.ExifExtractor.EXIF;
using System.Xml.Serialization;
using System.Xml;

namespace GuiTools.Menu
{
    /// <summary>
    /// The design pattern used here is called factory or factory method. There will be no singelton approach
    /// in order to give the opportunity of having serveral imbadaimageform opened at different forms and recieve
    /// draw commands independently.
    /// </summary>
    public static class CommenMenus
    {
        #region Keys
        /// <summary>
        /// Each of these key combinations is attached to one of the edit items below, together with
        /// ShowShortcutKeys, so the combination also appears next to the item's text.
        /// </summary>
        private readonly static Keys SHORTCUT_KEYS_EDIT_OBJECT_DELETE_OBJECT = (Keys.D | Keys.Control);  //Ctrl + D
        private readonly static Keys Shortcut_KEYS_EDIT_OBJECT_DRAW_POINT = (Keys.C | Keys.Control);//Ctrl + C
        private readonly static Keys Shortcut_KEYS_EDIT_OBJECT_EDIT_OBJECT = (Keys.E | Keys.Control);//Ctrl + E
        private readonly static Keys Shortcut_KEYS_EDIT_OBJECT_MOVE_OBJECT = (Keys.M | Keys.Control);//Ctrl + M
        private readonly static Keys Shortcut_KEYS_EDIT_OBJECT_SELECT_OBJECT = (Keys.S | Keys.Control);//Ctrl + S

        /// <summary>
        /// By the standard Keys flag values, LButton (1), MButton (4) and Space (32) combine to 37,
        /// which is Keys.Left, so this is Ctrl+Left for the "-1" item.
        /// </summary>
        private readonly static Keys SHORTCUT_KEYS_PROCESSING_MINUS_SINGLE_FRAME = Keys.LButton | Keys.MButton | Keys.Space | Keys.Control;
        /// <summary>
        /// LButton (1), RButton (2), MButton (4) and Space (32) combine to 39, which is Keys.Right,
        /// so this is Ctrl+Right for the "+1" item; the toggle below is plain Ctrl+Space.
        /// </summary>
        private readonly static Keys SHORTCUT_KEYS_PROCESSING_PLUS_SINGLE_FRAME = Keys.LButton | Keys.RButton | Keys.MButton | Keys.Space | Keys.Control;
        private readonly static Keys SHORTCUT_KEYS_PROCESSING_TOGGLE_PLAY_PAUSE = Keys.Space | Keys.Control;


        #endregion Keys

        #region processing menu strips

        /// <summary>
        /// These captions are used in two ways: as fixed labels for the frame-step items, and as
        /// the alternating labels that the toggle handlers choose between after each click.
        /// </summary>
        private const string BUTTON_TEXT_BACKWARD = "Backward";
        private const string BUTTON_TEXT_FAST = "Fast";
        private const string BUTTON_TEXT_FORWARD = "Forward";
        private const string BUTTON_TEXT_MINUS_MANY_FRAMES = "-100";
        private const string BUTTON_TEXT_MINUS_SINGLE_FRAME = "-1";
        private const string BUTTON_TEXT_NOT_PROCESSING = "Stop Processing";
        private const string BUTTON_TEXT_PAUSE = "Pause";
        private const string BUTTON_TEXT_PLAY = "Play";

        private const string BUTTON_TEXT_PLUS_MANY_FRAMES = "+100";
        private const string BUTTON_TEXT_PLUS_SINGLE_FRAME = "+1";
        private const string BUTTON_TEXT_PROCESSING = "Processing";
        private const string BUTTON_TEXT_SLOW = "Slow";

        #endregion processing menu strips

        #region variables
        /// <summary>
        /// Shared by the whole class: each call to PlayPauseMenuItem overwrites it, so it holds
        /// only the play/pause item built most recently, whichever owner that item belongs to.
        /// </summary>
        static NorrotraMenuItem menuItem;
        #endregion variables

        #region NorrotraContextMenues
        /// <summary>
        /// Builds a new context menu on each call, so every image control gets its own item
        /// instances bound to its own owner. Items are grouped as open/EXIF, histograms, draw
        /// tools, edit tools, then hide/zoom. The handlers look up the owner only when clicked, so
        /// an owner that is not an IImageOwner makes a click throw, not the build.
        /// </summary>
        public static NorrotraContextMenu getStandartNorrotraContextMenu(object owner)

        {
            NorrotraContextMenu icm = new NorrotraContextMenu();
            icm.Add(CommenMenus.OpenImageInNewFormWithOverlaysMenuItem(owner));
            icm.Add(CommenMenus.ShowExifMenuItem(owner));
            // A separate separator instance is made for each gap, because a ToolStripItem belongs
            // to only one collection at a time and re-adding the same one would move it.
            ToolStripSeparator separator1 = new ToolStripSeparator();
            icm.Add(separator1);
            icm.Add(CommenMenus.ShowIntensityHistogramMenuItem(owner));
            icm.Add(CommenMenus.ShowHueHistogramMenuItem(owner));
            icm.Add(CommenMenus.ShowSaturationHistogramMenuItem(owner));
            ToolStripSeparator separator2 = new ToolStripSeparator();
            icm.Add(separator2);
            icm.Add(CommenMenus.InteractiveDrawLineMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawHorizontalLineMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawVerticalLineMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawCircleMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawPointMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawClosedPolygonMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDrawAngledRectangleMenuItem(owner));
            ToolStripSeparator separator3 = new ToolStripSeparator();
            icm.Add(separator3);
            icm.Add(CommenMenus.InteractiveSelectOverlayObjectMenuItem(owner));
            icm.Add(CommenMenus.InteractiveMoveOverlayObjectMenuItem(owner));
            icm.Add(CommenMenus.InteractiveEditOverlayObjectMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDeleteOverlayObjectMenuItem(owner));
            icm.Add(CommenMenus.InteractiveDeleteOverlayObjectContinouslyMenuItem(owner));
            ToolStripSeparator separator4 = new ToolStripSeparator();
            icm.Add(separator4);
            icm.Add(CommenMenus.HideOverlayObjectsMenuItem(owner));
            icm.Add(CommenMenus.ShowNorrotraZoomFormMenuItem(owner));

            return icm;

        }
        #endregion NorrotraContextMenues

        #region NorrotraMenuItems

        /// <summary>
        /// Returns the same groups as the context menu, but as the drop-down of a single "Overlay
        /// Objects" item. The last group holds Hide/Show and Save Overlay Polygons, and there is no
        /// Zoom Form item.
        /// </summary>
        public static NorrotraMenuItem getStandartOverlayObjectMenu(object owner)
        {
            // The parent item gets a null handler because it only opens its drop-down.
            NorrotraMenuItem menu = new NorrotraMenuItem("Overlay Objects", null, owner);
            ToolStripSeparator separator1 = new ToolStripSeparator();
            ToolStripSeparator separator2 = new ToolStripSeparator();
            ToolStripSeparator separator3 = new ToolStripSeparator();
            ToolStripSeparator separator4 = new ToolStripSeparator();

            // Each Add call creates a new item, so calling this method twice for one owner gives
            // two menus that do not share items.
            menu.DropDownItems.Add(CommenMenus.OpenImageInNewFormWithOverlaysMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.ShowExifMenuItem(owner));
            menu.DropDownItems.Add(separator1);
            menu.DropDownItems.Add(CommenMenus.ShowIntensityHistogramMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.ShowHueHistogramMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.ShowSaturationHistogramMenuItem(owner));
            menu.DropDownItems.Add(separator2);
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawLineMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawHorizontalLineMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawVerticalLineMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawCircleMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawPointMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawClosedPolygonMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDrawAngledRectangleMenuItem(owner));
            menu.DropDownItems.Add(separator3);
            menu.DropDownItems.Add(CommenMenus.InteractiveSelectOverlayObjectMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveMoveOverlayObjectMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveEditOverlayObjectMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDeleteOverlayObjectMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.InteractiveDeleteOverlayObjectContinouslyMenuItem(owner));
            menu.DropDownItems.Add(separator4);
            menu.DropDownItems.Add(CommenMenus.HideOverlayObjectsMenuItem(owner));
            menu.DropDownItems.Add(CommenMenus.SaveOverlayPolygonsMenuItem(owner));
            return menu;

        }

        public static NorrotraMenuItem SaveOverlayPolygonsMenuItem(object owner)
        {
            // Both branches build an identical item; the type test does not change what is
            // returned.
            if (owner is IImageOwner)
            {
                IImageOwner owner2 = (IImageOwner)owner;
                return new NorrotraMenuItem("Save Overlay Polygons", new EventHandler(CommenMenus.SaveOverlayPolygons), owner);
            }
            else
            {
                return new NorrotraMenuItem("Save Overlay Polygons", new EventHandler(CommenMenus.SaveOverlayPolygons), owner);
            }
        }

        public static void SaveOverlayPolygons(object sender, EventArgs e)
        {
            // The owner is resolved before the sender test, so a sender whose owner is not an
            // IImageOwner throws even though the save would be skipped anyway.
            IImageOwner owner = getImageOwner(sender);
            if (sender is NorrotraMenuItem)
            {
                // The relative file name resolves against the process's current directory, and
                // StreamWriter replaces any file already there.
                SaveOverlayPolygonToFile(owner.OverlayObjectList, "overlayPolygons.xml");
            }
        }

        /// <summary>
        /// Keeps only the polygons from the list and writes them as one XML array. The result holds
        /// the same instances as the input, not copies. The loop variable is typed OverlayObj, so
        /// every element must be an OverlayObj or the foreach cast throws. A null list throws, and
        /// a list without polygons writes an empty list element.
        /// </summary>
        public static void SaveOverlayPolygonToFile(List<IOverlayObj> overList, string fileName)
        {
            List<OverlayObjPolygon> clonedOverlayObjectList = new List<OverlayObjPolygon>();
            foreach (OverlayObj anOverlayObject in overList)
            {
                if (anOverlayObject is OverlayObjPolygon)
                {
                    clonedOverlayObjectList.Add((OverlayObjPolygon)anOverlayObject);
                }
            }
          // The serializer is built for List<OverlayObjPolygon>, so only the public members that
          // XmlSerializer handles on that type reach the file.
          XmlSerializer mySerializer =
            new XmlSerializer(typeof(List<OverlayObjPolygon>));
          // These handlers only write a line to the console; they do not stop or change the
          // process.
          mySerializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
          mySerializer.UnknownAttribute += new
            XmlAttributeEventHandler(serializer_UnknownAttribute);
          // The using block disposes the writer even if Serialize throws, so the file handle is
          // released in that case too.
          using (TextWriter writer = new StreamWriter(fileName))
          {
              mySerializer.Serialize(writer, clonedOverlayObjectList);
              writer.Close();
          }
           
        }

        static void serializer_UnknownNode
          (object sender, XmlNodeEventArgs e)
        {
          // Writes the node name and its text, separated by a tab.
          Console.WriteLine("Unknown Node:" +
              e.Name + "\t" + e.Text);
        }
        static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
          System.Xml.XmlAttribute attr = e.Attr;
          // Writes the attribute as name='value'.
          Console.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
        }

        /// <summary>
        /// Flips the owner's overlay visibility and redraws. The label is chosen from the state
        /// before the flip: if overlays are on now, they are about to go off, so the label becomes
        /// "Show Overlay Objects". If the owner itself is the sender, only the flip and the refresh
        /// happen, and no label is changed.
        /// </summary>
        public static void HideShowOverlayObjects(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            if (sender is NorrotraMenuItem)
            {
                if (owner.OverlayOn)
                {
                    ((NorrotraMenuItem)sender).Text = "Show Overlay Objects";
                }
                else
                {
                    ((NorrotraMenuItem)sender).Text = "Hide Overlay Objects";
                }
            }
            owner.OverlayOn = !owner.OverlayOn;
            // A null object with the refresh command asks the owner to redraw, so the new
            // visibility shows at once.
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.refresh);
        }

        /// <summary>
        /// The starting label reflects OverlayOn at build time, so a menu built while overlays are
        /// hidden offers "Show". An owner that is not an IImageOwner gets the "Hide" label, but
        /// clicking that item throws in getImageOwner.
        /// </summary>
        public static NorrotraMenuItem HideOverlayObjectsMenuItem(object owner)
        {
            if (owner is IImageOwner)
            {
                IImageOwner owner2 = (IImageOwner)owner;
                if (owner2.OverlayOn)
                {
                    return new NorrotraMenuItem("Hide Overlay Objects", new EventHandler(CommenMenus.HideShowOverlayObjects), owner);
                }
                else
                {
                    return new NorrotraMenuItem("Show Overlay Objects", new EventHandler(CommenMenus.HideShowOverlayObjects), owner);
                }
            }
            else
            {
                return new NorrotraMenuItem("Hide Overlay Objects", new EventHandler(CommenMenus.HideShowOverlayObjects), owner);
            }
        }


        /// <summary>
        /// Accepts either the owner itself or a NorrotraMenuItem whose NorrotraOwner is the image
        /// owner. Any other sender type throws InvalidCastException instead of the
        /// ArgumentException below.
        /// </summary>
        public static IImageOwner getImageOwner(object sender)
        {
            if (sender is IImageOwner)
            {
                return (IImageOwner)sender;
            }
            else
            {
                // The sender is cast to NorrotraMenuItem before its owner is tested.
                if (((NorrotraMenuItem)sender).NorrotraOwner is IImageOwner)
                    return (IImageOwner)((NorrotraMenuItem)sender).NorrotraOwner;
                else
                    throw new ArgumentException("This menu operation can not be completed from the given sender.");
            }

        }

        /// <summary>
        /// Replaces the owner's image with a Bitmap read from the chosen file. "*.jpg" is only the
        /// initial name text in the dialog, with no filter set, so any file that GDI+ can decode is
        /// accepted. Cancelling the dialog, or an empty name, leaves the image unchanged.
        /// </summary>
        public static void LoadImage(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            OpenFileDialog odg = new OpenFileDialog();
            odg.FileName = "*.jpg";
            if (odg.ShowDialog() == DialogResult.OK)
            {
                string fileName = odg.FileName;
                if (fileName != "")
                {
                    owner.Image = new Bitmap(fileName);
                }
            }

        }

        /// <summary>
        /// Has no drawing or overlay dependency, which is why it sits in the File strip rather than
        /// the image context menu.
        /// </summary>
        public static NorrotraMenuItem LoadImageMenuItem(object owner)
        {
            return new NorrotraMenuItem("Load Image", new EventHandler(CommenMenus.LoadImage), owner);
        }

        /// <summary>
        /// The image is always encoded as JPEG, whatever extension the user types. If the owner has
        /// no image, nothing is saved.
        /// </summary>
        public static void SaveImage(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;
            if (image == null) return;
            SaveFileDialog saveDialog = new SaveFileDialog();

            // As in LoadImage, "*.jpg" is only the starting name shown in the dialog.
            saveDialog.FileName = "*.jpg";
            if (saveDialog.ShowDialog() == DialogResult.OK)
            {
                string fileName = saveDialog.FileName;
                if (fileName != "")
                {
                    image.Save(fileName, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }

        }

        public static NorrotraMenuItem SaveImageMenuItem(object owner)
        {
            return new NorrotraMenuItem("Save Image", new EventHandler(CommenMenus.SaveImage), owner);
        }

        /// <summary>
        /// Saves a rendered view, with overlays as the control draws them, as PNG. For a list owner
        /// the active control is used, and an owner that is itself an ImbadaImageControl is used
        /// directly. In both cases a clone is rendered at the image's own pixel size, not at the
        /// size shown on screen. Any other IImageOwner renders itself through its own
        /// ControlToImage.
        /// </summary>
        public static void SaveControlToImage(object sender, EventArgs e)
        {
            IImageOwner image = getImageOwner(sender);
            ImbadaImageControl norrotraControl = null;
            if (image is IImageListOwner)
            {
                IImageListOwner owner = (IImageListOwner)image;
                // The cast throws if the active control is not an ImbadaImageControl.
                norrotraControl = (ImbadaImageControl)owner.ActiveImbadaImageControl;
            }
            else if (image is ImbadaImageControl)
            {
                norrotraControl = (ImbadaImageControl)image;
            }
            if (norrotraControl != null)
            {
                // Working on a clone lets its Size be changed for the capture without resizing the
                // control shown on screen.
                ImbadaImageControl controlClone = norrotraControl.Clone();
                if(controlClone.Image!=null)
                {
                    // With a 1920x1080 image the clone becomes 1920x1080, so the PNG has the
                    // image's resolution. Without an image, the clone keeps the size it was cloned
                    // with.
                    controlClone.Size = controlClone.Image.Size;
                }
                // UpdateScale runs after the resize, so the scale is computed for the new size.
                controlClone.UpdateScale();
                // The clone is made visible and shown before ControlToImage is called.
                controlClone.Visible = true;
                controlClone.Show();
                // The screenshot is disposed when the using block ends, whether or not the user
                // saves.
                using (Bitmap screenShot = controlClone.ControlToImage())
                {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.FileName = "*.png";
                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        string fileName = saveDialog.FileName;
                        if (fileName != "")
                        {
                            screenShot.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                    screenShot.Dispose();
                }
                // Disposing the clone releases its window resources once the capture is done.
                controlClone.Dispose();
            }
            else
            {
                // Fallback when no ImbadaImageControl was found: the owner renders itself at its
                // current size.
                using (Bitmap screenShot = image.ControlToImage())
                {
                    SaveFileDialog saveDialog = new SaveFileDialog();
                    saveDialog.FileName = "*.png";
                    if (saveDialog.ShowDialog() == DialogResult.OK)
                    {
                        string fileName = saveDialog.FileName;
                        if (fileName != "")
                        {
                            screenShot.Save(fileName, System.Drawing.Imaging.ImageFormat.Png);
                        }
                    }
                    screenShot.Dispose();
                }
            }
        }

        public static NorrotraMenuItem SaveControlToImageMenuItem(object owner)
        {
            return new NorrotraMenuItem("Save Control to Image", new EventHandler(CommenMenus.SaveControlToImage), owner);
        }

        /// <summary>
        /// Opens a new form showing the same image. Its overlay list is a new List with the same
        /// object references, so adding or removing entries in one list does not change the other's
        /// membership. A null overlay list is not passed on.
        /// </summary>
        private static void OpenImageInNewFormWithOverlays(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            ImbadaImageForm imageForm = new ImbadaImageForm();

            Bitmap image = owner.Image;
            imageForm.Image = image;
            if (owner.OverlayObjectList != null)
            {
                imageForm.OverlayObjectList = new List<IOverlayObj>(owner.OverlayObjectList);
            }
            imageForm.Show();
        }

        public static NorrotraMenuItem OpenImageInNewFormWithOverlaysMenuItem(object owner)
        {
            return new NorrotraMenuItem("Open in new Form", new EventHandler(OpenImageInNewFormWithOverlays), owner);
        }

        /// <summary>
        /// Same as above without overlays; its menu item uses the identical "Open in new Form"
        /// caption.
        /// </summary>
        private static void OpenImageInNewForm(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;

            new ImbadaImageForm() { Image = image }.Show();
        }

        public static NorrotraMenuItem OpenImageInNewFormMenuItem(object owner)
        {
            return new NorrotraMenuItem("Open in new Form", new EventHandler(OpenImageInNewForm), owner);
        }

        /// <summary>
        /// Each draw handler follows one pattern: build a new, empty overlay object of one shape
        /// and hand it to the owner with the draw command. The owner's InteractiveEditObject takes
        /// over from there, so one click starts a new, separate object each time.
        /// </summary>
        public static void InteractiveDrawLine(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            IOverlayObj line = new OverlayObjLine();
            owner.InteractiveEditObject(line, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawLineMenuItem(object owner)
        {
            return new NorrotraMenuItem("Draw line", new EventHandler(InteractiveDrawLine), owner);
        }

        public static void InteractiveDrawAngledRectangle(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            // The menu caption for this item reads "Draw angled rectangel" as written.
            IOverlayObj angledRectangle = new OverlayObjAngledRectangle();
            owner.InteractiveEditObject(angledRectangle, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawAngledRectangleMenuItem(object owner)
        {
            return new NorrotraMenuItem("Draw angled rectangel", new EventHandler(InteractiveDrawAngledRectangle), owner);
        }

        public static void InteractiveOverlayImage(object sender, EventArgs e)
        {

            OverlayObjImage overlayImage = new OverlayObjImage();
            overlayImage.TheBitmap = new Bitmap(@"D:\Temp\golf.jpg");

        }

        private static NorrotraMenuItem InteractiveOverlayImageMenuItem(object owner)
        {
            return new NorrotraMenuItem("Overlay image", new EventHandler(CommenMenus.InteractiveOverlayImage), owner);
        }

        public static void InteractiveDrawClosedPolygon(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            // A polygon object is passed here, so polygons drawn through this item are the ones
            // SaveOverlayPolygonToFile keeps.
            IOverlayObj polygon = new OverlayObjPolygon();
            owner.InteractiveEditObject(polygon, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawClosedPolygonMenuItem(object owner)
        {
            return new NorrotraMenuItem("Draw closed polygon", new EventHandler(InteractiveDrawClosedPolygon), owner);
        }

        public static void InteractiveDrawCircle(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            IOverlayObj circel = new OverlayObjCircle();
            owner.InteractiveEditObject(circel, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawCircleMenuItem(object owner)
        {
            // Stored in a local only before being returned; the item is the same as with a direct
            // return.
            NorrotraMenuItem imi = new NorrotraMenuItem("Draw circle", new EventHandler(InteractiveDrawCircle), owner);

            return imi;
        }

        public static void InteractiveDrawPoint(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            IOverlayObj point = new OverlayObjPoint();
            owner.InteractiveEditObject(point, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawPointMenuItem(object owner)
        {
            // The object initializer sets the shortcut on the returned item, so Ctrl+C triggers
            // drawing a point whenever this item is in an active menu.
            return new NorrotraMenuItem("Draw point", new EventHandler(InteractiveDrawPoint), owner)
            {
                ShortcutKeys = CommenMenus.Shortcut_KEYS_EDIT_OBJECT_DRAW_POINT,// setting shortcut keys
                ShowShortcutKeys = true
            };
        }

        /// <summary>
        /// The method name puts "Horizontal" before "Draw", unlike the other draw handlers; the
        /// menu item below points to it.
        /// </summary>
        public static void InteractiveHorizontalDrawLine(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            IOverlayObj horizonLine = new OverlayObjHorizontalLine();
            owner.InteractiveEditObject(horizonLine, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawHorizontalLineMenuItem(object owner)
        {
            return new NorrotraMenuItem("Draw a horizontal line", new EventHandler(InteractiveHorizontalDrawLine), owner);
        }

        public static void InteractiveDrawVerticalLine(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            IOverlayObj verticalLine = new OverlayObjVerticalLine();
            owner.InteractiveEditObject(verticalLine, InteractiveOverlayEditCommands.draw);
        }

        public static NorrotraMenuItem InteractiveDrawVerticalLineMenuItem(object owner)
        {
            return new NorrotraMenuItem("Draw a vertical line", new EventHandler(InteractiveDrawVerticalLine), owner);
        }

        /// <summary>
        /// The edit handlers pass null as the object, leaving the owner to decide which overlay the
        /// command applies to.
        /// </summary>
        public static void InteractiveDeleteOverlayObject(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.delete);
        }

        public static NorrotraMenuItem InteractiveDeleteOverlayObjectMenuItem(object owner)
        {
            return new NorrotraMenuItem("Delete overlay object", new EventHandler(InteractiveDeleteOverlayObject), owner)
            {
                ShortcutKeys = SHORTCUT_KEYS_EDIT_OBJECT_DELETE_OBJECT, // setting shortcut keys
                ShowShortcutKeys = true
            };

        }

        public static void InteractiveDeleteOverlayObjectContinously(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            // Sends deleteContinously, a separate command from the single delete above.
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.deleteContinously);
        }

        public static NorrotraMenuItem InteractiveDeleteOverlayObjectContinouslyMenuItem(object owner)
        {
            NorrotraMenuItem imi = new NorrotraMenuItem("Delete overlay objects continously", new EventHandler(InteractiveDeleteOverlayObjectContinously), owner);
            return imi;
        }



        public static void InteractiveSelectOverlayObject(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.select);
        }

        public static NorrotraMenuItem InteractiveSelectOverlayObjectMenuItem(object owner)
        {
            return new NorrotraMenuItem("Select overlay object", new EventHandler(InteractiveSelectOverlayObject), owner)
            {
                ShortcutKeys = Shortcut_KEYS_EDIT_OBJECT_SELECT_OBJECT,// setting shortcut keys
                ShowShortcutKeys = true
            };
        }

        public static void InteractiveMoveOverlayObject(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            // Sends moveStart, not a plain move; the owner handles the rest of the move.
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.moveStart);
        }

        public static NorrotraMenuItem InteractiveMoveOverlayObjectMenuItem(object owner)
        {
            return new NorrotraMenuItem("Move overlay object", new EventHandler(InteractiveMoveOverlayObject), owner)
            {
                ShortcutKeys = Shortcut_KEYS_EDIT_OBJECT_MOVE_OBJECT,// setting shortcut keys
                ShowShortcutKeys = true
            };
        }



        public static void InteractiveEditOverlayObject(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            owner.InteractiveEditObject(null, InteractiveOverlayEditCommands.edit);
        }

        public static NorrotraMenuItem InteractiveEditOverlayObjectMenuItem(object owner)
        {
            return new NorrotraMenuItem("Edit overlay object", new EventHandler(InteractiveEditOverlayObject), owner)
            {
                ShortcutKeys = Shortcut_KEYS_EDIT_OBJECT_EDIT_OBJECT,// setting shortcut keys
                ShowShortcutKeys = true
            };
        }

        /// <summary>
        /// Reads the owner's image with EXIFextractor, passing " " as its second argument, and
        /// lists the Properties hashtable in a new table form. Unlike the histogram handlers, this
        /// method does not check for a null image first.
        /// </summary>
        private static void ShowExifInfo(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;
            EXIFextractor er = new EXIFextractor(ref image, " ");

            TableViewForm tableViewForm = new TableViewForm();
            tableViewForm.AddHashTable(er.Properties);
            tableViewForm.Show();
        }

        public static NorrotraMenuItem ShowExifMenuItem(object owner)
        {
            return new NorrotraMenuItem("Show Exif", new EventHandler(CommenMenus.ShowExifInfo), owner);
        }

        /// <summary>
        /// Shows nothing when the owner has no image. Otherwise it builds an intensity histogram
        /// from the whole bitmap, passing null as the second argument, and plots it in a new,
        /// non-modal plot form.
        /// </summary>
        private static void ShowIntensityHistogram(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;

            if (image != null)
            {
                ImbadaPlotForm norrotraPlotForm = new ImbadaPlotForm();
                norrotraPlotForm.PlotTitle = "Intensity";

                Histogram intensityHistogram = Histogram.IntensityHistogramFromBitmap(image, null);
                norrotraPlotForm.Plot = intensityHistogram.GetHistogramPlot();
                // remove negative values on y axis!
                norrotraPlotForm.PlotSurface2D1.YAxis1.WorldMin = 0;
                norrotraPlotForm.RefreshAndShow();
            }
        }

        public static NorrotraMenuItem ShowIntensityHistogramMenuItem(object owner)
        {
            return new NorrotraMenuItem("Intensity Histogram", new EventHandler(CommenMenus.ShowIntensityHistogram), owner);
        }

        /// <summary>
        /// Same steps as the intensity histogram, but with an early return for a missing image,
        /// which has the same effect as the null test used there.
        /// </summary>
        private static void ShowHueHistogram(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;

            if (image == null) return;

            ImbadaPlotForm norrotraPlotForm = new ImbadaPlotForm();
            norrotraPlotForm.PlotTitle = "Hue";
            Histogram hueHistogram = Histogram.HueHistogramFromBitmap(image, null);
            norrotraPlotForm.Plot = hueHistogram.GetHistogramPlot();
            // remove negative values on y axis!
            norrotraPlotForm.PlotSurface2D1.YAxis1.WorldMin = 0;
            norrotraPlotForm.RefreshAndShow();

        }

        public static NorrotraMenuItem ShowHueHistogramMenuItem(object owner)
        {
            return new NorrotraMenuItem("Hue Histogram", new EventHandler(CommenMenus.ShowHueHistogram), owner);
        }

        /// <summary>
        /// Mirrors the intensity histogram, with the saturation histogram and title.
        /// </summary>
        private static void ShowSaturationHistogram(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            Bitmap image = owner.Image;

            if (image != null)
            {
                ImbadaPlotForm norrotraPlotForm = new ImbadaPlotForm();
                norrotraPlotForm.PlotTitle = "Saturation";

                Histogram satHistogram = Histogram.SatHistogramFromBitmap(image, null);
                norrotraPlotForm.Plot = satHistogram.GetHistogramPlot();
                // remove negative values on y axis!
                norrotraPlotForm.PlotSurface2D1.YAxis1.WorldMin = 0;
                norrotraPlotForm.RefreshAndShow();
            }
        }

        public static NorrotraMenuItem ShowSaturationHistogramMenuItem(object owner)
        {
            return new NorrotraMenuItem("Saturation Histogram", new EventHandler(CommenMenus.ShowSaturationHistogram), owner);
        }

        /// <summary>
        /// Only an owner that is itself an ImbadaImageControl opens the zoom form. Any other owner,
        /// including a list owner, makes the click do nothing.
        /// </summary>
        private static void ShowNorrotraZoomForm(object sender, EventArgs e)
        {
            IImageOwner owner = getImageOwner(sender);
            if (owner is ImbadaImageControl)
            {
                ImbadaImageZoomForm imageForm = new ImbadaImageZoomForm();
                imageForm.AddImageControlToParallelControl((ImbadaImageControl)owner);
                imageForm.Show();
            }
        }

        public static NorrotraMenuItem ShowNorrotraZoomFormMenuItem(object owner)
        {
            return new NorrotraMenuItem("Zoom Form", new EventHandler(ShowNorrotraZoomForm), owner);
        }

        /// <summary>
        /// Only a NorrotraMenuItem sender is accepted, and its owner must be a Form; any other
        /// owner raises ArgumentException.
        /// </summary>
        public static void CloseForm(object sender, EventArgs e)
        {
            if (((NorrotraMenuItem)sender).NorrotraOwner is Form)
            {
                ((Form)((NorrotraMenuItem)sender).NorrotraOwner).Close();
            }
            else
            {
                throw new ArgumentException("This menu operation can not be completed from the given sender.");
            }
        }

        public static NorrotraMenuItem CloseFormMenuItem(object owner)
        {
            return new NorrotraMenuItem("Close", new EventHandler(CloseForm), owner);
        }

        #endregion NorrotraMenuItems

        #region NorrotraProcessingMenues

        /// <summary>
        /// Builds the playback menu in a fixed order: play/pause, slow/fast, -1, +1, -100, +100,
        /// processing, direction. Several builders cast the owner to IImageProcessingThreadOwner at
        /// once to choose their starting text, so a wrong owner type fails while the menu is built,
        /// not on click.
        /// </summary>
        public static NorrotraMenu getStandartNorrotraProcessingMenu(object owner)
        {
            NorrotraMenu icm = new NorrotraMenu();
            icm.Add(CommenMenus.PlayPauseMenuItem(owner));
            icm.Add(CommenMenus.SlowFastMenuItem(owner));
            icm.Add(CommenMenus.OneStepBackwardMenuItem(owner));
            icm.Add(CommenMenus.OneStepForwardMenuItem(owner));
            icm.Add(CommenMenus.ManyStepBackwardMenuItem(owner));
            icm.Add(CommenMenus.ManyStepForwardMenuItem(owner));
            icm.Add(CommenMenus.ProceesingMenuItem(owner));
            icm.Add(CommenMenus.PlayingDirectionMenuItem(owner));
            return icm;
        }

        /// <summary>
        /// Clearing first lets this be called again on the same parent item to rebuild the entries
        /// without duplicating them.
        /// </summary>
        public static void addStandartNorrotraProcessingMenu(NorrotraMenuItem aNorrotraMenuItem, object owner)
        {
            aNorrotraMenuItem.DropDownItems.Clear();

            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.PlayPauseMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.SlowFastMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.OneStepBackwardMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.OneStepForwardMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.ManyStepBackwardMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.ManyStepForwardMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.ProceesingMenuItem(owner));
            aNorrotraMenuItem.DropDownItems.Add(CommenMenus.PlayingDirectionMenuItem(owner));
        }

        /// <summary>
        /// Same items as above, set through a collection initializer on DropDownItems of a plain
        /// ToolStripMenuItem whose text is "Processing".
        /// </summary>
        public static ToolStripMenuItem GetStandartProcessingMenuStrip(object owner)
        {
            return new ToolStripMenuItem()
            {
                DropDownItems = {
                    CommenMenus.PlayPauseMenuItem(owner),
                    CommenMenus.SlowFastMenuItem(owner),
                    CommenMenus.OneStepBackwardMenuItem(owner),
                    CommenMenus.OneStepForwardMenuItem(owner),
                    CommenMenus.ManyStepBackwardMenuItem(owner),
                    CommenMenus.ManyStepForwardMenuItem(owner),
                    CommenMenus.ProceesingMenuItem(owner),
                    CommenMenus.PlayingDirectionMenuItem(owner)
                },
                Text = CommenMenus.BUTTON_TEXT_PROCESSING
            };
        }

        /// <summary>
        /// Unlike getImageOwner, this accepts only a NorrotraMenuItem as sender.
        /// </summary>
        private static IImageProcessingThreadOwner getImageProcessing(object sender)
        {
            // The sender is cast directly, so a non-menu sender throws InvalidCastException.
            if (((NorrotraMenuItem)sender).NorrotraOwner is IImageProcessingThreadOwner)
                return (IImageProcessingThreadOwner)((NorrotraMenuItem)sender).NorrotraOwner;
            else
                throw new ArgumentException("This menu operation can not be completed from the given sender.");
        }
        #region PlayPause

        /// <summary>
        /// The order matters: the thread is toggled first and the label is read afterwards, so the
        /// label names the action now available, for example "Pause" while playing.
        /// </summary>
        private static void PlayPauseButtonChanged(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.playPause();
            ((NorrotraMenuItem)sender).Text = CommenMenus.setPlayPauseButtonText(imageProcessingThreadOwner);
        }

        /// <summary>
        /// Returns the next action: "Pause" while VideoPlay is true, "Play" otherwise.
        /// </summary>
        private static string setPlayPauseButtonText(IImageProcessingThreadOwner imageProcessingThreadOwner)
        {
            if (imageProcessingThreadOwner.ImageProcessingThread.VideoPlay)
            {
                return CommenMenus.BUTTON_TEXT_PAUSE;
            }
            else
            {
                return CommenMenus.BUTTON_TEXT_PLAY;
            }
        }

        public static NorrotraMenuItem PlayPauseMenuItem(object owner)
        {
            // The owner is cast for the starting label before the item exists, and the new item
            // also replaces the shared menuItem field.
            menuItem = new NorrotraMenuItem(CommenMenus.setPlayPauseButtonText((IImageProcessingThreadOwner)owner), new EventHandler(PlayPauseButtonChanged), owner);
            menuItem.ShortcutKeys = CommenMenus.SHORTCUT_KEYS_PROCESSING_TOGGLE_PLAY_PAUSE;
            menuItem.ShowShortcutKeys = true;
            return menuItem;
        }

        #endregion PlayPause

        #region SlowFast

        /// <summary>
        /// Toggles the speed and then refreshes the label from the new state.
        /// </summary>
        private static void SlowFastButtonChanged(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.slowFast();
            ((NorrotraMenuItem)sender).Text = CommenMenus.setSlowFastButtonText(imageProcessingThreadOwner);
        }

        /// <summary>
        /// Unlike play/pause, this label names the current mode: "Slow" while VideoSlow is true,
        /// "Fast" otherwise.
        /// </summary>
        private static string setSlowFastButtonText(IImageProcessingThreadOwner imageProcessingThreadOwner)
        {
            if (imageProcessingThreadOwner.ImageProcessingThread.VideoSlow)
            {
                return CommenMenus.BUTTON_TEXT_SLOW;
            }
            else
            {
                return CommenMenus.BUTTON_TEXT_FAST;
            }
        }

        public static NorrotraMenuItem SlowFastMenuItem(object owner)
        {
            return new NorrotraMenuItem(CommenMenus.setSlowFastButtonText((IImageProcessingThreadOwner)owner), new EventHandler(SlowFastButtonChanged), owner);
        }

        #endregion SlowFast

        #region Processing

        /// <summary>
        /// Inverts ImageProcessingOn directly on the thread and relabels from the new value.
        /// </summary>
        private static void ProcessingButtonChanged(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.ImageProcessingOn = !imageProcessingThreadOwner.ImageProcessingThread.ImageProcessingOn;
            ((NorrotraMenuItem)sender).Text = CommenMenus.setProcessingButtonText(imageProcessingThreadOwner);
        }

        /// <summary>
        /// While processing is on, the label offers "Stop Processing"; while off, it reads
        /// "Processing".
        /// </summary>
        private static string setProcessingButtonText(IImageProcessingThreadOwner imageProcessingThreadOwner)
        {
            if (imageProcessingThreadOwner.ImageProcessingThread.ImageProcessingOn)
            {
                return CommenMenus.BUTTON_TEXT_NOT_PROCESSING;
            }
            else
            {
                return CommenMenus.BUTTON_TEXT_PROCESSING;
            }
        }

        public static NorrotraMenuItem ProceesingMenuItem(object owner)
        {
            return new NorrotraMenuItem(CommenMenus.setProcessingButtonText((IImageProcessingThreadOwner)owner), new EventHandler(CommenMenus.ProcessingButtonChanged), owner);
        }

        #endregion Processing

        #region Direction

        /// <summary>
        /// Inverts VideoForward and relabels from the new value.
        /// </summary>
        private static void PlayingDirectionChanged(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.VideoForward = !imageProcessingThreadOwner.ImageProcessingThread.VideoForward;
            ((NorrotraMenuItem)sender).Text = CommenMenus.setPlayingDirectionButtonText(imageProcessingThreadOwner);
        }

        /// <summary>
        /// Names the direction a click would switch to: "Forward" while running backward,
        /// "Backward" while running forward.
        /// </summary>
        private static string setPlayingDirectionButtonText(IImageProcessingThreadOwner imageProcessingThreadOwner)
        {
            if (!imageProcessingThreadOwner.ImageProcessingThread.VideoForward)
            {
                return CommenMenus.BUTTON_TEXT_FORWARD;
            }
            else
            {
                return CommenMenus.BUTTON_TEXT_BACKWARD;
            }
        }

        public static NorrotraMenuItem PlayingDirectionMenuItem(object owner)
        {
            return new NorrotraMenuItem(CommenMenus.setPlayingDirectionButtonText((IImageProcessingThreadOwner)owner), new EventHandler(PlayingDirectionChanged), owner);
        }

        #endregion Direction

        #region OneFrame

        /// <summary>
        /// Moves a single frame through the thread; no label changes, so these items keep fixed
        /// captions.
        /// </summary>
        private static void OneStepForward(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.oneStepForward();
        }

        public static NorrotraMenuItem OneStepForwardMenuItem(object owner)
        {
            // Ctrl+Right as derived above, shown next to the "+1" caption.
            return new NorrotraMenuItem(CommenMenus.BUTTON_TEXT_PLUS_SINGLE_FRAME, new EventHandler(OneStepForward), owner)
            {
                ShortcutKeys = CommenMenus.SHORTCUT_KEYS_PROCESSING_PLUS_SINGLE_FRAME,
                ShowShortcutKeys = true
            };

        }

        private static void OneStepBackward(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            imageProcessingThreadOwner.ImageProcessingThread.oneStepBackward();
        }

        public static NorrotraMenuItem OneStepBackwardMenuItem(object owner)
        {
            // Ctrl+Left as derived above, shown next to the "-1" caption.
            return new NorrotraMenuItem(CommenMenus.BUTTON_TEXT_MINUS_SINGLE_FRAME, new EventHandler(OneStepBackward), owner)
            {
                ShortcutKeys  = CommenMenus.SHORTCUT_KEYS_PROCESSING_MINUS_SINGLE_FRAME,
                ShowShortcutKeys = true
            };
        }
        #endregion OneFrame

        #region ManyFrames

        private static void ManyStepForward(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            // The step of 100 matches the "+100" caption; changing one means changing the other.
            imageProcessingThreadOwner.ImageProcessingThread.StepForward(100);
        }

        public static NorrotraMenuItem ManyStepForwardMenuItem(object owner)
        {
            return new NorrotraMenuItem(CommenMenus.BUTTON_TEXT_PLUS_MANY_FRAMES, new EventHandler(CommenMenus.ManyStepForward), owner);
        }

        private static void ManyStepBackward(object sender, EventArgs e)
        {
            IImageProcessingThreadOwner imageProcessingThreadOwner = getImageProcessing(sender);
            // The step of 100 matches the "-100" caption.
            imageProcessingThreadOwner.ImageProcessingThread.StepBackward(100);
        }

        public static NorrotraMenuItem ManyStepBackwardMenuItem(object owner)
        {
            return new NorrotraMenuItem(CommenMenus.BUTTON_TEXT_MINUS_MANY_FRAMES, new EventHandler(ManyStepBackward), owner);
        }
        #endregion ManyFrames

        #endregion NorrotraProcessingMenues

        /// <summary>
        /// Same pattern as getImageProcessing, but requires an owner that is an IImageListOwner.
        /// </summary>
        private static IImageListOwner getImageListOwner(object sender)
        {
            if (((NorrotraMenuItem)sender).NorrotraOwner is IImageListOwner)
                return (IImageListOwner)((NorrotraMenuItem)sender).NorrotraOwner;
            else
                throw new ArgumentException("This menu operation can not be completed from the given sender.");
        }

        #region ImageListMenus
        /// <summary>
        /// Lists one item per image control and stores each dictionary key in Tag, so that a click
        /// can activate that control. The owner must be a NorrotraMenuItem whose owner is an
        /// IImageListOwner.
        /// </summary>
        public static NorrotraContextMenu getImageListContextMenu(object owner)
        {
            // The owner argument itself is resolved here, so the owner passed in must be a
            // NorrotraMenuItem, not the list owner.
            IImageListOwner aImageListOwner = CommenMenus.getImageListOwner(owner);
            NorrotraContextMenu norrotraContextMenu = new NorrotraContextMenu();
            NorrotraMenuItem norrotraMenuItem;
            IImbadaImageControl imageControlContainer;
            foreach (string imageControlKeys in aImageListOwner.ImbadaDisplayImageList.ImageControlList.Keys)
            {

                imageControlContainer = aImageListOwner.ImbadaDisplayImageList[imageControlKeys];
                // The items are bound to the list owner itself, which is what
                // ActivateImageContainer later finds through getImageListOwner.
                norrotraMenuItem = new NorrotraMenuItem(imageControlContainer.DisplayName, new EventHandler(ActivateImageContainer), aImageListOwner);
                // The dictionary key, not the display name, goes into Tag, because display names
                // are not used as keys here and activation needs the key.
                norrotraMenuItem.Tag = imageControlKeys;
                norrotraContextMenu.Add(norrotraMenuItem);
            }
            return norrotraContextMenu;
        }

        /// <summary>
        /// Rebuilds a drop-down listing "Add Image", a separator, and one entry per image control,
        /// with the active one checked. aNorrotraMenuItem must be owned by an IImageListOwner, and
        /// the owner argument becomes the owner of the new entries, so it must be one too for
        /// clicks to work.
        /// </summary>
        public static void addImageListMenu(NorrotraMenuItem aNorrotraMenuItem, object owner) 
        {
            // Clearing first lets this run again whenever the image list changes, without
            // duplicating entries.
            aNorrotraMenuItem.DropDownItems.Clear();
            aNorrotraMenuItem.DropDownItems.Add(new NorrotraMenuItem("Add Image", new EventHandler(AddImabadaImageControl), owner));
            aNorrotraMenuItem.DropDownItems.Add(new ToolStripSeparator());
            IImageListOwner aImageListOwner = getImageListOwner(aNorrotraMenuItem);
            IImbadaImageControl imageControlContainer;
            NorrotraMenuItem norrotraMenuItem;
            foreach (string imageControlKeys in aImageListOwner.ImbadaDisplayImageList.ImageControlList.Keys)
            {

                imageControlContainer = aImageListOwner.ImbadaDisplayImageList[imageControlKeys];
                norrotraMenuItem = new NorrotraMenuItem(imageControlContainer.DisplayName, new EventHandler(ActivateImageContainer), owner);
                norrotraMenuItem.Tag = imageControlKeys;
                // Compares the key with the active control's DisplayNameKey, so exactly one entry
                // is checked when the keys match. With a non-empty list, an active control must
                // exist or this line throws.
                if (imageControlKeys == aImageListOwner.ActiveImbadaImageControl.DisplayNameKey)
                {
                    norrotraMenuItem.Checked = true;
                }
                else
                {
                    norrotraMenuItem.Checked = false;
                }
                aNorrotraMenuItem.DropDownItems.Add(norrotraMenuItem);
            }

        }

        /// <summary>
        /// Reads the key stored in Tag while the menu was built and makes that control active. An
        /// item without a string Tag fails the cast.
        /// </summary>
        private static void ActivateImageContainer(object sender, EventArgs e)
        {
            IImageListOwner imageListOwner = getImageListOwner(sender);
            string key = (string)(((NorrotraMenuItem)sender).Tag);
            imageListOwner.SetImageContainerActive(key);
        }

        private static void AddImabadaImageControl(object sender, EventArgs e)
        {
            IImageListOwner imageListOwner = CommenMenus.getImageListOwner(sender);
            // The form gets the list owner and opens non-modally, so the menu returns at once.
            AddImbadaImageControlForm aNorrotraImageControlForm = new AddImbadaImageControlForm(imageListOwner);
            aNorrotraImageControlForm.Show();
        }
        #endregion ImageListMenus




        /// <summary>
        /// Builds the "File" strip: Load, Save, Save Control to Image and Close. The first three
        /// resolve the owner as an IImageOwner, while Close requires a Form, so the owner should be
        /// both for every entry to work.
        /// </summary>
        public static ToolStripMenuItem GetStandartFileMenuStrip(object owner)
        {
            ToolStripMenuItem stripMenuItem = new ToolStripMenuItem();
            stripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { CommenMenus.LoadImageMenuItem(owner), 
                                                                        CommenMenus.SaveImageMenuItem(owner), 
                                                                        CommenMenus.SaveControlToImageMenuItem(owner),
                                                                        CommenMenus.CloseFormMenuItem(owner)});
            stripMenuItem.Text = "File";
            return stripMenuItem;

        }
    }
}
