/*
 * Drives the GuiTools image viewer forms and controls through their menus and through protected
 * event handlers called by reflection, then checks images, overlays, secondary forms and
 * callbacks. Helpers build a black test bitmap with a white rectangle in the middle, search menu
 * and control trees depth first, fake left clicks, and build a JPEG that carries an EXIF block.
 * Tests that open extra forms look them up in Application.OpenForms and close them in finally
 * blocks. Files written to the temp folder are deleted the same way.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GuiTools;
using GuiTools.Menu;
using GuiTools.OverlayObjects;
using Interfaces;
using Xunit;


namespace Enterprise.Tests.Part003
{
    /// <summary>
    /// Tests in one xUnit collection do not run in parallel with each other. The lookups below that
    /// use Single on Application.OpenForms rely on this, so they see only forms opened by the
    /// running test, provided every test in the collection closes its own.
    /// </summary>
    [Collection("Part003.WinForms")]
    public class ImageViewerTests
    {
        /// <summary>
        /// Returns a width-by-height bitmap, black, with a white rectangle of half its size in the
        /// middle. For 200 by 100 the rectangle starts at (50, 25) and is 100 by 50. Integer
        /// division rounds odd sizes down. The caller owns the bitmap.
        /// </summary>
        internal static Bitmap TestImage(int width, int height)
        {
            var bmp = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Black);
                g.FillRectangle(Brushes.White, width / 4, height / 4, width / 2, height / 2);
            }
            return bmp;
        }

        /// <summary>
        /// Searches the menu tree depth first, checking each item before its drop-down, and returns
        /// the first ToolStripMenuItem whose Text matches exactly, or null. Items of any other kind
        /// are skipped together with anything beneath them.
        /// </summary>
        internal static ToolStripMenuItem FindItem(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                var menuItem = item as ToolStripMenuItem;
                if (menuItem == null) continue;
                if (menuItem.Text == text) return menuItem;
                ToolStripMenuItem found = FindItem(menuItem.DropDownItems, text);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Control.OnMouseDown is protected, so it is called by reflection. Handlers then see a
        /// single left click at (x, y) in control coordinates, without any window message being
        /// sent.
        /// </summary>
        internal static void MouseDown(Control control, int x, int y)
        {
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        [Fact]
        public void ViewerShowsImage_DrawsLineFromMenu_AndShowsHistogram()
        {
            using (var form = new ImbadaImageForm())
            {
                form.Show();
                form.Image = TestImage(200, 100);
                // DoEvents lets queued window messages be handled before the active control and
                // its image are inspected.
                Application.DoEvents();

                var control = (ImbadaImageControl)form.ActiveImbadaImageControl;
                Assert.Equal(new Size(200, 100), control.Image.Size);

                MenuStrip menu = form.Controls.OfType<MenuStrip>().First();
                // Choosing Draw line puts the form into the draw command, which is checked next.
                // The two clicks that follow give the start and end of one line.
                FindItem(menu.Items, "Draw line").PerformClick();
                Assert.Equal(InteractiveOverlayEditCommands.draw, form.InteractiveOverlayEditCommand);

                MouseDown(control, 10, 20);
                MouseDown(control, 60, 40);

                // Single fails if the clicks made no line or more than one. The endpoints are kept
                // in image coordinates, so the expected values are the click points mapped back
                // through the control's scale transform, not the raw pixels.
                OverlayObjLine line = control.OverlayObjectList.OfType<OverlayObjLine>().Single();
                PointF start = control.ScaleTrans.invScalePointF(new PointF(10, 20));
                PointF end = control.ScaleTrans.invScalePointF(new PointF(60, 40));
                Assert.Equal(start, line.StartPoint);
                Assert.Equal(end, line.EndPoint);

                // The histogram opens a separate ImbadaPlotForm, which must be the only one open.
                FindItem(menu.Items, "Intensity Histogram").PerformClick();
                ImbadaPlotForm plot = Application.OpenForms.OfType<ImbadaPlotForm>().Single();
                // Closing the plot in finally stops a failing assertion from leaving the form open
                // for later tests in the collection.
                try
                {
                    Assert.Equal("Intensity", plot.PlotTitle);
                    Assert.Single(plot.PlotSurface2D1.Drawables);
                    Assert.Equal(0, plot.PlotSurface2D1.YAxis1.WorldMin);
                    Assert.True(plot.Visible);
                }
                finally
                {
                    plot.Close();
                }
            }
        }

        [Fact]
        public void ShowHideOverlayToggleFlipsOverlayAndAsksForRefresh()
        {
            using (var form = new ImbadaImageForm())
            {
                form.Show();
                form.Image = TestImage(50, 50);
                MenuStrip menu = form.Controls.OfType<MenuStrip>().First();
                bool before = form.OverlayOn;
                // The caption of this item depends on the current overlay state, so whichever of
                // the two captions is present is the one clicked.
                ToolStripMenuItem item = FindItem(menu.Items, "Hide Overlay Objects") ?? FindItem(menu.Items, "Show Overlay Objects");
                item.PerformClick();
                Assert.Equal(!before, form.OverlayOn);
                // Besides flipping OverlayOn, the click must also leave refresh as the form's edit
                // command.
                Assert.Equal(InteractiveOverlayEditCommands.refresh, form.InteractiveOverlayEditCommand);
            }
        }

        /// <summary>
        /// A small JPEG whose EXIF block (APP1, little-endian TIFF with one IFD) holds Make and
        /// Model.
        /// </summary>
        private static byte[] JpegWithExif(string make, string model)
        {
            // Both strings get a terminating NUL, so "TestMaker" gives 10 bytes and "Model 7"
            // gives 8. These counts go into each entry and decide where the next value starts.
            byte[] makeValue = System.Text.Encoding.ASCII.GetBytes(make + "\0");
            byte[] modelValue = System.Text.Encoding.ASCII.GetBytes(model + "\0");
            // The first ten bytes hold the TIFF header and the IFD's entry count. Offsets in the
            // entries below count from the start of this list.
            var tiff = new List<byte> { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0, 2, 0 };
            // Values begin after those 10 bytes, two 12-byte entries and the 4-byte link to the
            // next IFD: 10 + 24 + 4 = 38. So Make's text sits at offset 38 and Model's at 38 + 10
            // = 48.
            int valueOffset = 10 + 2 * 12 + 4;
            // Each entry is a ushort tag, the ushort type 2 (ASCII), an int count and an int
            // offset: 2 + 2 + 4 + 4 = 12 bytes. BitConverter writes them in the machine's byte
            // order, which is little-endian on x86 and x64 and so matches the header.
            foreach (var entry in new[] { Tuple.Create((ushort)0x010F, makeValue), Tuple.Create((ushort)0x0110, modelValue) })
            {
                tiff.AddRange(BitConverter.GetBytes(entry.Item1));
                tiff.AddRange(BitConverter.GetBytes((ushort)2));
                tiff.AddRange(BitConverter.GetBytes(entry.Item2.Length));
                tiff.AddRange(BitConverter.GetBytes(valueOffset));
                valueOffset += entry.Item2.Length;
            }
            // Four zero bytes end the IFD chain. The two values then follow in the order their
            // offsets assumed.
            tiff.AddRange(new byte[4]);
            tiff.AddRange(makeValue);
            tiff.AddRange(modelValue);

            var stream = new System.IO.MemoryStream();
            // A real JPEG made from the test bitmap supplies the image data. Its first two bytes
            // are the start-of-image marker.
            TestImage(32, 16).Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] jpeg = stream.ToArray();
            // The APP1 length counts its own two length bytes, the six-byte Exif identifier and
            // the TIFF block, but not the FF E1 marker. Here 56 TIFF bytes give 2 + 6 + 56 = 64.
            int length = 2 + 6 + tiff.Count;
            // The new segment goes straight after the start-of-image marker. Its length is written
            // high byte first, as JPEG segment lengths are.
            var file = new List<byte> { jpeg[0], jpeg[1], 0xFF, 0xE1, (byte)(length >> 8), (byte)length };
            file.AddRange(System.Text.Encoding.ASCII.GetBytes("Exif\0\0"));
            file.AddRange(tiff);
            // The rest of the original JPEG follows unchanged, without the two marker bytes
            // already copied.
            file.AddRange(jpeg.Skip(2));
            return file.ToArray();
        }

        [Fact]
        public void ShowExifListsTheTagsOfTheLoadedJpeg()
        {
            // A GUID in the file name keeps runs from colliding over one temp file; the finally
            // below deletes it.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part003_" + Guid.NewGuid().ToString("N") + ".jpg");
            System.IO.File.WriteAllBytes(path, JpegWithExif("TestMaker", "Model 7"));
            try
            {
                using (var form = new ImbadaImageForm())
                {
                    form.Show();
                    // As Load Image does with the chosen file.
                    form.Image = new Bitmap(path);
                    MenuStrip menu = form.Controls.OfType<MenuStrip>().First();
                    // Show Exif opens a TableViewForm listing the image's tags, and it must be the
                    // only one open.
                    FindItem(menu.Items, "Show Exif").PerformClick();
                    TableViewForm table = Application.OpenForms.OfType<TableViewForm>().Single();
                    try
                    {
                        // Each row becomes a pair of tag name and value, taken from its first two
                        // cells. ToDictionary throws if a name appears twice, which also fails the
                        // test.
                        Dictionary<string, object> rows = FindControl<DataGridView>(table).Rows.Cast<DataGridViewRow>()
                            .ToDictionary(row => (string)row.Cells[0].Value, row => row.Cells[1].Value);
                        Assert.Equal("TestMaker", rows["Make"]);
                        Assert.Equal("Model 7", rows["Model"]);
                    }
                    finally
                    {
                        table.Close();
                    }
                }
            }
            finally
            {
                System.IO.File.Delete(path);
            }
        }

        [Fact]
        public void ZoomFormAndParallelPanesOpenOnTwoImages()
        {
            // The two images differ in size, so a mix-up between source controls and their panes
            // shows up in the size checks.
            var first = new ImbadaImageControl { Image = TestImage(80, 60) };
            var second = new ImbadaImageControl { Image = TestImage(40, 30) };
            using (var zoomForm = new ImbadaImageZoomForm())
            {
                zoomForm.AddImageControlToParallelControl(first);
                zoomForm.AddImageControlToParallelControl(second);
                zoomForm.Show();
                // DoEvents lets the shown form's queued messages run before its panes are
                // inspected.
                Application.DoEvents();

                ImbadaParallelImagesControl panes = FindControl<ImbadaParallelImagesControl>(zoomForm);
                // Each added control gets its own pane. GetCorrespondingImageControl finds that
                // pane's image control from the source control.
                Assert.Equal(2, panes.TheImbadaParallelImageControls.Count);
                Assert.Equal(new Size(40, 30), panes.GetCorrespondingImageControl(second).Image.Size);
                Assert.Equal(new Size(80, 60), panes.GetCorrespondingImageControl(first).Image.Size);
            }
        }

        [Fact]
        public void EachNewFrameReleasesTheCopyOfTheOneBeforeAndDisposeTheLast()
        {
            var control = new ImbadaImageControl { Image = TestImage(80, 60) };
            Bitmap firstCopy = control.Image;
            control.Image = TestImage(40, 30);
            Bitmap secondCopy = control.Image;
            // A disposed GDI+ bitmap throws ArgumentException when its size is read. This checks
            // that setting the second image released the copy the control held of the first.
            Assert.Throws<ArgumentException>(() => firstCopy.Width);
            Assert.Equal(40, secondCopy.Width);

            // Disposing the control must also release its copy of the last image.
            control.Dispose();
            Assert.Throws<ArgumentException>(() => secondCopy.Width);
        }

        [Fact]
        public void RemovedParallelViewLetsLaterMouseLocationCallbacksRun()
        {
            var source = new ImbadaImageControl { Image = TestImage(80, 60) };
            using (var panes = new ImbadaParallelImagesControl())
            {
                // Adding the control to the pane set and then removing it must leave its own
                // mouse-move handling working.
                panes.AddImbadaParallelImageControl(source);
                panes.RemoveImbadaParallelImageControl(source);
                bool called = false;
                source.AddMouseLocationCallBack((s, p) => called = true);
                // OnMouseMove is protected, so it is called by reflection, with no button pressed,
                // at (5, 5). The callback added after the removal must run.
                typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(source, new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0) });
                Assert.True(called);
            }
        }

        [Fact]
        public void ClosedZoomFormLetsLaterMouseLocationCallbacksRun()
        {
            var source = new ImbadaImageControl { Image = TestImage(80, 60) };
            var zoomForm = new ImbadaImageZoomForm();
            zoomForm.AddImageControlToParallelControl(source);
            // Close on a shown modeless form also disposes it, which is why no using block wraps
            // the zoom form. The source control must still run callbacks added afterwards.
            zoomForm.Show();
            zoomForm.Close();
            bool called = false;
            source.AddMouseLocationCallBack((s, p) => called = true);
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(source, new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, 5, 0) });
            Assert.True(called);
        }

        [Fact]
        public void ArrowKeyCentresPanesWithDifferingTransformsOnTheSamePoint()
        {
            using (var panes = new ImbadaParallelImagesControl())
            {
                // Both panes show a 1000-by-1000 image of the same content, so the transform set
                // on the second pane is the only difference between them.
                panes.AddImbadaParallelImageControl(new ImbadaImageControl { Image = TestImage(1000, 1000) });
                panes.AddImbadaParallelImageControl(new ImbadaImageControl { Image = TestImage(1000, 1000) });
                NorrotraParallelImageControl first = panes.TheImbadaParallelImageControls[0];
                NorrotraParallelImageControl second = panes.TheImbadaParallelImageControls[1];
                // The second pane's point (x, y) is the shared point (x - 50, y - 20).
                second.TheTransform2D = new ElbeRen.Geometry.AffineTransform2D(1, 0, 0, 1, -50, -20);

                // A Right key press on the first pane's image control is expected to move both
                // panes to the same shared point. Under the transform above, the second pane's
                // location then differs from the first's by (-50, -20).
                typeof(Control).GetMethod("OnPreviewKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(first.TheNorrotraImageControl, new object[] { new PreviewKeyDownEventArgs(Keys.Right) });

                Point firstLocation = first.TheNorrotraImageControl.Location;
                Point secondLocation = second.TheNorrotraImageControl.Location;
                Assert.Equal(new Point(firstLocation.X - 50, firstLocation.Y - 20), secondLocation);
            }
        }

        [Fact]
        public void MenuShowPutsItsItemsOnScreen()
        {
            var menu = new NorrotraMenu();
            var item = new ToolStripMenuItem("Item");
            menu.Add(item);
            // Showing the menu must make its owning drop-down visible and attach it to a top-level
            // control.
            menu.show();
            try
            {
                Assert.True(item.Owner.Visible);
                Assert.NotNull(item.Owner.TopLevelControl);
            }
            finally
            {
                // The owner is a drop-down that is on screen, so it is disposed here rather than
                // left open.
                item.Owner.Dispose();
            }
        }

        [Fact]
        public void MultiImageAlignTakesTwoImagesAndMovesTheActiveOne()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "part003_" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            try
            {
                // b has an upper-case extension and c.txt is never written. Only the two bitmaps
                // are expected to load.
                string a = System.IO.Path.Combine(dir, "a.bmp"), b = System.IO.Path.Combine(dir, "b.BMP");
                TestImage(30, 20).Save(a, System.Drawing.Imaging.ImageFormat.Bmp);
                TestImage(20, 10).Save(b, System.Drawing.Imaging.ImageFormat.Bmp);
                using (var form = new NorrotraMultiImageAlignForm())
                {
                    // LoadImages is private and takes the file paths, as a file choice would give
                    // them. It is called before Show.
                    typeof(NorrotraMultiImageAlignForm).GetMethod("LoadImages", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { new[] { a, b, System.IO.Path.Combine(dir, "c.txt") } });
                    form.Show();
                    NorrotraMultiImageAlignControl align = FindControl<NorrotraMultiImageAlignControl>(form);
                    Assert.Equal(2, align.OverlayImages.Count);
                    Assert.Equal(2, align.GetMultiImage().OffsetList.Count);
                    // The image added last becomes the active one.
                    Assert.Same(align.OverlayImages[1], align.ActiveImage());

                    // Moving by (7, 0) shifts only the active image; the first image stays at the
                    // origin.
                    align.MoveActiveImage(7, 0);
                    Assert.Equal(new PointF(7, 0), align.ActiveImage().Location);
                    Assert.Equal(new PointF(0, 0), align.OverlayImages[0].Location);
                }
            }
            finally
            {
                // The recursive delete removes both bitmaps together with the folder.
                System.IO.Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CropReachingPastTheImageOpensTheCoveredPart()
        {
            using (var form = new ImbadaImageForm())
            {
                form.Show();
                form.Image = TestImage(200, 100);
                var control = (ImbadaImageControl)form.ActiveImbadaImageControl;

                // The second corner lies beyond the image's lower right corner.
                typeof(ImbadaImageControl).GetMethod("CropImageAndOpenNew", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(control, new object[] { new[] { new PointF(150, 50), new PointF(260, 120) } });

                // The crop opens a new ImbadaImageForm, which is the only one open besides the
                // test's own form.
                ImbadaImageForm cropForm = Application.OpenForms.OfType<ImbadaImageForm>().Single(f => f != form);
                try
                {
                    // The corners (150, 50) and (260, 120) are clipped to the 200-by-100 image,
                    // leaving (150, 50) to (200, 100), which is 50 by 50.
                    Assert.Equal(new Size(50, 50), cropForm.Image.Size);
                }
                finally
                {
                    cropForm.Close();
                }
            }
        }

        [Fact]
        public void LineDrawnOnAFlippedViewEndsWhereTheClicksAreShown()
        {
            using (var form = new ImbadaImageForm())
            {
                form.Show();
                form.Image = TestImage(200, 100);
                var control = (ImbadaImageControl)form.ActiveImbadaImageControl;
                // UpdateScale is called after the flag is set, so the clicks below are mapped
                // through the flipped view.
                control.FlipUpDownOn = true;
                control.UpdateScale();

                MenuStrip menu = form.Controls.OfType<MenuStrip>().First();
                FindItem(menu.Items, "Draw line").PerformClick();
                MouseDown(control, 10, 20);
                MouseDown(control, 60, 40);

                // The view shows image row y at height - y, so a click maps back the same way.
                float height = (float)(100 * control.ScaleTrans.Scale);
                // height is the image's 100 rows measured in screen pixels. At a scale of 1, the
                // click at y = 20 stands for unflipped screen row 80, which invScalePointF then
                // maps to image coordinates. The expected points are rounded to whole pixels
                // before that mapping, as click positions are.
                OverlayObjLine line = control.OverlayObjectList.OfType<OverlayObjLine>().Single();
                Assert.Equal(control.ScaleTrans.invScalePointF(Point.Round(new PointF(10, height - 20))), line.StartPoint);
                Assert.Equal(control.ScaleTrans.invScalePointF(Point.Round(new PointF(60, height - 40))), line.EndPoint);
            }
        }

        [Fact]
        public void MovedActiveImageKeepsItsOffsetAndRemovedImagesStopMoving()
        {
            using (var align = new NorrotraMultiImageAlignControl())
            {
                // Both images start at the origin, and the second one, added last, is active.
                align.AddImage(TestImage(30, 20), Point.Empty);
                align.AddImage(TestImage(20, 10), Point.Empty);

                align.MoveActiveImage(7, 3);
                // The offset list holds one entry per image, and the move shows up in the active
                // image's entry.
                Assert.Equal(new Point(7, 3), align.GetMultiImage().OffsetList[1]);

                // Removing twice empties the control. Moving with no active image must then do
                // nothing, and the offset list stays empty.
                align.RemoveActiveImage();
                align.RemoveActiveImage();
                Assert.Null(align.ActiveImage());
                align.MoveActiveImage(1, 1);
                Assert.Empty(align.GetMultiImage().OffsetList);
            }
        }

        [Fact]
        public void NumericTextBoxReplacesTheSelectionAndKeepsTheCaretAfterTheTypedDigit()
        {
            // The current culture is saved, then switched to the invariant one, whose group
            // separator is a comma, so the expected text does not depend on the machine. The
            // finally block restores it.
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                using (var box = new GuiTools.ToolBox.NumericTextBox { AllowSeparator = true })
                {
                    // OnKeyPress is protected, so typed characters are delivered through
                    // reflection, as a key press would deliver them.
                    MethodInfo keyPress = typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic);
                    box.Text = "123";
                    box.SelectionStart = 3;
                    // With the caret at the end of "123", typing 4 gives 1234, shown as "1,234".
                    // The caret must land at 5, just after the typed digit, not at 4, where the
                    // unformatted length would put it.
                    keyPress.Invoke(box, new object[] { new KeyPressEventArgs('4') });
                    Assert.Equal("1,234", box.Text);
                    Assert.Equal(5, box.SelectionStart);

                    // Selecting three characters from index 2 covers "234". Typing 9 replaces
                    // them, and the remaining value 19 is shown without a separator.
                    box.Select(2, 3);
                    keyPress.Invoke(box, new object[] { new KeyPressEventArgs('9') });
                    Assert.Equal("19", box.Text);
                }
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MessageFormKeepsLoggingAfterTheUserHidesItAndWhenFewLongLinesFillIt()
        {
            using (var form = new GuiTools.Consols.ImbadaMinMessageForm())
            {
                // The RichTextBox is looked up once, before the form is shown and closed, and the
                // same instance is read afterwards.
                RichTextBox box = FindControl<RichTextBox>(form);
                form.Show();
                // A user close only hides the form.
                form.Close();
                // After the user close, the form must still exist and must not be disposed.
                Assert.False(form.IsDisposed);
                // A message raised through the shared MessageHandler after the form is hidden must
                // still reach the box. DoEvents lets any queued update run before the check.
                ElbeRen.MessageHandler.Instance.RaiseMessage(ElbeRen.MessageHandler.MessageEventTypes.Info, "after hide");
                Application.DoEvents();
                Assert.Contains("after hide", box.Text);

                // One long line leaves less than 1000 characters of room.
                box.MaxLength = 3000;
                // A 2500-character line in a box of 3000 leaves only 500 characters free; the next
                // short line must still be added.
                form.AddText(new string('x', 2500));
                form.AddText("next");
                Assert.Contains("next", box.Text);
            }
        }

        /// <summary>
        /// Depth-first search of the control tree that checks each control before its children. It
        /// returns the first control of type T, or null.
        /// </summary>
        internal static T FindControl<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T) return (T)c;
                T inner = FindControl<T>(c);
                if (inner != null) return inner;
            }
            return null;
        }
    }
}
