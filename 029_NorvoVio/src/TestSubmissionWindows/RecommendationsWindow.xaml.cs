using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using NorvoVio.ViewModels;

namespace NorvoVio.TestSubmissionWindows
{
    /// <summary>
    /// Interaction logic for RecommendationsWindow.xaml
    /// </summary>
    public partial class RecommendationsWindow
    {
        private  RecommendationsViewModel vm;

        public RecommendationsWindow()
        {
            InitializeComponent();

            vm = new RecommendationsViewModel();
            
            Loaded += RecommendationsWindow_Loaded;

            vm.Close += vm_Close;

            // Unlike the read-only window, the DataContext is set at once, so the bindings see the
            // view model before Loaded.
            DataContext = vm;
        }

        /// <summary>
        /// The border's visual child exists only after Loaded, so the drop-down hook is attached here.
        /// GetChild(recommendationsBorder, 0) needs the border to have at least one visual child.
        /// </summary>
        private void RecommendationsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            recommendationsBorder.ContextMenuOpening += recommendationsBorder_ContextMenuOpening;

            var child = VisualTreeHelper.GetChild(recommendationsBorder, 0);
            var dropDownButton = LogicalTreeHelper.FindLogicalNode(child, "DropDownButton") as MenuItem;

            //Add the event handler to handle the left mouse button
            dropDownButton.PreviewMouseLeftButtonUp += DropDownButton_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// A right-click never opens the menu, so it opens only from a left-button release on the
        /// DropDownButton item.
        /// </summary>
        private void recommendationsBorder_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            recommendationsBorder.ContextMenu.IsOpen = false;
            e.Handled = true;
        }

        private void DropDownButton_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // On each click the menu is placed below the border. Both the menu's own Placement and the
            // ContextMenuService value are set so they agree.
            if (recommendationsBorder.ContextMenu != null)
            {
                recommendationsBorder.ContextMenu.PlacementTarget = recommendationsBorder;
                recommendationsBorder.ContextMenu.Placement = PlacementMode.Bottom;

                ContextMenuService.SetPlacement(recommendationsBorder, PlacementMode.Bottom);
                
                recommendationsBorder.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Loads both the recommendations and the recommendation information for the same sample.
        /// The view model already exists from the constructor.
        /// </summary>
        public void LoadSampleRecommendations(int sampleId)
        {
            vm.LoadSampleRecommendations(sampleId);
            vm.LoadRecommendationInformation(sampleId);
        }

        private void vm_Close(object sender, EventArgs e)
        {
            Close();
        }
    }
}
