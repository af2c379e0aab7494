/*
 * Borderless, top-most splash form kept as one static instance, which the static ShowSplashScreen
 * overloads open and CloseSplashScreen or a click closes. A timer fades the form in on load and,
 * when hiding, fades it out before closing and disposing it. Any close is cancelled until
 * closeSplashScreenFlag is set. The status text can be updated from other threads through
 * BeginInvoke.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using ElbeRen;
using ElbeRen.Async;
using GuiTools.OverlayObjects;

namespace GuiTools
{
	public partial class ImbadaSplashScreen : Form
	{
		/// <summary>
		/// These steps apply once per 50 ms tick: fading in from 0 takes about 20 ticks (about 1
		/// s), and fading out from 1 takes about 13 ticks (about 650 ms).
		/// </summary>
		private const double OpacityDecrement = 0.08;
		private const double OpacityIncrement = 0.05;
		private const int TimerInterval = 50;

		private ImbadaImageControl imageControl;
		private Bitmap image;
		
		private System.Windows.Forms.Timer SplashTimer;
		/// <summary>
		/// Static, and read by the timer on each tick to choose between fading in and fading out.
		/// </summary>
		private static bool FadeMode = true;
		private static bool FadeInOut = true;

		private bool closeSplashScreenFlag = false;
		
		/// <summary>
		/// The ShowSplashScreen overloads do nothing while this is set; closing the splash sets it
		/// back to null.
		/// </summary>
		private static ImbadaSplashScreen splashScreen = null;
		
		private string buildNumber = "";
		/// <summary>
		/// Time CloseSplashScreen waits on its calling thread before hiding starts.
		/// </summary>
		private int upTimeMs = 1000;
		private OverlayObjString buildOverlay = new OverlayObjString() { ObjectPen = Pens.Black,
																Text = "Build:",
																TextFont = new Font("Arial",14),
																TextBrush = Brushes.Black,
																StrFormat = new StringFormat(StringFormatFlags.NoClip) {
																	Alignment = StringAlignment.Center, 
																	LineAlignment = StringAlignment.Center
																}
															};
		
		private ImbadaSplashScreen(Bitmap image, string aBuildNumber)
		{
			this.image = image;
			this.buildNumber = aBuildNumber;
			InitializeComponent();
			InitCustomComponent();
		}

		private ImbadaSplashScreen(Bitmap image)
		{
			this.image = image;
			InitializeComponent();
			InitCustomComponent();
		}
		
		private ImbadaSplashScreen()
		{
			InitializeComponent();
			InitCustomComponent();
		}
		

		
		public int UpTimeMs {
			get { return upTimeMs; }
			set { upTimeMs = value; }
		}
		
		
		/// <summary>
		/// The form starts fully transparent so the timer can fade it in. TransparencyKey matches
		/// BackColor, and the image control's background is transparent, so only the image shows.
		/// The label is reparented onto the image so it draws over it. The build overlay is centred
		/// on the image width, or on the form width with no image, at y 180, and is added only when
		/// a build number is given.
		/// </summary>
		private void InitCustomComponent()
		{
 			Opacity = 0;
			TransparencyKey = this.BackColor;
			imageControl = new ImbadaImageControl();
			imageControl.Dock = DockStyle.Fill;
			imageControl.Enabled = false;
			imageControl.BackColor = Color.Transparent;
			MouseClick += SplashScreenMouseClick;

			// start of SplashTimer instantiation and initialization
			this.components = new System.ComponentModel.Container();
			this.SplashTimer = new System.Windows.Forms.Timer(this.components);
			this.SplashTimer.Tick += new System.EventHandler(this.SplashTimerTick);
			// end
			
			// suspend layout while manipulating controls collection
			this.SuspendLayout();

			labelStatus.Parent = imageControl;
			labelStatus.BackColor = Color.Transparent;
			labelStatus.Enabled = true;
			TopMost = true;

			Controls.Add(imageControl);

			// resume layout after control collection manipulation
			this.ResumeLayout(false);
			
			// recalc control positions
			this.PerformLayout();
			
			float centreHoriz = (float) (0.5*this.Width);
			if (image != null) {
				imageControl.Image = image;
				this.Size = imageControl.Image.Size;
				centreHoriz = (float) (0.5*image.Width);
			}
			if (!string.IsNullOrEmpty(buildNumber)) {
				buildOverlay.Text = "Build: " + buildNumber;
				buildOverlay.Location = new PointF(centreHoriz , 180);
				imageControl.AddOverlayObject(buildOverlay);
			}
		}

		/// <summary>
		/// Close attempts made before CloseSplashScreenNow sets the flag are cancelled.
		/// </summary>
		private void ImbadaSplashScreenFormClosing(object sender, FormClosingEventArgs e)
		{
			if (!closeSplashScreenFlag) {
				e.Cancel = true;
			}
		}

		private void SplashScreenMouseClick(object sender, MouseEventArgs e)
		{
			CloseSplashScreenNow();
		}
		
		/// <summary>
		/// Show, then Application.Run runs a message loop for this form and blocks the calling
		/// thread until the form closes. Exceptions go to MessageHandler, and Close follows either
		/// way.
		/// </summary>
		private void showSplashScreen()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new SplashShowCloseDelegate(this.showSplashScreen));
            }
            else
            {
                this.Show();
                try {
                	Application.Run(this);
                }
                catch (Exception e) { MessageHandler.Instance.ExceptionOccured("ImbadaSplashScreen.showSplashScreen, Application.Run(this)", e); }
                this.Close();
            }
        }
        
#region timer
		/// <summary>
		/// The Opacity setter clamps to 0..1, so the last step lands exactly on 1 or 0, which ends
		/// that fade.
		/// </summary>
		void SplashTimerTick(object sender, EventArgs e)
		{
			if (FadeMode) 
			{
				if (this.Opacity < 1)
				{
					this.Opacity += OpacityIncrement;
				} else
				{
					SplashTimer.Stop(); 
				}
			}
			else
			{
				if (this.Opacity > 0)
				{
					this.Opacity -= OpacityDecrement;
				} else {
					if (splashScreen != null) {
						splashScreen.Close();
						splashScreen = null;
					}
					this.Dispose();
				}
			}
		}
		#endregion

        /// <summary>
        /// When fading, the timer's fade-out branch finishes the close and disposal; otherwise both
        /// happen here at once.
        /// </summary>
        private void HideSplash()
        {
            if (FadeInOut)
            {
				FadeMode = false;
				SplashTimer.Start(); // run timer for fade out which will close splash
            }
            else // close without fading
            {
                splashScreen.Close();
                splashScreen = null;
                this.Dispose();
            }
        }

		/// <summary>
		/// Sleeps on the calling thread for upTimeMs, so a caller on the UI thread is blocked for
		/// that time.
		/// </summary>
		private void closeSplashScreen()
		{
			System.Threading.Thread.Sleep(upTimeMs);
			CloseSplashScreenNow();
		}

		private void CloseSplashScreenNow()
		{
			// The flag is set in the same call, just before hiding, so FormClosing lets the coming
			// Close through.
			ElbeRen.Async.Async.UI(new Dlg(() => { closeSplashScreenFlag = true; HideSplash(); })
			               , this
			               , true);
		}
		private void udpateStatusText(string aText)
		{
            if (this.InvokeRequired)
            {
				// Off the UI thread, the call re-enters itself on the form's thread with the same
				// text.
				this.BeginInvoke(new StringParameterDelegate(this.udpateStatusText), new object[] { aText});
            }
            else
            {
                labelStatus.ForeColor = Color.Black;
                labelStatus.Text = aText;
                labelStatus.Enabled = true;
            }
		}
		
		public static void ShowSplashScreen(Bitmap image)
		{
			if (splashScreen == null) {
				splashScreen = new ImbadaSplashScreen(image);
				splashScreen.showSplashScreen();
			}
		}
		
		public static void ShowSplashScreen(Bitmap image, string aBuildNumber)
		{
			if (splashScreen == null) {
				splashScreen = new ImbadaSplashScreen(image, aBuildNumber);
				splashScreen.showSplashScreen();
			}
		}
		
		public static void ShowSplashScreen(Bitmap image, int anUpTimeMs, string aBuildNumber)
		{
			if (splashScreen == null) {
				splashScreen = new ImbadaSplashScreen(image, aBuildNumber);
				splashScreen.UpTimeMs = anUpTimeMs;
				splashScreen.showSplashScreen();
			}
		}
		
		public static void ShowSplashScreen(Bitmap image, int anUpTimeMs)
		{
			if (splashScreen == null) {
				splashScreen = new ImbadaSplashScreen(image);
				splashScreen.UpTimeMs = anUpTimeMs;
				splashScreen.showSplashScreen();
			}
		}
		
		public static void CloseSplashScreen()
		{
			if (splashScreen != null) {
				splashScreen.closeSplashScreen();
			}
		}
		public static void UdpateStatusText(string Text)
		{
			if (splashScreen != null) {
				splashScreen.udpateStatusText(Text);
			}
		}

		/// <summary>
		/// Each load starts a fade-in at the 50 ms interval; the tick handler stops the timer once
		/// the form is opaque.
		/// </summary>
		void ImbadaSplashScreenLoad(object sender, EventArgs e)
		{
			TopMost = true;
			if (FadeInOut == true)
			{
				FadeMode = true;
				SplashTimer.Interval = TimerInterval;
				SplashTimer.Start();
			}
		}
	}
}
