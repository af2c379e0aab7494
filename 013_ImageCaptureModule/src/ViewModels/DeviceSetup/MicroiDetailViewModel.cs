using System;

using RalreTra.ViewModels;


namespace ImageCaptureModule.ViewModels.DeviceSetup
{
    /// <summary>
    /// Device detail view interaction logic
    /// </summary>
    public class MicroiDetailViewModel : ViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Create the user and register device
        /// </summary>
        public MicroiDetailViewModel()
        {
            DeviceVm = new MicroiViewModel();
            SetupCommands();
        }  // Constructor

        #endregion  // Constructor

        #region Commands

        private void SetupCommands()
        {
            SetupCommand(() => CloseCommand, CloseCommandExecute);
        }  // SetupCommands

        #region Close

        /// <summary>
        /// Shutdown the device and close the form
        /// </summary>
        public RelayCommand CloseCommand
        {
            get;
            set;
        }  // CloseCommand

        /// <summary>
        /// Raising the CloseView event here passes the delegate it holds right now, so the window
        /// must subscribe before this runs. It is null if no one has subscribed. The window closes
        /// when the device view model invokes it.
        /// </summary>
        private void CloseCommandExecute()
        {
            // Shutdown the device
            DeviceVm.Shutdown(CloseView);
        }  // CloseCommandExecute

        #endregion  // Close

        #region Events

        // Event to close the form
        public event EventHandler CloseView;

        #endregion  // Events

        #endregion  // Commands

        #region Public Properties

        public MicroiViewModel DeviceVm
        {
            get;
            set;
        }  // DeviceVm

        #endregion  // Public Properties

        #region Public Methods

        /// <summary>
        /// Handle closing form
        /// </summary>
        public void Closing()
        {
            // Uses the same path as the Close command, so closing the window also shuts the device
            // down before anything closes.
            DeviceVm.Shutdown(CloseView);
        }  // Closing

        #endregion  // Public Methods

    }  // Class MicroiDetailViewModel
}  // Namespace ImageCaptureModule.ViewModels.DeviceSetup
