/*
 * A menu item that carries an arbitrary owner object and keeps a reference to the click handler it
 * was built with.
 */
using System;
using System.Windows.Forms;

namespace GuiTools.Menu
{
    public class NorrotraMenuItem : ToolStripMenuItem
    {
        public EventHandler eventHandler;
        public object norrotraOwner;

        public NorrotraMenuItem()
        { 
        }

        public NorrotraMenuItem(string aText, EventHandler anEventHandler, object anNorrotraOwner)
        {     
            this.Text = aText;
            norrotraOwner = anNorrotraOwner;

            // A null handler leaves Click unsubscribed, but the null is still stored in
            // eventHandler below.
            if (null != anEventHandler)
            {
                this.Click += new EventHandler(anEventHandler);
            }

            this.eventHandler = anEventHandler;
        }

        /// <summary>
        /// Same as the three-argument form with no owner, so NorrotraOwner returns null.
        /// </summary>
        public NorrotraMenuItem(string aText, EventHandler anEventHandler) : this(aText, anEventHandler, null)
        {
        }

        public object NorrotraOwner
        {
            get
            {
                return norrotraOwner;
            }
        }
    }
}
