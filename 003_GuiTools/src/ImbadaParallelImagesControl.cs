/*
 * Shows a side-by-side copy of each registered source image control in a scrolling flow layout and
 * keeps the copies in step. Each added source gets one NorrotraParallelImageControl wrapper, which
 * is kept both in theImbadaParallelImageControls and in the flow panel, and this control
 * subscribes to the source's mouse-location callback. Lookups accept either the source control or
 * the wrapper's own inner image control, so events from either side find the same wrapper. Pointer
 * positions and middle-click centres are mapped through the wrapper's optional TheTransform2D and
 * then sent to every wrapper. Size changes go through ImbadaParallelImageControlSize, which
 * resizes every wrapper and resets its zoom.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ElbeRen.Geometry;
using GuiTools.OverlayObjects;
using Interfaces;
using System.Drawing.Drawing2D;

namespace GuiTools
{
	public partial class ImbadaParallelImagesControl : UserControl
	{
		/// <summary>
		/// Lookups and broadcasts read this list. Each entry stays subscribed to its source's
		/// callback until Remove, Clear or Dispose unsubscribes it.
		/// </summary>
		private readonly List<NorrotraParallelImageControl> theImbadaParallelImageControls = new List<NorrotraParallelImageControl>();
				
		internal  Double zoomFactor = 1;
		
		/// <summary>
		/// Lower bound for wrapper width and height: the size setter ignores anything smaller, and
		/// AutomaticSize keeps the old size unless its result is larger.
		/// </summary>
		private static Size minumSize = new Size(220, 220);
		
		/// <summary>
		/// Size given to wrappers created from now on; it starts at the 220 by 220 minimum.
		/// </summary>
		private Size imbadaParallelImageControlSize = minumSize;
		
		public ImbadaParallelImagesControl()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}

		public double ZoomFactor {
			get {return zoomFactor; }
			set {zoomFactor = value;}
		}

		public List<NorrotraParallelImageControl> TheImbadaParallelImageControls {
			get { return theImbadaParallelImageControls; }
		}

		/// <summary>
		/// The size is set before the wrapper joins the panel, and layout is suspended so the add
		/// triggers one layout pass. The subscription comes last, so the source's pointer moves
		/// only arrive once the wrapper is listed. Adding the same source twice creates a second
		/// wrapper, but lookups still return the first.
		/// </summary>
		public void AddImbadaParallelImageControl(ImbadaImageControl anImbadaImageControl)
		{
			this.SuspendLayout();
			NorrotraParallelImageControl anImbadaParallelImageControl = new NorrotraParallelImageControl(anImbadaImageControl, null, this);
			anImbadaParallelImageControl.Size = imbadaParallelImageControlSize;
			theImbadaParallelImageControls.Add(anImbadaParallelImageControl);
			flowLayoutPanel.Controls.Add(anImbadaParallelImageControl);
			this.ResumeLayout(false);
			this.PerformLayout();
			anImbadaImageControl.AddMouseLocationCallBack(ShowSourceMouseLocationInControls);
		}
		
		/// <summary>
		/// Clears the highlight on every wrapper and then sets it on the matching one. A null or
		/// unknown control leaves all highlights as they were.
		/// </summary>
		public void HighlightAnImbadaParallelImageControl(ImbadaImageControl anImageControl)
		{
			if (anImageControl != null) {
				NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImageControl);
				if (anImbadaParallelImageControl != null) {
					foreach (NorrotraParallelImageControl anIpic in TheImbadaParallelImageControls) {
						anIpic.Highlight(false);
					}
					anImbadaParallelImageControl.Highlight(true);
				}
			}
		}
		
		public void RemoveImbadaParallelImageControl(ImbadaImageControl toBeRemovedImageControl)
		{
			// The callback is removed before the wrapper goes, so the source stops calling in. The
			// Contains checks make a repeated call harmless.
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(toBeRemovedImageControl);
			if (anImbadaParallelImageControl != null) {
				anImbadaParallelImageControl.theParentNorrotraImageControl.RemoveMouseLocationCallBack(ShowSourceMouseLocationInControls);
				if (theImbadaParallelImageControls.Contains(anImbadaParallelImageControl)) {
					theImbadaParallelImageControls.Remove(anImbadaParallelImageControl);
				}
				if (flowLayoutPanel.Controls.Contains(anImbadaParallelImageControl)) {
					this.SuspendLayout();
					flowLayoutPanel.Controls.Remove(anImbadaParallelImageControl);
					this.ResumeLayout(false);
					this.PerformLayout();
				}
			}
		}

		public void ClearALlImbadaParallelImageControl()
		{
			// The loop only changes the panel's collection. The list itself is cleared afterwards,
			// because removing from it inside the foreach would throw InvalidOperationException.
			foreach (NorrotraParallelImageControl anImbadaParallelImageControl in theImbadaParallelImageControls) {
				anImbadaParallelImageControl.theParentNorrotraImageControl.RemoveMouseLocationCallBack(ShowSourceMouseLocationInControls);
				if (flowLayoutPanel.Controls.Contains(anImbadaParallelImageControl)) {
					this.SuspendLayout();
					flowLayoutPanel.Controls.Remove(anImbadaParallelImageControl);
					this.ResumeLayout(false);
					this.PerformLayout();
				}
			}
			theImbadaParallelImageControls.Clear();
		}
		/// <summary>
		/// This and the following per-control methods forward to the matching wrapper and do
		/// nothing when no wrapper matches.
		/// </summary>
		public void AddOverlayObjects(ImbadaImageControl anImbadaImageControl, List<IOverlayObj> overlayObjs)
		{
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
			if (anImbadaParallelImageControl != null) {
				anImbadaParallelImageControl.AddOverlayObjects(overlayObjs);
			}
		}
		
		public void ClearOverlayObjects(ImbadaImageControl anImbadaImageControl)
		{
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
			if (anImbadaParallelImageControl != null) {
				anImbadaParallelImageControl.ClearOverlayList();
			}
		}

		public void UpdateScale(ImbadaImageControl anImbadaImageControl)
		{
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
		 	if (anImbadaParallelImageControl != null) {
		 		anImbadaParallelImageControl.UpdateScale();
		 	}
		}
		
		/// <summary>
		/// Every wrapper's zoom is reset before its inner control is rescaled, so a new wrapper
		/// size starts from an unzoomed view. The size setter calls this after resizing.
		/// </summary>
		public void UpdateScale()
		{
			foreach (NorrotraParallelImageControl anImbadaParallelImageControl in TheImbadaParallelImageControls) {
				anImbadaParallelImageControl.ZoomReset();
				anImbadaParallelImageControl.TheNorrotraImageControl.UpdateScale();
			}
		}
	
		public void RefreshzoomAreaIndicator(ImbadaImageControl anImbadaImageControl)
		{
		 	NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
		 	if (anImbadaParallelImageControl != null) {
		 		anImbadaParallelImageControl.RefreshzoomAreaIndicator();
		 	}
		}
		
		/// <summary>
		/// Linear search where the first match wins. For each wrapper the source control is checked
		/// before the inner control. Returns null when nothing matches, and every caller here
		/// checks for that.
		/// </summary>
		private NorrotraParallelImageControl GetCorrespondingParallelImageControl(ImbadaImageControl anImbadaImageControl)
		{
			foreach (NorrotraParallelImageControl anImbadaParallelImageControl in theImbadaParallelImageControls) {
				if (anImbadaParallelImageControl.theParentNorrotraImageControl == anImbadaImageControl) {
					return anImbadaParallelImageControl;
				}
				if (anImbadaParallelImageControl.TheNorrotraImageControl == anImbadaImageControl) {
					return anImbadaParallelImageControl;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Returns the wrapper's inner control, whether it is given the source control or that
		/// inner control itself.
		/// </summary>
		public ImbadaImageControl GetCorrespondingImageControl(ImbadaImageControl anImbadaImageControl)
		{
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
			if (anImbadaParallelImageControl == null) {
				return null;
			} else{
				return anImbadaParallelImageControl.TheNorrotraImageControl;
			}
		}
		
		/// <summary>
		/// Reacts to the middle button only, and the sender must be an ImbadaImageControl.
		/// invScaleVector2D turns the click from display scale into image coordinates before the
		/// wrapper's transform is applied. Every wrapper, including the clicked one, is recentred
		/// on the result.
		/// </summary>
		private void TheUserControlMouseClick(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Middle) {
				ImbadaImageControl someImageControl = (ImbadaImageControl)sender;
				Vector2D newCenterPointMousePos = (Vector2D)someImageControl.ScaleTrans.invScaleVector2D(e.Location);
				NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl((ImbadaImageControl)sender);
				
				Vector2D transformedCenter =  (anImbadaParallelImageControl.TheTransform2D == null ) ? newCenterPointMousePos : anImbadaParallelImageControl.TheTransform2D.ForwardTransformation(newCenterPointMousePos);

				foreach (NorrotraParallelImageControl anImbadaParallelImageControl2 in theImbadaParallelImageControls) {
					anImbadaParallelImageControl2.SetNewCenterPointMousePos(transformedCenter);
				}
			}
		}
		
		internal void ShowSourceMouseLocationInControls(Object sender, IPixel aPixel)
		{
			// A sender whose view was removed or cleared is unsubscribed, and its own zoomed image
			// control, still subscribed, is ignored. The pointer is mapped like the middle-click
			// centre so all views mark the same point.
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl((ImbadaImageControl)sender);
			if (anImbadaParallelImageControl == null) {
				return;
			}
			Vector2D transformedCenter;
			if (anImbadaParallelImageControl.TheTransform2D == null) {
				// With no transform, the pixel location is used unchanged.
				transformedCenter = (Vector2D)aPixel.Location;
			} else {
				transformedCenter = anImbadaParallelImageControl.TheTransform2D.ForwardTransformation(Vector2D.FromPoint(aPixel.Location));
			}
				
			foreach (NorrotraParallelImageControl anImbadaParallelImageControl2 in theImbadaParallelImageControls) {
				anImbadaParallelImageControl2.ShowMouseLocation(transformedCenter);
			}
		}

		public GroupBox GetCorrespondingGroupBox(ImbadaImageControl anImbadaImageControl)
		{
			NorrotraParallelImageControl anImbadaParallelImageControl = GetCorrespondingParallelImageControl(anImbadaImageControl);
			if (anImbadaParallelImageControl == null) {
				return null;
			} else{
				return anImbadaParallelImageControl.GetTheGroupBox();
			}
		}
		
		/// <summary>
		/// rows must be at least one. Example: Height 597, top and bottom Margin 3 each, rows 2
		/// gives (597 - 12) / 2 = 292 by integer division; this exceeds 220, so it is stored. It
		/// writes the field directly, so existing wrappers keep their size and only later additions
		/// use it.
		/// </summary>
		public void  AutomaticSize(int rows)
		{
			int size = ((Height - (Margin.Top + Margin.Bottom) * rows) / rows);
			if (size > minumSize.Height) {
				imbadaParallelImageControlSize = new Size(size, size);
			}
		}

		/// <summary>
		/// Example: at 373 by 597 with margins of 3 on every side, this asks for 367 by 591. It
		/// goes through the property, so the minimum check, the resizing and the zoom reset all
		/// apply.
		/// </summary>
		public void  AutomaticSizeFillOne()
		{
			int height = ((Height - (Margin.Top + Margin.Bottom)));
			int width = ((Width - (Margin.Left + Margin.Right)));
			ImbadaParallelImageControlSize = new Size(width, height);
		}

		/// <summary>
		/// A value smaller than 220 in either direction is ignored silently. Any accepted value,
		/// even one equal to the current size, resizes every wrapper and resets its zoom.
		/// </summary>
		public Size ImbadaParallelImageControlSize {
			get {return imbadaParallelImageControlSize; }
			set {if ((value.Width >= minumSize.Width) && (value.Height >= minumSize.Height)) {
					imbadaParallelImageControlSize = value; 
					SetTheSizes(); 
					UpdateScale();
				}
			}
		}
		
		private void SetTheSizes()
		{
			foreach (NorrotraParallelImageControl anImbadaParallelImageControl in TheImbadaParallelImageControls) {
				anImbadaParallelImageControl.Size = imbadaParallelImageControlSize;
			}
		}
	}
}
