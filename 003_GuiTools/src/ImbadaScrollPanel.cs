/*
 * Auto-scrolling panel that pans its content while the middle button is dragged and zooms its
 * first child image control around the view centre. The panel and any registered image control
 * share the same handlers, so the drag state in mouseDrag and lastMousePos covers both.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTools
{
	public class ImbadaScrollPanel :Panel
	{
		private bool mouseDrag = false;
		private MouseButtons mouseButtonDrag = MouseButtons.Middle;
		private Point lastMousePos = Point.Empty;
		
		public ImbadaScrollPanel()
		{
			this.AutoScroll = true;
			
			this.MouseDown += new MouseEventHandler(ImbadaScrollPanel_MouseDown);
			this.MouseMove += new MouseEventHandler(ImbadaScrollPanel_MouseMove);
			this.MouseUp += new MouseEventHandler(ImbadaScrollPanel_MouseUp);
		}
	
		/// <summary>
		/// Expects the image control as Controls[0]. AutoScrollPosition holds negated offsets, so w
		/// and h first become the content point at the view centre, are scaled, and then shifted
		/// back by half the view. Example: offset 100 and width 400 give centre 300; zoom 2 gives
		/// 600 - 200 = 400. The result is clamped to the scroll range before being applied.
		/// </summary>
		public  void ZoomImage(float zoomFactor)
		{
			if (this.Controls[0] is ImbadaImageControl) {
				ImbadaImageControl control = (ImbadaImageControl)this.Controls[0];
				
				Point scrollPosBeforeZoom = this.AutoScrollPosition;
				int w = -scrollPosBeforeZoom.X;
				int h = -scrollPosBeforeZoom.Y;

				w += Width/2;
				h += Height/2;

				w = (int)(w * zoomFactor) - Width/2;
				h = (int)(h * zoomFactor) - Height/2;

				control.Size = new Size((int)(control.Image.Size.Width*zoomFactor), (int)(control.Image.Size.Height*zoomFactor));
	            control.UpdateScale();
	
	            w = Math.Min(w, this.HorizontalScroll.Maximum);
				w = Math.Max(w, this.HorizontalScroll.Minimum);
				h = Math.Min(h, this.VerticalScroll.Maximum);
				h = Math.Max(h, this.VerticalScroll.Minimum);
				
	            this.AutoScrollPosition = new Point(w, h);
	            this.Refresh();
			}
		}
		
		/// <summary>
		/// The image usually covers the panel and receives the mouse events itself, so its events
		/// are routed to the same drag handlers.
		/// </summary>
		public void RegisterImbadaControl(ImbadaImageControl anImbadaImageControl)
		{
			anImbadaImageControl.MouseUp += new MouseEventHandler(ImbadaScrollPanel_MouseUp);
			anImbadaImageControl.MouseDown +=new MouseEventHandler(ImbadaScrollPanel_MouseDown);
			anImbadaImageControl.MouseMove +=new MouseEventHandler(ImbadaScrollPanel_MouseMove);
		}
		
		void ImbadaScrollPanel_MouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == mouseButtonDrag)
			{
				lastMousePos = e.Location;
				mouseDrag = true;
			}
		}
		
		void ImbadaScrollPanel_MouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == mouseButtonDrag)
			{
				mouseDrag = false;
			}
		}		

		/// <summary>
		/// lastMousePos keeps the press point. Each move adds the distance from that point to the
		/// current pointer to the current scroll offset, so moving the pointer left scrolls right.
		/// </summary>
		void ImbadaScrollPanel_MouseMove(object sender, MouseEventArgs e)
		{
			
			if (mouseDrag)
			{
			    int x = lastMousePos.X - e.X;
			    int y = lastMousePos.Y - e.Y;
				this.AutoScrollPosition = new Point((x - this.AutoScrollPosition.X), (y - this.AutoScrollPosition.Y));

			} 
		}

		/// <summary>
		/// Returning the current display location keeps the scroll position when a child gets
		/// focus, instead of scrolling that child into view.
		/// </summary>
		protected  override Point ScrollToControl(System.Windows.Forms.Control activeControl)
		{
			return this.DisplayRectangle.Location;
		}
		
	}
}
