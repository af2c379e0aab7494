/*
 * A bordered tile that paints one NorrotraCursor's image at its top-left corner and shows the
 * cursor's name as a tooltip. The constructor that takes a cursor sizes the tile around that
 * cursor. The parameterless one only runs the designer layout for a 33 by 33 auto-sized control.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace GuiTools.NorrotraCursors
  {
  public class CursorUserControl: UserControl
    {
    private readonly NorrotraCursor theNorrotraCursor;
    private IContainer components;

    public CursorUserControl()
      {
      InitializeComponent();
      }

    public CursorUserControl(NorrotraCursor aNorrotraCursor)
      {
      theNorrotraCursor = aNorrotraCursor;
      SuspendLayout();
      // Both sides use the cursor's width, so the tile is square with 5 pixels of slack. For
      // example, a 32-pixel-wide cursor gives a 37 by 37 tile.
      Size = new Size(theNorrotraCursor.TheCursor.Size.Width+5, theNorrotraCursor.TheCursor.Size.Width+5 );
      BorderStyle = BorderStyle.FixedSingle;
      var toolTip = new ToolTip{ ShowAlways = true, InitialDelay = 200};
      string cursorName = theNorrotraCursor == null ? "unknown" : theNorrotraCursor.Name;
      toolTip.SetToolTip(this, cursorName );
      ResumeLayout(false);
      PerformLayout();
      }

    public NorrotraCursor TheNorrotraCursor
      {
      get { return theNorrotraCursor; }
      }

    private void DrawCursor(Graphics graphics)
      {
      var rectangle = new Rectangle( new Point(0, 0), theNorrotraCursor.TheCursor.Size );
      theNorrotraCursor.TheCursor.Draw(graphics, rectangle );
      }

    protected override void OnPaint( PaintEventArgs e )
      {
      DrawCursor(e.Graphics);
      // The cursor is drawn before base.OnPaint, so Paint handlers draw on top of it.
      base.OnPaint( e );
      }

    protected override void Dispose(bool disposing)
      {
      if (disposing && ( components != null ) ) components.Dispose();
      base.Dispose(disposing);
      }

    private void InitializeComponent()
      {
      this.SuspendLayout();
      // 
      // CursorUserControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoSize = true;
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Name = "CursorUserControl";
      this.Size = new System.Drawing.Size(33, 33);
      this.ResumeLayout(false);

      }
     }
   }
