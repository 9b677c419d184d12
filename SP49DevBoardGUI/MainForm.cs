/*
 * Builds the window's controls in code, then polls the interface board on a 50 ms timer and passes
 * what it reads to the plot. The knob writes each new value straight to the board's VDUT. The
 * three buttons only set _FeedMode, which each tick reads to choose between streaming, one
 * triggered capture or nothing. The sample spacing comes from the plot's timebase, so that one
 * screen always holds SamplesPerScreen samples. The range box passes its milliampere setting to
 * the plot in amperes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SP49_InterfaceBoard_Library;
using SP49DevBoardGUI.CustomControls;
using SP49DevBoardGUI.MeasurementToolPlot;

namespace SP49DevBoardGUI
{
    /// <summary>
    /// The program's window: the knob that sets the DUT supply voltage VDUT, the run buttons, the
    /// number of triggered sweeps to average, the current range and the measurement plot, which a
    /// timer feeds from the interface board.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// Samples that span one screen, whatever the timebase, so a zoom keeps the sweep readable.
        /// </summary>
        const int SamplesPerScreen = 500;
        /// <summary>
        /// Streamed samples per timer tick, and the size of the chunks a capture is handed on in.
        /// </summary>
        const int SamplesPerChunk = 25;

        internal CustomGroupbox SupplyGroupbox;
        internal VoltageControl VdutKnob;
        internal Button StreamingButton;
        internal Button TriggeredButton;
        internal Button StopButton;
        internal Label AveragesLabel;
        internal NumericUpDown AveragesUpDown;
        internal Label RangeLabel;
        internal NumericUpDown RangeUpDown;
        internal MeasurementToolPlot.MeasurementToolPlot Plot;
        private Timer _FeedTimer;

        /// <summary>
        /// The one board object; the knob handler and every tick use it.
        /// </summary>
        private SP49_InterfaceBoard _Board;
        /// <summary>
        /// The buttons write this and FeedTimer_Tick reads it, so a mode change takes effect on the
        /// next tick.
        /// </summary>
        private RunMode _FeedMode;

        public MainForm()
        {
            Text = "SP49 Development Board";
            ClientSize = new Size(900, 600);

            SupplyGroupbox = new CustomGroupbox();
            SupplyGroupbox.Text = "DUT supply";
            SupplyGroupbox.CustomBackColor = Color.LightSteelBlue;
            SupplyGroupbox.SetBounds(12, 12, 270, 110);

            VdutKnob = new VoltageControl();
            VdutKnob.Text = "VDUT [V]";
            VdutKnob.SetBounds(10, 25, 250, 75);
            // This is set before the change handler below is attached and before _Board exists, so
            // it does not reach the board here. The constructor sends the value to the board
            // further down.
            VdutKnob.KnobPercentValue = 50;
            // The handler reads _Board when it runs, after the constructor has created it.
            VdutKnob.KnobPercentValueChanged += (sender, e) => _Board.VDUT = VdutKnob.CurValue;
            SupplyGroupbox.Controls.Add(VdutKnob);

            StreamingButton = new Button();
            StreamingButton.Text = "Streaming";
            StreamingButton.SetBounds(300, 20, 90, 30);
            StreamingButton.Click += (sender, e) => _FeedMode = RunMode.Streaming;

            TriggeredButton = new Button();
            TriggeredButton.Text = "Triggered";
            TriggeredButton.SetBounds(400, 20, 90, 30);
            TriggeredButton.Click += (sender, e) => _FeedMode = RunMode.Triggered;

            StopButton = new Button();
            StopButton.Text = "Stop";
            StopButton.SetBounds(500, 20, 90, 30);
            StopButton.Click += (sender, e) =>
            {
                _FeedMode = RunMode.Stop;
                // The plot is told to stop as well. Once stopped it shows both buffers, and the
                // next data starts again from the left edge.
                Plot.Stop();
            };

            AveragesLabel = new Label();
            AveragesLabel.Text = "Sweeps to average";
            AveragesLabel.SetBounds(300, 72, 120, 20);

            AveragesUpDown = new NumericUpDown();
            AveragesUpDown.Minimum = 1;
            AveragesUpDown.Maximum = 100;
            AveragesUpDown.SetBounds(420, 70, 60, 20);

            RangeLabel = new Label();
            RangeLabel.Text = "Current [mA / div]";
            RangeLabel.SetBounds(500, 72, 120, 20);

            RangeUpDown = new NumericUpDown();
            RangeUpDown.DecimalPlaces = 3;
            // The minimum keeps the scale above zero. NumericUpDown's default maximum of 100 stays
            // in force.
            RangeUpDown.Minimum = 0.001M;
            RangeUpDown.Value = 1;
            RangeUpDown.SetBounds(620, 70, 70, 20);
            // Converts milliamperes to amperes for each division, e.g. 2 becomes 0.002.
            RangeUpDown.ValueChanged += (sender, e) => Plot.RangeChange((double)RangeUpDown.Value / 1000);

            Plot = new MeasurementToolPlot.MeasurementToolPlot();
            Plot.SetBounds(12, 134, 876, 454);
            Plot.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            Controls.AddRange(new Control[] { SupplyGroupbox, StreamingButton, TriggeredButton, StopButton, AveragesLabel, AveragesUpDown, RangeLabel, RangeUpDown, Plot });

            _Board = new SP49_InterfaceBoard();
            // Sends the knob's starting value to the board, since the handler did not see it.
            _Board.VDUT = VdutKnob.CurValue;
            _FeedMode = RunMode.Streaming;

            _FeedTimer = new Timer();
            // At 50 ms a tick and 25 samples a tick, streaming draws 500 samples a second.
            _FeedTimer.Interval = 50;
            _FeedTimer.Tick += FeedTimer_Tick;
            _FeedTimer.Start();
        }

        /// <summary>
        /// Streaming takes the next chunk of samples; Triggered takes one capture, when the current
        /// rises through the plot's trigger level, and hands it on in chunks; Stop feeds nothing.
        /// </summary>
        internal void FeedTimer_Tick(object sender, EventArgs e)
        {
            // With 0.2 s a division and a 2 s screen this gives 2 / 500 = 0.004 s between samples.
            double SamplingtimeS = Plot.HorizontalUnitPerDiv_S * Plot.NumHorizontalGrids / SamplesPerScreen;
            double[] CurMeasValues;
            bool[] PP2Levels;
            bool[] PP3Levels;

            if (_FeedMode == RunMode.Streaming)
            {
                _Board.ReadStreamedData(SamplesPerChunk, SamplingtimeS, out CurMeasValues, out PP2Levels, out PP3Levels);
                Plot.AddStreamedData(CurMeasValues, SamplingtimeS, PP2Levels, PP3Levels);
            }
            else if (_FeedMode == RunMode.Triggered && _Board.ReadTriggeredData(Plot.VerticalRefMarker_A, SamplesPerScreen, SamplesPerScreen / 2, SamplingtimeS, out CurMeasValues, out PP2Levels, out PP3Levels))
            {
                // The capture holds 500 samples, 250 of them after the crossing of the plot's
                // trigger level. It is handed on in 20 chunks of 25 samples. Only the last chunk,
                // starting at 475, has its final flag set (475 + 25 >= 500).
                for (int Start = 0; Start < SamplesPerScreen; Start += SamplesPerChunk)
                {
                    // Each sweep is passed together with the averaging count, which is cast to
                    // ushort and kept between 1 and 100 by the box.
                    Plot.AddTriggeredData(CurMeasValues.Skip(Start).Take(SamplesPerChunk).ToArray(), SamplingtimeS, SamplesPerScreen / 2, SamplesPerScreen, Start + SamplesPerChunk >= SamplesPerScreen,
                        PP2Levels.Skip(Start).Take(SamplesPerChunk).ToArray(), PP3Levels.Skip(Start).Take(SamplesPerChunk).ToArray(), (ushort)AveragesUpDown.Value);
                }
            }
        }
    }
}
