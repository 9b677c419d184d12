using System;
using System.Collections.Generic;
using System.Linq;
using SP49DevBoardGUI;
using SP49DevBoardGUI.MeasurementToolPlot;
using Xunit;
using static SP49DevBoardTests.ControlProbe;

namespace SP49DevBoardTests
{
    /// <summary>
    /// The program's window as Program creates it, fed from the board stand-in: at mid-scale it
    /// rests at 2.5 V / 5 kOhm = 0.5 mA and bursts to 2.5 V / 500 Ohm = 5 mA for 0.2 s once a
    /// second. One screen is 500 samples over 2 s; a streaming tick brings 25 of them.
    /// </summary>
    public class MainFormTests
    {
        static void Tick(MainForm Form, int Count)
        {
            for (int i = 0; i < Count; i++)
            {
                Form.FeedTimer_Tick(null, EventArgs.Empty);
            }
        }

        static double StandardDeviation(List<double> Values)
        {
            double Mean = Values.Average();
            return Math.Sqrt(Values.Sum(v => (v - Mean) * (v - Mean)) / Values.Count);
        }

        [Fact]
        public void StreamingSweepsTheBoardSamplesFromTheLeftEdge()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.StreamingButton.PerformClick();
                Tick(Form, 10);

                // 250 samples fill the left half of the screen, one second of the board's time
                // with one burst in it.
                List<double> Swept = Currents(Form.Plot, 0.02, 0.48);
                Assert.InRange(Median(Swept), 0.0003, 0.0007);
                Assert.InRange(Swept.Max(), 0.004, 0.006);
                Assert.Empty(Currents(Form.Plot, 0.52, 0.98));
            }
        }

        [Fact]
        public void TurningTheKnobChangesTheCurrentThatArrives()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Tick(Form, 10);
                double AtMidScale = Median(Currents(Form.Plot, 0.02, 0.48));

                // A drag from the knob's upper left quadrant one knob width (50 px) to the right
                // turns it by 50 %, from mid-scale to 5 V.
                Drag(Form.VdutKnob, 15, 10, 65, 10);
                Tick(Form, 10);

                Assert.InRange(AtMidScale, 0.0003, 0.0007);
                Assert.InRange(Median(Currents(Form.Plot, 0.52, 0.98)), 0.0008, 0.0012);
            }
        }

        [Fact]
        public void TriggeredCaptureStartsAtTheTriggerCrossingAndAveragesTheSetSweeps()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Form.AveragesUpDown.Value = 16;
                Form.TriggeredButton.PerformClick();

                // The sample that rises through the 1 mA trigger level lands on 0 s, the middle
                // of the screen: resting current before it, the burst after it.
                Tick(Form, 1);
                Assert.InRange(Currents(Form.Plot, 0.47, 0.47).Single(), 0.0003, 0.0007);
                Assert.InRange(Currents(Form.Plot, 0.53, 0.53).Single(), 0.0045, 0.0055);
                double SingleSweepNoise = StandardDeviation(Currents(Form.Plot, 0.25, 0.45));

                // The mean of 16 sweeps keeps the edge in place and has a quarter of the noise.
                Tick(Form, 15);
                Assert.InRange(Currents(Form.Plot, 0.47, 0.47).Single(), 0.0003, 0.0007);
                Assert.InRange(Currents(Form.Plot, 0.53, 0.53).Single(), 0.0045, 0.0055);
                Assert.True(StandardDeviation(Currents(Form.Plot, 0.25, 0.45)) < SingleSweepNoise / 2);
            }
        }

        [Fact]
        public void RangeBoxRedrawsTheCurrentAtTheSetScale()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Tick(Form, 10);
                double RiseAtOneMilliampere = BurstRiseInDivisions(Form.Plot);

                // The same samples at 2 mA a division: the burst's 4.5 mA rise above the resting
                // current spans half as many divisions.
                Form.RangeUpDown.Value = 2;

                Assert.InRange(RiseAtOneMilliampere, 4.0, 5.0);
                Assert.InRange(BurstRiseInDivisions(Form.Plot), 2.0, 2.5);
            }
        }

        /// <summary>
        /// How far the burst in the left half of the screen is drawn above the resting current, in
        /// divisions of the graph's height.
        /// </summary>
        static double BurstRiseInDivisions(MeasurementToolPlot Plot)
        {
            List<double> Swept = Currents(Plot, 0.02, 0.48);
            return (Swept.Max() - Median(Swept)) / Plot.VerticalUnitPerDiv_A;
        }

        [Fact]
        public void StopFeedsNothingMore()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                Tick(Form, 5);
                Form.StopButton.PerformClick();
                List<double> AtStop = Currents(Form.Plot, 0.02, 0.98);

                Tick(Form, 5);

                Assert.NotEmpty(AtStop);
                Assert.Equal(AtStop, Currents(Form.Plot, 0.02, 0.98));
            }
        }

        [Fact]
        public void TriggerLevelAboveEveryBurstAddsNothing()
        {
            using (MainForm Form = new MainForm())
            {
                Form.Show();
                // Dragging the trigger handle up by the graph's height raises the level by ten
                // divisions, from 1 mA to 11 mA, above the 5 mA bursts.
                int RightMarginX = Form.Plot.Width - Form.Plot.RightMargin / 2;
                Drag(Form.Plot, RightMarginX, Form.Plot.Height - Form.Plot.BottomMargin, RightMarginX, Form.Plot.TopMargin);
                Form.TriggeredButton.PerformClick();

                Tick(Form, 3);

                Assert.Equal(0.011, Form.Plot.VerticalRefMarker_A, 6);
                Assert.Empty(Currents(Form.Plot, 0.02, 0.98));
            }
        }
    }
}
