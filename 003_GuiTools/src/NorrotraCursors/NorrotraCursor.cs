/*
 * Plain data holder that pairs a cursor with a display name and records where the cursor came
 * from.
 */
using System.Windows.Forms;

namespace GuiTools.NorrotraCursors
  {
  public class NorrotraCursor
    {
    public Sources Source;
    public string Name;
    public Cursor TheCursor;

    public enum Sources
      {
      EmbeddeResource,
      System,
      Unknown
      }

    /// <summary>
    /// Source stays at the enum's zero value, EmbeddeResource, unless it is set.
    /// </summary>
    public NorrotraCursor()
      {
      }

    public NorrotraCursor(Cursor aCursor, string aName)
      {
      Name = aName;
      TheCursor = aCursor;
      Source = Sources.System;
      }
    }
  }
