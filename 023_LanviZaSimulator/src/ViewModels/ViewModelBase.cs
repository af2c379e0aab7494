using LanviZa.Simulator.Helpers;

namespace LanviZa.Simulator.ViewModels
{
    /// <summary>
    /// Base for the simulator's view models.
    /// </summary>
    public class ViewModelBase : PropertyChangedBase
    {
    }
}
