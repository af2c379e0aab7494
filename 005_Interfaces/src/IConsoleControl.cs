using System;
using System.Linq;

namespace Interfaces
{
    /// <summary>
    /// Carries console output from worker threads to the interface thread, which owns the window.
    /// </summary>
    public interface IConsoleControl
    {
        // https://stackoverflow.com/questions/340858/backgroundworker-and-cross-thread-invoke/340898

        void FireConsoleEvent(ConsoleEventArgs e); // fire an event from the Background Worker Thread --> GUIThread

        void writeToConsole(string aConsoleString);// write a string to the Console() windows --> GUIThread

        void AddEventListner(ConsoleEventHandler aConsoleEventHandler); // adds an event handler to be called when an event happens

        void ConsoleEventHappened(object sender, ConsoleEventArgs e); // is called by the default event handler()        
    }
}
