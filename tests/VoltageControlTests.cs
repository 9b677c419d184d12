using System.Drawing;
using SP49DevBoardGUI.CustomControls;
using Xunit;

namespace SP49DevBoardTests
{
    public class VoltageControlTests
    {
        [Fact]
        public void PaintsKnobImageTurnedToItsValue()
        {
            using (VoltageControl Knob = new VoltageControl())
            using (Bitmap Picture = new Bitmap(200, 80))
            {
                Knob.Size = Picture.Size;
                Knob.Text = "VDUT";
                Knob.CurValue = 2.5;

                Knob.DrawToBitmap(Picture, new Rectangle(Point.Empty, Picture.Size));

                // The knob square is 50 px wide at (10, 5), so its centre is (35, 30). At 50 %
                // the knob image is turned by 180 degrees: its white pointer stands above the
                // centre and the grey disc shows below it.
                Assert.Equal(Color.FromArgb(255, 255, 255, 255), Picture.GetPixel(35, 15));
                Assert.Equal(Color.FromArgb(255, 0x50, 0x50, 0x50), Picture.GetPixel(35, 45));
            }
        }
    }
}
