using System;
using System.Windows;
using RalreTra.Controls;

namespace NorvoVio.Reports
{
    /// <summary>
    /// Asks for the lab ID of the test submission whose results are reported. Returns true with
    /// LabId once a whole number is entered.
    /// </summary>
    public partial class ExportResultsRecommendationWindow : CysavelWindow
    {
        public int LabId { get; private set; }

        public ExportResultsRecommendationWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            int labId;
            if (!int.TryParse(LabIdTextBox.Text.Trim(), out labId))
            {
                MessageBox.Show("Please enter a Lab ID");
                return;
            }

            LabId = labId;
            DialogResult = true;
        }
    }
}
