using System.Windows.Forms;
using System.Drawing;

namespace GuiTools {
	/// <summary>
	/// Shows a message box owned by a throwaway topmost form so it appears above other windows.
	/// </summary>
	public static class TopMostMessageBox {
		//-----------------------------------------------------------------------------
		public static DialogResult Show(string message) {
			return (Show(message, string.Empty, MessageBoxButtons.OK));
		}

		//-----------------------------------------------------------------------------
		public static DialogResult Show(string message, string title) {
			return (Show(message, title, MessageBoxButtons.OK));
		}

		//-----------------------------------------------------------------------------
		public static DialogResult Show(string message, string title, MessageBoxButtons buttons) {
			// Create a host form that is a TopMost window which will be the 
			// parent of the MessageBox.
			Form topmostForm = new Form() { Size = new Size(1, 1), StartPosition = FormStartPosition.Manual };
			Rectangle rect = SystemInformation.VirtualScreen;
			// The host form is placed beyond the virtual screen's bottom and right edges so it
			// stays out of sight.
			topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
			topmostForm.Show();

			// Make it the foreground window and also the TopMost window
			topmostForm.Focus();
			topmostForm.BringToFront();
			// Setting TopMost after Show lets the owner, and so the dialog it owns, rise above
			// other windows.
			topmostForm.TopMost = true;

			// Show the MessageBox as a dialog with the TopMost window as its owner.
			DialogResult result = MessageBox.Show(topmostForm, message, title, buttons);

			// Clean up the TopMost window after the MessageBox is closed.
			topmostForm.Dispose();
			// The host form is disposed before returning whichever button the user pressed.
			return result;
		}
	}
}
