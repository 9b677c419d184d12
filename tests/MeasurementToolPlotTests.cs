using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using SP49DevBoardGUI.MeasurementToolPlot;
using Xunit;
using static SP49DevBoardTests.ControlProbe;

namespace SP49DevBoardTests
{
    /// <summary>
    /// A plot at its defaults, 0.2 s and 1 mA a division, with a graph of 500 x 300 px at (60, 35):
    /// 50 px a division across, 30 px up, 0 A on the bottom edge. 500 samples 4 ms apart span the
    /// 2 s screen.
    /// </summary>
    public class MeasurementToolPlotTests
    {
        const double Sampling_S = 0.004;

        static MeasurementToolPlot NewPlot()
        {
            MeasurementToolPlot Plot = new MeasurementToolPlot();
            Plot.Size = new Size(580, 355);
            return Plot;
        }

        static double[] Constant(int Count, double Value)
        {
            return Enumerable.Repeat(Value, Count).ToArray();
        }

        static double ReadAt(MeasurementToolPlot Plot, double Fraction)
        {
            return Median(Currents(Plot, Fraction - 0.02, Fraction + 0.02));
        }

        /// <summary>
        /// One triggered sweep of 100 samples, 50 of them after the trigger: from -0.196 s to
        /// +0.2 s, the middle fifth of the screen.
        /// </summary>
        static void Sweep(MeasurementToolPlot Plot, double[] Values, ushort NumSamplesToAverage)
        {
            Plot.AddTriggeredData(Values, Sampling_S, 50, 100, true, null, null, NumSamplesToAverage);
        }

        static void DragTimeOrigin(MeasurementToolPlot Plot, int DistanceX)
        {
            Rectangle Area = Graph(Plot);
            int Centre = Area.X + Area.Width / 2;
            Drag(Plot, Centre, Area.Y + 5, Centre + DistanceX, Area.Y + 5);
        }

        [Fact]
        public void StreamedSamplesSweepFromTheLeftEdge()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                Assert.False(Plot.AddStreamedData(Constant(125, 0.003), Sampling_S));

