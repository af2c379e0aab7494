using System;
using System.Threading.Tasks;
using LanviZa.Microi;
using LanviZa.Resources.Status;
using LanviZa.Simulate;
using RalreTra.ViewModels;
using ILanviZa = LanviZa.Interfaces.Api.ILanviZa;

namespace ImageCaptureModule.ViewModels.DeviceSetup
{
    /// <summary>
    /// The MICRO-I shown in the device setup window: the same device the capture screen uses (the
    /// simulated ones when ImageCaptureViewModel.Simulate or SimulateCamera is set), started when
    /// the view opens so its status can be read, set by auto exposure (illumination and exposure),
    /// and shut down before the window closes.
    /// </summary>
    public class MicroiViewModel : ViewModelBase
    {
        private readonly ILanviZa api;
        private string _Message;
        private LanviZaStatus _Status;

        public MicroiViewModel()
        {
            if (ImageCaptureViewModel.Simulate)
            {
                api = LanviZaSimulate.Instance;
            }
            else if (ImageCaptureViewModel.SimulateCamera)
            {
                api = LanviZaSimulateCamera.Instance;
            }
            else
            {
                api = LanviZaMicroi.Instance;
            }
            AutoExposureCommand = new RelayCommand(RunAutoExposureAsync);
            StartupAsync();
        }

        public RelayCommand AutoExposureCommand { get; private set; }

        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                RaisePropertyChanged(() => Message);
            }
        }

        public LanviZaStatus Status
        {
            get { return _Status; }
            set
            {
                _Status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        private async void StartupAsync()
        {
            Message = "Connecting to the MICRO-I";
            if (await api.Startup(null, null))
            {
                Message = "Loading MICRO-I Status";
                Status = await api.LoadStatus();
                Message = "MICRO-I connected";
            }
            else
            {
                Message = string.Format("The MICRO-I was not found.{0}Please ensure the MICRO-I is connected, powered on & the drivers are installed.", Environment.NewLine);
            }
        }

        /// <summary>
        /// Lets the device set its illumination and exposure, then reads the status back so the
        /// window shows what the device now holds.
        /// </summary>
        private async void RunAutoExposureAsync()
        {
            Message = "Running auto exposure";
            double exposure = await api.RunAutoExposure();
            Status = await api.LoadStatus();
            Message = string.Format("Auto exposure set the exposure to {0}", exposure);
        }

        /// <summary>
        /// Shuts the device down and then raises <paramref name="shutdownComplete"/>, so the
        /// window closes only once the device is released.
        /// </summary>
        public async void Shutdown(EventHandler shutdownComplete)
        {
            await api.Shutdown();
            shutdownComplete?.Invoke(this, EventArgs.Empty);
        }
    }
}
