/*
 * Shows a CursorPicker and collects the NorrotraCursor behind each CursorUserControl in its
 * FlowLayoutPanel. It then checks that the embedded cursors are offered with a loaded Cursor and
 * that the system ones appear in one fixed order.
 */
using System.Linq;
using System.Windows.Forms;
using GuiTools.NorrotraCursors;
using Xunit;

namespace Enterprise.Tests.Part003
{
    [Collection("Part003.WinForms")]
    public class CursorPickerTests
    {
        [Fact]
        public void PickerOffersEmbeddedAndSystemCursors()
        {
            using (var picker = new CursorPicker())
            {
                picker.Show();
                var offered = ImageViewerTests.FindControl<FlowLayoutPanel>(picker).Controls.OfType<CursorUserControl>()
                    .Select(c => c.TheNorrotraCursor).ToList();

                Assert.Contains(offered, c => c.Name.EndsWith("CrossHairBlack.cur") && c.Source == NorrotraCursor.Sources.EmbeddeResource && c.TheCursor != null);
                Assert.Contains(offered, c => c.Name.EndsWith("SmallLeftUpArrowBlack.cur"));
                // Assert.Equal compares the two sequences element by element, so the order of the
                // picker's system cursors is pinned as well as their names.
                Assert.Equal(new[] { "Cross", "Arrow", "UpArrow", "Hand", "WaitCursor", "SizeAll", "Default" },
                    offered.Where(c => c.Source == NorrotraCursor.Sources.System).Select(c => c.Name));
            }
        }
    }
}
