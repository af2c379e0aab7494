/*
 * Shows the shared simulator instances: the window binds to itself, and its two properties pass
 * those instances through.
 */
using System.Windows;
using LanviZa.Simulator.Com;
using LanviZa.Simulator.ViewModels;

namespace LanviZa.Simulator.Views
{
    /// <summary>
    /// Shows the simulated micro-controller's and camera's state.
    /// </summary>
    public partial class SimulatorView : Window
    {
        public SimulatorView()
        {
            InitializeComponent();
            // Bindings resolve against this window's own properties rather than against a separate
            // view model.
            DataContext = this;
        }

        public MicroControllerSimulator MicroController => MicroControllerSimulator.Instance;

        public CameraViewModel Camera => CameraViewModel.Instance;
    }
}
