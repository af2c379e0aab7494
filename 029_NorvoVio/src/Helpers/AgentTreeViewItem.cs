/*
 * A plain holder that pairs an Agent with a flag saying whether it has child items.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;

using NorvoVio.ViewModels;
using NorvoVio.Models;

namespace NorvoVio.Helpers
{
    public class AgentTreeViewItem
    {
        public Agent Data { get; set; }
        public bool HasChildren { get; set; }
    }
}
