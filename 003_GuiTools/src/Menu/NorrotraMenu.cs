/*
 * Collects ToolStripItems in order and turns them into a menu bar or a pop-up menu at the cursor,
 * and Add can merge another menu's items into this one.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace GuiTools.Menu
{
    public class NorrotraMenu
    {
        protected List<ToolStripItem> menuItemList;

        public NorrotraMenu()
        {
            menuItemList = new List<ToolStripItem>();            
        }

        public void Add(ToolStripItem aMenuItem)
        {
            menuItemList.Add(aMenuItem);
        }

        public void Add(NorrotraMenu aMenu)
        {
            // Only item references are copied, in their order, so both menus then list the same
            // items and aMenu's own list stays unchanged.
            foreach (ToolStripItem toolStripItem in aMenu.menuItemList)
            {
                menuItemList.Add(toolStripItem);
            }
        }

        public MenuStrip getMenuStrip()
        {
            // A new MenuStrip is built on each call, and it takes ownership of the items, so a
            // strip built earlier from this list loses them.
            MenuStrip menuStrip = new MenuStrip();
            for (int i = 0; i < menuItemList.Count; i++)
            {
                ToolStripItem aItem = menuItemList[i];
                menuStrip.Items.Add(aItem);            
            }

            return menuStrip;
        }

        public void show()
        {
            // A menu strip shows only inside a form, so without one the items open as a drop-down
            // at the cursor.
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            contextMenuStrip.Items.AddRange(menuItemList.ToArray());
            contextMenuStrip.Show(Cursor.Position);
        }
    }
}
