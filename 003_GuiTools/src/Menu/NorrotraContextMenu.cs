/*
 * Builds a ContextMenuStrip from the inherited item list each time Show is called. The menu then
 * opens either relative to a form or at a screen point.
 */
using System.Windows.Forms;
using System.Drawing;

namespace GuiTools.Menu
{
    public class NorrotraContextMenu : NorrotraMenu
    {
        protected ContextMenuStrip getContextMenuStrip()
        {
            // A ToolStripItem has only one owner, so adding the items here moves them out of any
            // strip built earlier from the same list.
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            for (int i = 0; i < menuItemList.Count; i++)
            {
                ToolStripItem aItem = menuItemList[i];
                contextMenuStrip.Items.Add(aItem);
            }

            return contextMenuStrip;
        }

        public void Show(Form parent, Point whereToShow)
        {
            getContextMenuStrip().Show(parent,whereToShow);  
        }

        public void Show(Point whereToShow)
        {
            getContextMenuStrip().Show(whereToShow);
        }

    }
}
