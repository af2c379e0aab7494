using System;
using System.Runtime.CompilerServices;
using System.Threading;
using LanviZa.Simulator.Views;

namespace LanviZa.Simulator
{
    /// <summary>
    /// The simulator's window. Show() opens the view (Views/SimulatorView.xaml) on a UI thread of its
    /// own, so the simulated devices keep running whatever thread the API is started from; they do
    /// not depend on the window, which only shows their state.
    /// </summary>
    public class SimulatorWindow
    {
        private static SimulatorWindow _Instance;
        private static readonly object instanceSyncLock = new object();

        private Thread uiThread;

        private SimulatorWindow()
        {
        }

        public static SimulatorWindow Instance()
        {
            lock (instanceSyncLock)
            {
                if (_Instance == null)
                {
                    _Instance = new SimulatorWindow();
                }

                return _Instance;
            }
        }

        /// <summary>
        /// Opens the window; does nothing while it is already open.
        /// </summary>
        public void Show()
        {
            lock (instanceSyncLock)
            {
                if (uiThread != null)
                {
                    return;
                }

                uiThread = new Thread(Run) { IsBackground = true, Name = "SimulatorWindow" };
                uiThread.SetApartmentState(ApartmentState.STA);
                uiThread.Start();
            }
        }

        private void Run()
        {
            try
            {
                ShowView();
            }
            catch (Exception ex)
            {
                // A host without a desktop cannot show the window; the simulated devices run on. This
                // runs beside the API's startup, before its log is open, so it goes to the trace.
                System.Diagnostics.Trace.TraceWarning($"Simulator window could not be shown: {ex.Message}");
            }

            lock (instanceSyncLock)
            {
                uiThread = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowView()
        {
            var view = new SimulatorView();
            view.Closed += (s, e) => view.Dispatcher.InvokeShutdown();
            view.Show();
            System.Windows.Threading.Dispatcher.Run();
        }
    }
}
