/*
 * Builds a form that lists cursors. A CursorSelection is first filled with its embedded cursors;
 * if the native cursor calls are missing, the assembly's .cur resources are read as streams
 * instead. System cursors are then added. Each cursor becomes a clickable CursorUserControl in a
 * scrolling flow panel.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace GuiTools.NorrotraCursors
  {
  /// <summary>
  /// Shows every cursor of a CursorSelection (the embedded ones, then some system cursors) as a
  /// CursorUserControl. Clicking one makes it the cursor of the picker and shows its name.
  /// </summary>
  public class CursorPicker : Form
    {
    private readonly CursorSelection theCursorSelection;
    private readonly FlowLayoutPanel flowLayoutPanel;
    private readonly Label labelSelected;

    public CursorPicker()
      {
      theCursorSelection = new CursorSelection(false);
      try
        {
        theCursorSelection.AddAllEmbeddedCursors();
        }
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
        {
        // No user32 cursor calls here (Mono on Linux): the framework reads the embedded .cur files itself.
        File.Delete("temp.cur");
        AddEmbeddedCursorsFromStreams(theCursorSelection);
        }
      // System cursors are added after the embedded ones, so they appear after them in the panel.
      theCursorSelection.AddSameSystemCursors();

      SuspendLayout();
      flowLayoutPanel = new FlowLayoutPanel {Dock = DockStyle.Fill, AutoScroll = true};
      labelSelected = new Label {Dock = DockStyle.Bottom, Height = 20, Text = "Click a cursor to use it"};
      foreach (NorrotraCursor norrotraCursor in theCursorSelection.TheCursors)
        {
        var cursorUserControl = new CursorUserControl(norrotraCursor);
        cursorUserControl.Click += CursorUserControlClick;
        flowLayoutPanel.Controls.Add(cursorUserControl);
        }
      // The Fill panel is added before the bottom label, so the label is docked first and the
      // panel fills only the space above it.
      Controls.Add(flowLayoutPanel);
      Controls.Add(labelSelected);
      ClientSize = new Size(320, 200);
      Text = "Cursor Picker";
      ResumeLayout(false);
      }

    private static void AddEmbeddedCursorsFromStreams(CursorSelection aCursorSelection)
      {
      Assembly assembly = typeof(CursorSelection).Assembly;
      foreach (string sName in assembly.GetManifestResourceNames())
        {
        // Any resource whose manifest name contains ".cur" is taken, and its full manifest name
        // becomes the shown name.
        if (sName.IndexOf(".cur") != -1)
          {
          aCursorSelection.TheCursors.Add(new NorrotraCursor
            {
            Name = sName,
            TheCursor = new Cursor(assembly.GetManifestResourceStream(sName)),
            Source = NorrotraCursor.Sources.EmbeddeResource
            });
          }
        }
      }

    private void CursorUserControlClick(object sender, EventArgs e)
      {
      // The cast holds because the constructor attaches this handler only to CursorUserControl
      // instances.
      NorrotraCursor norrotraCursor = ((CursorUserControl) sender).TheNorrotraCursor;
      // The cursor is set on the flow panel, so it shows only while the pointer is over the panel
      // and not over the label.
      flowLayoutPanel.Cursor = norrotraCursor.TheCursor;
      labelSelected.Text = norrotraCursor.Name;
      }
    }
  }