                Assert.InRange(ReadAt(Plot, 0.05), 0.0029, 0.0031);
                Assert.InRange(ReadAt(Plot, 0.22), 0.0029, 0.0031);
                Assert.Empty(Currents(Plot, 0.27, 0.95));
            }
        }

        [Fact]
        public void ChunkPastTheRightEdgeWrapsIntoTheOtherBuffer()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                // 500 samples fill the screen; the 100 after them start again at the left edge
                // and draw over the older sweep.
                Assert.True(Plot.AddStreamedData(Constant(500, 0.003).Concat(Constant(100, 0.006)).ToArray(), Sampling_S));

                Assert.InRange(ReadAt(Plot, 0.1), 0.0059, 0.0061);
                Assert.InRange(ReadAt(Plot, 0.6), 0.0029, 0.0031);
            }
        }

        [Fact]
        public void EmptyChunkOrZeroSamplingTimeIsIgnored()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                bool[] Pin1Levels = { true, true };
                Assert.False(Plot.AddStreamedData(null, Sampling_S, null, Pin1Levels));
                Assert.False(Plot.AddStreamedData(new double[0], Sampling_S, null, Pin1Levels));
                Assert.False(Plot.AddStreamedData(Constant(2, 0.003), 0, null, Pin1Levels));

                // Ignored before the Pin 1 levels are taken: no trace and no Pin 1 check box.
                Assert.Empty(Currents(Plot, 0.05, 0.95));
                Assert.Empty(Pixels(Plot, new Rectangle(0, 0, Plot.Width - 1, Plot.Height - 1), Color.AliceBlue));
            }
        }

        [Fact]
        public void TriggeredSweepStartsAtThePreTriggerTime()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                Sweep(Plot, Constant(50, 0.002).Concat(Constant(50, 0.004)).ToArray(), 1);

                Assert.Empty(Currents(Plot, 0.05, 0.38));
                Assert.InRange(ReadAt(Plot, 0.45), 0.0019, 0.0021);
                Assert.InRange(ReadAt(Plot, 0.55), 0.0039, 0.0041);
                Assert.Empty(Currents(Plot, 0.62, 0.95));
            }
        }

        [Fact]
        public void LaterSweepsAverageIntoTheSamePoints()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                Sweep(Plot, Constant(100, 0.002), 4);
                Sweep(Plot, Constant(100, 0.004), 4);
                Assert.InRange(ReadAt(Plot, 0.5), 0.0029, 0.0031);

                // Running mean: (3 mA * 2 + 6 mA) / 3.
                Sweep(Plot, Constant(100, 0.006), 4);
                Assert.InRange(ReadAt(Plot, 0.5), 0.0039, 0.0041);
            }
        }

        [Theory]
        [InlineData(false)] // a new averaging count
        [InlineData(true)]  // a timebase change, even to the same timebase
        public void NewAveragingCountOrTimebaseChangeStartsOver(bool ChangeTimebase)
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                Sweep(Plot, Constant(100, 0.002), 4);
                if (ChangeTimebase)
                {
                    Plot.TimebaseChange(0.2);
                }
                Sweep(Plot, Constant(100, 0.004), (ushort)(ChangeTimebase ? 4 : 3));

                Assert.InRange(ReadAt(Plot, 0.5), 0.0039, 0.0041);
            }
        }

        [Fact]
        public void StopShowsBothBuffersAndTheLastWrittenTimeInAShortWindow()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                // 0.1 s across the screen, below ContinuousPlottingTime: while streaming, only the
                // last whole sweep shows.
                Plot.TimebaseChange(0.01);
                Plot.AddStreamedData(Constant(500, 0.003).Concat(Constant(100, 0.006)).ToArray(), 0.0002);
                Assert.InRange(ReadAt(Plot, 0.1), 0.0029, 0.0031);
                Assert.Empty(Pixels(Plot, Graph(Plot), Color.Blue));

                Plot.Stop();
                Assert.InRange(ReadAt(Plot, 0.1), 0.0059, 0.0061);
                List<Point> Separator = Pixels(Plot, Graph(Plot), Color.Blue);
                Assert.NotEmpty(Separator);
                Assert.All(Separator, p => Assert.InRange(p.X, 155, 165));

                // The next data streams again, from the left edge into cleared buffers.
                Plot.AddStreamedData(Constant(50, 0.001), 0.0002);
                Assert.InRange(ReadAt(Plot, 0.05), 0.0009, 0.0011);
                Assert.Empty(Currents(Plot, 0.15, 0.95));
            }
        }

        [Fact]
        public void TimebaseChangeKeepsA100nsFloorAndReportsTheTimebaseUsed()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                List<double> Reported = new List<double>();
                Plot.TimebaseChanged += (sender, e) => Reported.Add(e.NewTimebase_s);

                Plot.TimebaseChange(1e-9);
                Assert.Equal(1e-7, Plot.HorizontalUnitPerDiv_S, 15);
                Plot.TimebaseChange(0.05);
                Assert.Equal(0.05, Plot.HorizontalUnitPerDiv_S, 15);

                Assert.Equal(new[] { 1e-7, 0.05 }, Reported);
            }
        }

        [Theory]
        [InlineData(true, 0.25, 0.0025)]
        [InlineData(false, 0.4, 0.0)]
        public void OriginLimitsKeepTheOriginWithinHalfAScreen(bool Limited, double ExpectedShift_S, double ExpectedReading_A)
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                // Two divisions of 0.2 s; half a screen at 0.05 s a division is 0.25 s.
                DragTimeOrigin(Plot, -100);
                Plot.LimitHorizontalOrigin_Left = Limited;
                Plot.TimebaseChange(0.05);
                Assert.Equal(ExpectedShift_S, Plot.HorizontalOriginShift_S, 9);

                // The current's origin starts half a screen of 1 mA divisions up, 5 mA, which is
                // more than half a screen of 0.5 mA divisions. Kept there, 2.5 mA lies on the
                // bottom edge (read as 0); held to 2.5 mA, 0 A is on the bottom edge again.
                Plot.LimitVerticalOrigin_Top = Limited;
                Plot.RangeChange(0.0005);
                Assert.Equal(0.0005, Plot.VerticalUnitPerDiv_A, 15);
                Plot.AddStreamedData(Constant(250, 0.0025), 0.001);
                Assert.InRange(ReadAt(Plot, 0.1), ExpectedReading_A - 0.0001, ExpectedReading_A + 0.0001);
            }
        }

        [Fact]
        public void WheelOverThePlotZoomsTheTimebaseAroundTheMouse()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                List<double> Reported = new List<double>();
                Plot.TimebaseChanged += (sender, e) => Reported.Add(e.NewTimebase_s);
                Rectangle Area = Graph(Plot);

                Mouse(Plot, "OnMouseWheel", Area.X + Area.Width / 2, Area.Y + 150, -120);
                Assert.Equal(0.21, Plot.HorizontalUnitPerDiv_S, 9);
                Assert.Equal(0, Plot.HorizontalOriginShift_S, 9);

                // Over the right edge that edge keeps its time: 5 * 0.21 s = 5 * 0.2 s + 0.05 s.
                Mouse(Plot, "OnMouseWheel", Area.Right, Area.Y + 150, 120);
                Assert.Equal(0.2, Plot.HorizontalUnitPerDiv_S, 9);
                Assert.Equal(0.05, Plot.HorizontalOriginShift_S, 9);

                Assert.Equal(new[] { 0.21, 0.2 }, Reported.Select(t => System.Math.Round(t, 9)));
            }
        }

        [Fact]
        public void DraggingTheTimeOriginHandleShiftsTheTime()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                List<double> Reported = new List<double>();
                Plot.HorizontalOriginShifted += (sender, e) => Reported.Add(e.NewShift_s);

                // Two divisions to the left: the screen shows 0.4 s later.
                DragTimeOrigin(Plot, -100);

                Assert.Equal(0.4, Plot.HorizontalOriginShift_S, 9);
                Assert.Equal(new[] { 0.4 }, Reported.Select(t => System.Math.Round(t, 9)));
            }
        }

        [Fact]
        public void DraggingTheTriggerHandleMovesTheTriggerLevel()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                List<double> Reported = new List<double>();
                Plot.VerticalRefShifted += (sender, e) => Reported.Add(e.NewShift_A);
                Rectangle Area = Graph(Plot);

                // The 1 mA handle sits one division above the bottom edge; up one more division.
                Drag(Plot, Area.Right - 3, Area.Bottom - 30, Area.Right - 3, Area.Bottom - 60);

                Assert.Equal(0.002, Plot.VerticalRefMarker_A, 9);
                Assert.Equal(new[] { 0.002 }, Reported.Select(i => System.Math.Round(i, 9)));
            }
        }

        [Fact]
        public void ClickOnACheckBoxHidesOrShowsItsChannelAndSelectsIt()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                List<double> Reported = new List<double>();
                Plot.VerticalOriginShifted += (sender, e) => Reported.Add(System.Math.Round(e.NewShift_A, 9));
                Rectangle Whole = new Rectangle(0, 0, Plot.Width - 1, Plot.Height - 1);
                Rectangle CheckBoxRow = new Rectangle(0, 0, Plot.Width - 1, Plot.TopMargin - 1);

                // Pin 1 levels and no Pin 0 levels: the Pin 1 box stands after the place of the
                // Pin 0 box and label, where a click finds it.
                Plot.AddStreamedData(Constant(250, 0.003), Sampling_S, null, Enumerable.Repeat(true, 250).ToArray());
                List<Point> Pin1Box = Pixels(Plot, CheckBoxRow, Color.AliceBlue);
                Assert.NotEmpty(Pin1Box);
                int Pin1BoxX = (int)Pin1Box.Average(p => p.X);
                int Pin1BoxY = (int)Pin1Box.Average(p => p.Y);

                Click(Plot, Pin1BoxX, Pin1BoxY);
                Assert.Empty(Pixels(Plot, Whole, Color.AliceBlue));
                Click(Plot, Pin1BoxX, Pin1BoxY);
                Assert.NotEmpty(Pixels(Plot, CheckBoxRow, Color.AliceBlue));

                // Pin 1 is selected: the wheel over the left margin moves its origin, and the
                // current's origin, which the event carries, stays at 5 mA.
                Mouse(Plot, "OnMouseWheel", 10, 150, -120);

                // The current's box: its channel hides, is selected, and its origin moves.
                Click(Plot, 66, 26);
                Assert.Empty(Currents(Plot, 0.05, 0.95));
                Mouse(Plot, "OnMouseWheel", 10, 150, -120);
                Click(Plot, 66, 26);
                Assert.NotEmpty(Currents(Plot, 0.05, 0.95));

                Assert.Equal(new[] { 0.005, 0.006 }, Reported);
            }
        }

        [Fact]
        public void DoubleClickThenTwoClicksPlaceTheXDiffMarkerAndItsLabel()
        {
            using (MeasurementToolPlot Plot = NewPlot())
            {
                Plot.AddStreamedData(Constant(500, 0.003), Sampling_S);
                Rectangle Area = Graph(Plot);
                int Y = Area.Y + 150;
                Assert.Empty(Pixels(Plot, Area, Color.Orange));

                // A double click brings its own presses and releases; none of them places a point.
                Click(Plot, Area.X + 200, Y);
                Mouse(Plot, "OnMouseDown", Area.X + 200, Y);
                Mouse(Plot, "OnMouseDoubleClick", Area.X + 200, Y);
                Mouse(Plot, "OnMouseUp", Area.X + 200, Y);
                Click(Plot, Area.X + 100, Y);
                Click(Plot, Area.X + 300, Y);

                List<Point> MarkerLines = Pixels(Plot, Area, Color.Orange);
                Assert.True(MarkerLines.Count(p => p.X == Area.X + 100) > Area.Height / 2);
                Assert.True(MarkerLines.Count(p => p.X == Area.X + 300) > Area.Height / 2);
                Assert.True(MarkerLines.Count(p => p.X == Area.X + 200) < Area.Height / 2);
                Assert.NotEmpty(Pixels(Plot, Area, Color.DarkSlateGray));
            }
        }
    }
}
