/*
 * Collects a display name and hands it to the IImageListOwner given to the constructor, which adds
 * an image control under that name. The form closes after Add or Cancel either way.
 */
using System;
using System.Windows.Forms;

namespace GuiTools
{
    public partial class AddImbadaImageControlForm : Form
    {
        private Interfaces.IImageListOwner imbadaDisplayImageList;
        public AddImbadaImageControlForm(Interfaces.IImageListOwner anImbadaDisplayImageList)
        {
            imbadaDisplayImageList = anImbadaDisplayImageList;
            InitializeComponent();
            InitializeCustomComponent();
        }

        private void InitializeCustomComponent()
        {
            addButton.NotifyDefault(true);
            // Enter presses Add and Escape presses Cancel.
            this.AcceptButton = addButton;
            this.CancelButton = cancelButton1;
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            // An empty name closes the form without calling the owner, so nothing is added.
            if(DisplayNameTextBox.Text == string.Empty)
            {
                this.Close();
                return;
            }
            this.imbadaDisplayImageList.AddImageControl(DisplayNameTextBox.Text);
            this.Close();
        }
    }
}
