using System.Threading;
using System.Threading.Tasks;
using LanviZa.Interfaces.Api;
using LanviZa.MicroController.Kamahi;
using LanviZa.Simulator.ViewModels;
using LanviZa.Stacking;

namespace LanviZa.Simulate
{
  /// <summary>
  /// Simulated API that mirrors camera and cassette moves into the shared camera view model. Unlike
  /// the other simulated variant, it shows no window and does not touch serial settings.
  /// </summary>
  public class LanviZaSimulateCamera : LanviZa
  {
    // object used to ensure thread safety when first accessing the instance
    private static readonly object instanceSyncLock = new object();

    // singleton pattern implementation
    // https://msdn.microsoft.com/en-us/library/ff650316.aspx
    private static ILanviZa _Instance;

    protected LanviZaSimulateCamera() : base(global::LanviZa.MicroController.Kamahi.MicroController.Instance, CameraViewModel.Instance, FocusRingStack.Instance) {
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
              _Instance = new LanviZaSimulateCamera();
            }
          }
        }

        return _Instance;
      }
    }

    /// <summary>
    /// Null when Camera is not a CameraViewModel, which is why the move overrides test it before
    /// use.
    /// </summary>
    public CameraViewModel CameraVM => this.Camera as CameraViewModel;

    public override async Task<bool> Startup( string logPath, string logPrefix ) {
      // Reset before base startup so the view starts from a zero cassette offset.
      CameraVM.CassetteOffset = 0;
      return await base.Startup( logPath, logPrefix );
    }

    protected override async Task MicroControllerCassetteGoForward( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCassetteGoForward( delta, canToken );
      // A cancelled forward move leaves the view's offset unchanged, so the view only counts moves
      // that were not cancelled.
      if ( canToken != null && canToken.IsCancellationRequested )
        return;
      if ( CameraVM != null )
        CameraVM.CassetteOffset += delta;
    }

    protected override async Task<bool> MicroControllerCameraGotoHome( CancellationTokenSource canToken ) {
      var homed = await base.MicroControllerCameraGotoHome( canToken );
      // Only a successful homing zeroes the view offset. A failed homing leaves it where it was.
      if ( homed && CameraVM != null )
        CameraVM.CameraOffset = 0;
      return homed;
    }

    protected override async Task MicroControllerCameraGoDown( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCameraGoDown( delta, canToken );
      // Down adds delta and up subtracts it. For example, down 5 then up 2 leaves the offset at 3.
      // Camera moves do not check for cancellation.
      if ( CameraVM != null )
        CameraVM.CameraOffset += delta;
    }

    protected override async Task MicroControllerCameraGoUp( int delta, CancellationTokenSource canToken ) {
      await base.MicroControllerCameraGoUp( delta, canToken );
      if ( CameraVM != null )
        CameraVM.CameraOffset -= delta;
    }

    protected override async Task<bool> SendRequestInsertCassette() {
      // Cleared before the request is sent, so the view shows zero even if insertion then fails.
      if ( CameraVM != null )
        CameraVM.CassetteOffset = 0;
      return await base.SendRequestInsertCassette();

    }
  }
}
