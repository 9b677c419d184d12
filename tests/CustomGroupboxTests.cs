/*
 * Checks that a CustomGroupbox fills CustomBackColor only below its caption, by calling its
 * protected background handler through ControlProbe.Raise into a bitmap the size of the box.
 */
using System.Drawing;
using System.Windows.Forms;
using SP49DevBoardGUI.CustomControls;
using Xunit;
using static SP49DevBoardTests.ControlProbe;

namespace SP49DevBoardTests
{
    public class CustomGroupboxTests
    {
        [Fact]
        public void FillsTheBackgroundBelowTheCaptionWithCustomBackColor()
        {
            using (CustomGroupbox Box = new CustomGroupbox())
            using (Bitmap Picture = new Bitmap(200, 100))
            using (Graphics g = Graphics.FromImage(Picture))
            {
                Box.Size = Picture.Size;
                Box.Text = "Caption";
                Box.CustomBackColor = Color.Red;

                // Mono's GroupBox paint fills BackColor over the whole box afterwards, so the
                // background is taken on its own.
                Raise(Box, "OnPaintBackground", new PaintEventArgs(g, Box.ClientRectangle));

                // Pixel (100, 90) lies well below the caption and must be red, while (100, 1) on
                // the caption row must stay unfilled.
                Assert.Equal(Color.Red.ToArgb(), Picture.GetPixel(100, 90).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), Picture.GetPixel(100, 1).ToArgb());
            }
        }
    }
}
