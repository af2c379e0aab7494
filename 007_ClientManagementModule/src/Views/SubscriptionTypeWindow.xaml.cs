using RalreTra.Controls;

namespace ClientManagementModule.Views
{
    /// <summary>
    /// List and edit window over SubscriptionTypeViewModel (from the view model locator); saving, the save prompt and
    /// closing are handled by CysavelWindowExtended.
    /// </summary>
    public partial class SubscriptionTypeWindow : CysavelWindowExtended
    {
        public SubscriptionTypeWindow()
        {
            InitializeComponent();
        }
    }
}
