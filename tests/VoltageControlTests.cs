using System.Collections.Generic;
using System.Drawing;
using SP49DevBoardGUI.CustomControls;
using Xunit;
using static SP49DevBoardTests.ControlProbe;

namespace SP49DevBoardTests
{
    /// <summary>
    /// A 200 x 80 knob control at its defaults, 0 to 5 V with 3 digits: the knob square is 50 px
    /// wide at (10, 5), so its centre is (35, 30).
    /// </summary>
    public class VoltageControlTests
    {
        static VoltageControl NewKnob(List<double> Reported)
        {
            VoltageControl Knob = new VoltageControl();
            Knob.Size = new Size(200, 80);
            Knob.KnobPercentValueChanged += (sender, e) => Reported.Add(e.NewKnobPercentValue);
            return Knob;
        }

        [Fact]
        public void PaintsKnobImageTurnedToItsValue()
        {
            using (VoltageControl Knob = NewKnob(new List<double>()))
            {
                Knob.Text = "VDUT";
                Knob.CurValue = 2.5;

                using (Bitmap Picture = Paint(Knob))
                {
                    // At 50 % the knob image is turned by 180 degrees: its white pointer stands
                    // above the centre and the grey disc shows below it.
                    Assert.Equal(Color.FromArgb(255, 255, 255, 255), Picture.GetPixel(35, 15));
                    Assert.Equal(Color.FromArgb(255, 0x50, 0x50, 0x50), Picture.GetPixel(35, 45));
                }
            }
        }

        [Theory]
        [InlineData(2.337, false, 120, 35, 2.35)]   // up to the next BigChange step
        [InlineData(2.337, false, -120, 35, 2.30)]  // down to the step below
        [InlineData(2.35, false, 120, 35, 2.40)]    // already on a step: a whole step
        [InlineData(5.0, false, 120, 35, 5.0)]      // clamped at MaxValue
        [InlineData(0.0, false, -120, 35, 0.0)]     // clamped at MinValue
        [InlineData(2.337, true, 120, 35, 2.34)]    // Ctrl held: SmallChange steps
        [InlineData(2.337, false, 120, 150, 2.337)] // over the readout, not the knob
        public void WheelOverTheKnobStepsToTheNextStep(double Start, bool CtrlHeld, int Delta, int X, double Expected)
        {
            List<double> Reported = new List<double>();
            using (VoltageControl Knob = NewKnob(Reported))
            {
                Knob.CurValue = Start;
                HoldControlKey(CtrlHeld);
                try
                {
                    Mouse(Knob, "OnMouseWheel", X, 30, Delta);
                }
                finally
                {
                    HoldControlKey(false);
                }

                Assert.Equal(Expected, Knob.CurValue, 9);
                Assert.Equal(Expected == Start ? new double[0] : new[] { Expected * 20 }, Reported.ConvertAll(p => System.Math.Round(p, 6)));
            }
        }

        [Fact]
        public void DragOverTheKnobTurnsItByQuadrant()
        {
            List<double> Reported = new List<double>();
            using (VoltageControl Knob = NewKnob(Reported))
            {
                Knob.KnobPercentValue = 50;

                // Upper left quadrant: moving right turns up, 50 % per knob width.
                Drag(Knob, 15, 10, 25, 10);
                Assert.Equal(60, Knob.KnobPercentValue, 6);

                // Once released, moving does nothing.
                Mouse(Knob, "OnMouseMove", 45, 10);
                Assert.Equal(60, Knob.KnobPercentValue, 6);

                // Lower right quadrant: moving right turns down.
                Drag(Knob, 55, 50, 65, 50);
                Assert.Equal(50, Knob.KnobPercentValue, 6);

                // Far past the end of the scale: clamped at 100 %.
                Drag(Knob, 15, 10, 115, 10);
                Assert.Equal(100, Knob.KnobPercentValue, 6);

                // A press beside the knob starts no drag.
                Mouse(Knob, "OnMouseDown", 150, 30);
                Mouse(Knob, "OnMouseMove", 100, 30);
                Assert.Equal(100, Knob.KnobPercentValue, 6);

                Assert.Equal(new double[] { 60, 50, 100 }, Reported.ConvertAll(p => System.Math.Round(p, 6)));
            }
        }

        [Fact]
        public void CurValueMapsToThePercentageAndClamps()
        {
            using (VoltageControl Knob = NewKnob(new List<double>()))
            {
                Knob.KnobPercentValue = 40;
                Assert.Equal(2.0, Knob.CurValue, 9);

                Knob.MinValue = 1;
                Knob.MaxValue = 3;
                Knob.CurValue = 2.5;
                Assert.Equal(75, Knob.KnobPercentValue, 9);

                Knob.CurValue = 7;
                Assert.Equal(100, Knob.KnobPercentValue, 9);
                Knob.CurValue = -1;
                Assert.Equal(0, Knob.KnobPercentValue, 9);
            }
        }
    }
}
