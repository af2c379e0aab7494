/*
 * Builds a named list of Windows Forms cursors from two sources: every manifest resource in the
 * executing assembly whose name contains ".cur", and seven stock cursors from the Cursors class.
 * Each embedded resource is copied to a file named temp.cur in the current directory and loaded
 * through user32, and then the file is deleted. Because every load reuses that one file name,
 * these loads have to run one at a time. Lookups search the list by exact name in insertion order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GuiTools.NorrotraCursors
  {
  public class CursorSelection
    {
    [DllImport("user32.dll")]
    private static extern IntPtr LoadCursorFromFile(String fileName);

    [DllImport("user32.dll")]
    private static extern IntPtr CreateIconFromResource(byte[] presbits, uint dwResSize, bool fIcon, uint dwVer);

    public readonly List<NorrotraCursor> TheCursors = new List<NorrotraCursor>();

    /// <summary>
    /// With loadAll false the list starts empty and the Add methods can be called later. Each call
    /// appends again, so calling one twice gives duplicate entries.
    /// </summary>
    public CursorSelection(bool loadAll)
      {
      if (loadAll)
        {
        AddAllEmbeddedCursors();
        AddSameSystemCursors();
        }
      }

    public void AddAllEmbeddedCursors()
      {
      TheCursors.AddRange(GetAllEmbeddedCursors());
      }

    public void AddSameSystemCursors()
      {
      TheCursors.AddRange(GetSomeSystemCursors());
      }

    public NorrotraCursor GetCursorByName(string aCursorName)
      {
      // Returns the first exact, case-sensitive match, or null when no entry has that name. When
      // both sources are loaded through the constructor, embedded entries come first.
      return TheCursors.FirstOrDefault( aNorrotraCursor => aNorrotraCursor.Name == aCursorName );
      }

    private static Cursor LoadNewCursorFromFile(string fileName)
      {
      // -- SmallArrow ------------------------------------
      byte[] byts = GuiTools.Properties.Resources.smallArrow;
      // The cursor is first built from the embedded smallArrow bytes only to get a Cursor object.
      // Reflection then sets its instance field named handle to the handle loaded from the file,
      // so the returned object shows the file's cursor.
      Cursor newCursor = CreateBlackWhiteCursorFromResource(byts);
      IntPtr hCur = LoadCursorFromFile(fileName);
      newCursor.GetType().InvokeMember("handle", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetField,
        null, newCursor, new object[] { hCur });


      return newCursor;
      }

    private static List<NorrotraCursor> GetAllEmbeddedCursors()
      {
      var cursorList = new List<NorrotraCursor>();

      Assembly assembly = Assembly.GetExecutingAssembly();
      string[] resourceNames = assembly.GetManifestResourceNames();

      foreach (string sName in resourceNames)
        {
        // The test matches ".cur" anywhere in the name, not only as an extension, and it is
        // case-sensitive.
        if (sName.IndexOf(".cur") != -1)
          {
          Stream ms = assembly.GetManifestResourceStream(sName);

          Cursor cursor = GetCursorFromResource(ms);

          // Name keeps the full manifest resource name exactly as returned by
          // GetManifestResourceNames.
          var norrotraCursor = new NorrotraCursor {Name = sName, TheCursor = cursor, Source = NorrotraCursor.Sources.EmbeddeResource};
          cursorList.Add(norrotraCursor);
          }
        }
      return cursorList;
      }

    private static List<NorrotraCursor> GetSomeSystemCursors()
      {
      var norrotraCursors = new List<NorrotraCursor>();
      NorrotraCursor newCursor = new NorrotraCursor(Cursors.Cross, "Cross");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.Arrow, "Arrow");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.UpArrow, "UpArrow");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.Hand, "Hand");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.WaitCursor, "WaitCursor");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.SizeAll, "SizeAll");
      norrotraCursors.Add(newCursor);
      newCursor = new NorrotraCursor(Cursors.Default, "Default");
      norrotraCursors.Add(newCursor);
      return norrotraCursors;
      }

    private static void CopyStream(Stream input, Stream output)
      {
      var buffer = new byte[8192];
      int bytesRead;
      // Read returns 0 only at the end of the stream, which ends the loop. A short read just
      // writes fewer bytes.
      while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
        {
        output.Write(buffer, 0, bytesRead);
        }
      }


    private static Cursor GetCursorFromResource(byte[] aResource)
      {
      using (var ms = new MemoryStream(aResource))
      using (Stream output = File.OpenWrite("temp.cur"))
        {
        CopyStream(ms, output);
        }
      
      Cursor cursor = LoadNewCursorFromFile("temp.cur");
      File.Delete("temp.cur");
      return cursor;
      }

    private static Cursor GetCursorFromResource(Stream aResourceStream)
      {
      // The using block closes the file before LoadCursorFromFile opens it, and deletion waits
      // until after loading.
      using (Stream output = File.OpenWrite("temp.cur"))
        {
        CopyStream(aResourceStream, output);
        }

      Cursor cursor = LoadNewCursorFromFile("temp.cur");
      File.Delete("temp.cur");
      return cursor;
      }
   

    private static Cursor CreateBlackWhiteCursorFromResource(byte[] resource)
      {
      // Passing false for fIcon asks for a cursor rather than an icon. A zero handle means the
      // bytes could not be turned into a cursor and leads to the exception below.
      IntPtr cursorHandle = CreateIconFromResource(resource, (uint) resource.Length, false, 0x00030000);
      IntPtr zp = IntPtr.Zero;
      if (!zp.Equals(cursorHandle))
        {
        return new Cursor(cursorHandle);
        }

      throw new ApplicationException("Could not create cursor from Embedded resource ");
      }
    }
  }
