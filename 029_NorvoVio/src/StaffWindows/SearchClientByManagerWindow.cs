using NorvoVio.ClientWindows;
using NorvoVio.Models;
using NorvoVio.ViewModels;

namespace NorvoVio.StaffWindows
{
    /// <summary>
    /// Client search limited to the clients of one manager: the client search window over a
    /// search for that staff member. A pick sets ClientId and returns true.
    /// </summary>
    public class SearchClientByManagerWindow : SearchClientWindow
    {
        public SearchClientByManagerWindow(bool active, Staff staff)
            : base(new SearchClientViewModel(active, staff))
        {
            Title = "Search Client By Manager";
        }
    }
}
