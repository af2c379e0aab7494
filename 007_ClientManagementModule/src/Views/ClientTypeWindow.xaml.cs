using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// List and edit window over ClientTypeViewModel (from the view model locator); saving, the save prompt and
    /// closing are handled by CysavelWindowExtended.
    /// </summary>
    public partial class ClientTypeWindow : CysavelWindowExtended
    {
        public ClientTypeWindow()
        {
            InitializeComponent();
        }
    }
}
