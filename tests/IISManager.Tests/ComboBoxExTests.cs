/*
 * Checks the owner-drawn combo box by drawing its items into a 200 by 20 bitmap and reading pixels
 * back. It also calls the private list mouse-down handler through reflection to see which index
 * DeleteItem reports.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace IISManager.Tests
{
    public class ComboBoxExTests
    {
        /// <summary>
        /// Exposes the protected OnDrawItem so items can be drawn without showing the control or
        /// its list.
        /// </summary>
        private sealed class DrawnComboBox : ComboBoxEx
        {
            public void Draw(DrawItemEventArgs e)
            {
                OnDrawItem(e);
            }
        }

        [Fact]
        public void ItemsAreOwnerDrawnWithTheDeleteImageOnTheHighlightedOne()
        {
            using (DrawnComboBox combo = new DrawnComboBox())
            using (Bitmap bitmap = new Bitmap(200, 20))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                combo.Items.Add("one");
                Assert.Equal(DrawMode.OwnerDrawFixed, combo.DrawMode);
                combo.Draw(new DrawItemEventArgs(graphics, combo.Font, new Rectangle(0, 0, 200, 20), 0, DrawItemState.Selected));
                // The highlight's gradient at the left, the blank delete image in the button area.
                Color highlight = bitmap.GetPixel(2, 1);
                Assert.True(highlight.A == 255 && highlight.R == 255 && highlight.B < 240, highlight.ToString());
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(188, 7).ToArgb());

                // Nothing is drawn without an item; a click on the delete image reports the item
                // drawn there last, as after a scroll.
                combo.Draw(new DrawItemEventArgs(graphics, combo.Font, new Rectangle(0, 0, 200, 20), -1, DrawItemState.None));
                combo.Items.Add("two");
                combo.Draw(new DrawItemEventArgs(graphics, combo.Font, new Rectangle(0, 0, 200, 20), 1, DrawItemState.Selected));
                int deleted = -1;
                combo.DeleteItem += (sender, e) => deleted = e.Index;
                // OnListMouseDown is private, so reflection calls it with a null sender and a left
                // click at (188, 7). The reported index is 1, the last item drawn, rather than one
                // worked out from the click position.
                typeof(ComboBoxEx).GetMethod("OnListMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, new object[] { null, new MouseEventArgs(MouseButtons.Left, 1, 188, 7, 0) });
                Assert.Equal(1, deleted);
            }
        }
    }
}
