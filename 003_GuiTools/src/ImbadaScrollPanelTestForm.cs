/*
 * Test window: an ImbadaScrollPanel fills the form with one image control as its only child and
 * registered for dragging, and the control is then given a bitmap from a fixed file and sized to
 * it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GuiTools
{
	public partial class ImbadaScrollPanelTestForm : Form
	{
		private ImbadaImageControl imageControl;
		private ImbadaScrollPanel imbadaScrollPanel;
		
		public ImbadaScrollPanelTestForm()
		{
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
			
			// This must run before the image load because it creates imageControl. Adding the
			// control as the panel's first child is what ZoomImage expects.
			InitializeCustomComponents();
			
			imageControl.Image = new Bitmap(@"d:/20_45_22_453_left_deBayer.jpg");
			imageControl.Size = imageControl.Image.Size;
		}
		
		 private void InitializeCustomComponents()
        {
	
			imageControl = new ImbadaImageControl();
			imbadaScrollPanel = new ImbadaScrollPanel();
			imbadaScrollPanel.Dock = DockStyle.Fill;

			imbadaScrollPanel.RegisterImbadaControl(imageControl);
			
            imbadaScrollPanel.Controls.Add(imageControl);

            this.Controls.Add(imbadaScrollPanel);
        }
	}
}
