/*
 * Declares a view model with only an empty parameterless constructor, so it holds no state,
 * subscribes to nothing and creating it has no side effects.
 */
using System.Windows.Threading;

using RalreTra.ViewModels;

using LanviZa.Resources.Events;
using LanviZa.Resources.Status;
using LanviZa.Resources.Parameters;

using LanviZa.Interfaces.Api;

using LanviZa.Microi;
using LanviZa.Simulate;


namespace ImageCaptureModule.ViewModels
{
    public class CaptureProcessorViewModel
    {

        public CaptureProcessorViewModel()
        {
        }  // Constructor

    }  // Class CaptureProcessorViewModel
}  // Namepsace ImageCaptureModule.ViewModels
