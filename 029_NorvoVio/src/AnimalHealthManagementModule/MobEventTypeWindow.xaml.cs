// Stand-in for the mob event type window of the animal health management module, which no part
// of this repository holds: MainWindow's "Event Types" button opens it.
using System.Windows;

namespace AnimalHealthManagementModule
{
    public partial class MobEventTypeWindow : Window
    {
        public MobEventTypeWindow()
        {
            InitializeComponent();
        }
    }
}
