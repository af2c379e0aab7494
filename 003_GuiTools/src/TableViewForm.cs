using System.Collections;
using System.Windows.Forms;

namespace GuiTools
{
    /// <summary>
    /// Shows key / value pairs as a two-column table, e.g. the EXIF properties of an image.
    /// </summary>
    public class TableViewForm : Form
    {
        private readonly DataGridView dataGridView;

        public TableViewForm()
        {
            dataGridView = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            dataGridView.Columns.Add("Key", "Name");
            dataGridView.Columns.Add("Value", "Value");
            SuspendLayout();
            ClientSize = new System.Drawing.Size(500, 400);
            Controls.Add(dataGridView);
            Text = "Table View";
            ResumeLayout(false);
        }

        /// <summary>
        /// Adds one row per entry, sorted by key.
        /// </summary>
        public void AddHashTable(Hashtable aHashtable)
        {
            var keys = new ArrayList(aHashtable.Keys);
            keys.Sort();
            foreach (object key in keys)
            {
                dataGridView.Rows.Add(key, aHashtable[key]);
            }
        }
    }
}
