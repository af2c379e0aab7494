/*
 * Form that builds a ConsoleControl filling its whole client area and exposes it through the
 * ConsoleControl property so callers can write to it.
 */
using System.Windows.Forms;

namespace GuiTools.Consols
{
    public partial class ImbadaConsole : Form
    {
        private ConsoleControl consoleControl;

        public ConsoleControl ConsoleControl
        {
            get { return consoleControl; }
            set { consoleControl = value; }
        }

        public ImbadaConsole()
        {
            InitializeComponent();
            InitializeCustomComponent();
        }

        private void InitializeCustomComponent()
        {
            this.SuspendLayout();
            // Added inside a suspended layout, so the docking is applied in one pass.
            consoleControl = new ConsoleControl();
            this.Controls.Add(consoleControl);
            consoleControl.Dock = DockStyle.Fill;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
 

}
