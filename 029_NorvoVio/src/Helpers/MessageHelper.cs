using System.Windows;

namespace NorvoVio
{
    /// <summary>
    /// Shows a short notice or question to the user (selection prompts, input checks and
    /// confirmations in the table maintenance screens).
    /// </summary>
    public static class MessageHelper
    {
        public static void ShowMessage(string message)
        {
            MessageBox.Show(message);
        }

        /// <summary>
        /// Asks a question with the given buttons and returns the answer.
        /// </summary>
        public static MessageBoxResult ShowMessage(string message, string caption, MessageBoxButton buttons)
        {
            return MessageBox.Show(message, caption, buttons);
        }
    }
}
