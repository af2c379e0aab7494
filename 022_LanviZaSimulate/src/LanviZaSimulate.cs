using System.Threading;
using System.Threading.Tasks;
using LanviZa.Interfaces.Api;
using LanviZa.MicroController.Kamahi;
using LanviZa.MicroController.SerialPort;
using LanviZa.Simulator;
using LanviZa.Simulator.Com;
using LanviZa.Simulator.ViewModels;
using LanviZa.Stacking;

namespace LanviZa.Simulate
{
  /// <summary>
  /// Simulated API that shows the simulator window, switches the serial wrapper to simulation and
  /// stops the simulator's port reader at shutdown. Moves are mirrored into the camera view model.
  /// </summary>
  public class LanviZaSimulate : LanviZa
  {
    // object used to ensure thread safety when first accessing the instance
    private static readonly object instanceSyncLock = new object();

    // singleton pattern implementation
    // https://msdn.microsoft.com/en-us/library/ff650316.aspx
    private static ILanviZa _Instance;

    /// <summary>
    /// Default Constructor for Singleton Access
    /// </summary>
    protected LanviZaSimulate() : base(global::LanviZa.MicroController.Kamahi.MicroController.Instance, CameraViewModel.Instance, FocusRingStack.Instance) {
      // Set in the constructor, so simulation is on before Startup or any other call on the
      // instance.
      SerialPortWrapper.Instance.Simulate = true;
    }

    /// <summary>
    /// Gets the singleton Instance
    /// </summary>
    public static ILanviZa Instance {
      get {
        // use thread safe singleton pattern
        // http://csharpindepth.com/articles/general/singleton.aspx 
        // since this Meldatro API is a complicated object it doesn't make sense to be a true Singleton object
        // it is a Singleton by convention not by implementation

        // if there is no instance available, create a new one
        if ( _Instance == null ) {
          lock ( instanceSyncLock ) {
            // Checked again under the lock so that two threads passing the outer check still
            // create only one instance.
            if ( _Instance == null ) {
              _Instance = new LanviZaSimulate();
            }
          }
        }

        return _Instance;
      }
    }
    public CameraViewModel CameraVM => this.Camera as CameraViewModel;
    
    public override async Task<bool> Startup( string logPath, string logPrefix ) {
      // The window is shown before the base startup runs.
      SimulatorWindow.Instance().Show();
      // Powers the simulated firmware so that it answers on the simulated serial port.
      MicroControllerSimulator.Instance.ConnectPower();
      CameraVM.CassetteOffset = 0;
      return await base.Startup( logPath, logPrefix );
    }
    
    protected override async Task MicroControllerCassetteGoForward( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCassetteGoForward( delta, canToken );
      // A cancelled forward move leaves the view's offset unchanged.
      if ( canToken != null && canToken.IsCancellationRequested )
        return;
      if ( CameraVM != null )
        CameraVM.CassetteOffset += delta;
    }

    public override async Task Shutdown() {
      // Base shutdown is awaited first, so the port reader thread is stopped only after it has
      // finished.
      await base.Shutdown();
      MicroControllerSimulator.Instance.StopPortReadThread();
    }
    
    protected override async Task<bool> MicroControllerCameraGotoHome( CancellationTokenSource canToken ) {
      var homed = await base.MicroControllerCameraGotoHome( canToken );
      // Only a successful homing zeroes the view offset.
      if ( homed && CameraVM != null )
        CameraVM.CameraOffset = 0;
      return homed;
    }

    protected override async Task MicroControllerCameraGoDown( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCameraGoDown( delta, canToken );
      // Down adds delta and up subtracts it. For example, down 5 then up 2 gives 3.
      if ( CameraVM != null )
        CameraVM.CameraOffset += delta;
    }

    protected override async Task MicroControllerCameraGoUp( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCameraGoUp( delta, canToken );
      if ( CameraVM != null )
        CameraVM.CameraOffset -= delta;
    }

    protected override async Task<bool> SendRequestInsertCassette() {
      // The simulator position is reset first and copied into the view, so both read zero before
      // the insert request is sent.
      MicroControllerSimulator.Instance.Sposition = 0;
      if ( CameraVM != null )
        CameraVM.CassetteOffset = MicroControllerSimulator.Instance.Sposition;
      return await base.SendRequestInsertCassette();
    }    
  }
}
