/*
 * Starts the Windows Forms message loop on a single-threaded apartment thread, with a CursorPicker
 * window as the main form.
 */
using System;
using System.Windows.Forms;

namespace GuiTools.NorrotraCursors
  {
  static class Program
    {

    /// <summary>
    /// Der Haupteinstiegspunkt für die Anwendung.
    /// </summary>
    [STAThread]
    static void Main()
      {
      Application.EnableVisualStyles();
      Application.SetCompatibleTextRenderingDefault(false);
      Application.Run( new CursorPicker());
      }
    }
  }
