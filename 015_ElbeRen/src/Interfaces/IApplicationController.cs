/*
 * Declares a controller with an Active flag, a parent IController, event firing, a worker-thread
 * entry point, and calls to process now, mark a frame's start and finish, and stop.
 */
namespace ElbeRen.Interfaces
{
    public interface IApplicationController
    {
        void FireApplicationEvent(ApplicationControllerEventArgs e);
        IController ParentController { get; set; }
        bool Active
        {
            get;
            set;
        }
        void WorkerThread();
        void ProcessNow();
        void startProcessingFrame();
        void FinishedProcessingFrame();
        void StopNow();
    }
}
