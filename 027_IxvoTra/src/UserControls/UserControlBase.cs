/*
 * Abstract base for panels that drive a shared MeldatroCore. Each constructor builds the designer
 * layout, turns on double-buffered painting and computes width margins, then calls the subclass's
 * Init. Assigning TheMeldatroCore subscribes the subclass's event handler and runs Init again
 * through Async.UI, so a subclass can build its real controls once a core is present. The handler
 * is unsubscribed by RemoveEventLister or when the window handle is destroyed.
 */
#region

using System.Drawing;
using System.Windows.Forms;
using ElbeRen.Async;

#endregion

namespace IxvoTra.UserControls
{
    public abstract partial class UserControlBase : UserControl
    {
        protected MeldatroCore theMeldatroCore;

        /// <summary>
        /// Control widths derived from FlowLayoutPanel1 by UpdateWidthMargins; they stay stale
        /// after a resize until that method is called again.
        /// </summary>
        protected int WidthMarginFull;
        protected int WidthMarginHalf;
        protected int WidthMarginThird;

        public UserControlBase()
        {
            InitializeComponent();
            Initbase();
            // Init runs here, before any derived constructor body, so it cannot rely on fields
            // that a derived constructor body sets.
            Init();
        }

        public UserControlBase(string aName)
        {
            InitializeComponent();
            Initbase();
            groupBoxControl.Text = aName;
            Init();
        }

        public MeldatroCore TheMeldatroCore
        {
            get { return theMeldatroCore; }
            set
            {
                theMeldatroCore = value;

                if (theMeldatroCore != null)
                {
                    theMeldatroCore.TheMeldatroCoreEventHandler += TheMeldatroCore_TheMeldatroCoreEventHandler;
                }

                Async.UI(Init, this, false);
            }
        }

        public void RemoveEventLister()
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.TheMeldatroCoreEventHandler -= TheMeldatroCore_TheMeldatroCoreEventHandler;
            }
        }

        protected override void DestroyHandle()
        {
            if (theMeldatroCore != null)
            {
                theMeldatroCore.TheMeldatroCoreEventHandler -= TheMeldatroCore_TheMeldatroCoreEventHandler;
            }
            base.DestroyHandle();
        }

        protected abstract void Init();

        protected void Initbase()
        {
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.UserPaint, true);

            UpdateWidthMargins();
        }

        protected void UpdateWidthMargins()
        {
            // Each width leaves 6 pixels of slack; with integer division, a 422-wide panel gives
            // 416, 205 and 134.
            WidthMarginFull = FlowLayoutPanel1.Width - 6;
            WidthMarginHalf = FlowLayoutPanel1.Width/2 - 6;
            WidthMarginThird = FlowLayoutPanel1.Width/3 - 6;
        }

        public static Button GetButton(string aText, int aWidth)
        {
            var aButton = new Button
            {
                Text = aText,
                Font = new Font(DefaultFont.Name, 10),
                Width = aWidth
            };

            return aButton;
        }

        public static Label GetLabel()
        {
            var aLabel = new Label
            {
                AutoSize = true,
                Font = new Font(DefaultFont.Name, 10)
            };

            return aLabel;
        }

        public static Label GetLabel(string aText, int aMinWidth)
        {
            Label aLabel = GetLabel();
            aLabel.Text = aText;
            aLabel.MinimumSize = new Size(aMinWidth, aLabel.Height - 3);

            return aLabel;
        }

        protected abstract void TheMeldatroCore_TheMeldatroCoreEventHandler(object sender, MeldatroCoreEventArgs args);
    }
}
