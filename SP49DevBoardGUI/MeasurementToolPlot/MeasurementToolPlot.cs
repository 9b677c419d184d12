/*
 * Draws a live plot of one current channel and two logic-level channels, and lets the mouse pan,
 * zoom, move offsets and the trigger level, and measure between two cursors. AddStreamedData and
 * AddTriggeredData fill one of two alternating point lists per channel under locks and request
 * repaints. OnPaint copies those lists to arrays, maps time and value to pixels through the shared
 * per-division scales and shifts, and draws the grid, traces, labels, markers and cursor readouts.
 * The mouse handlers edit the same scales and shifts, raise the shift and timebase events, and set
 * _ListResetRequired so the next data call clears the lists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// All state lives in fields of this one control. The scale and shift fields define the visible
    /// window, the six point lists hold the data, and the marker and drag fields carry interaction
    /// state between the mouse events and OnPaint.
    /// </summary>
    class MeasurementToolPlot : Control
    {
        #region Variables used for user braphic modifications

        /// <summary>
        /// When true, each OnMouseWheel branch multiplies the wheel delta by -1, so zoom, pan,
        /// offset and trigger-level steps all run the other way.
        /// </summary>
        public bool RevertZoomingDirection; //Used in case the mouse wheel scrolling direction is inverted
        /// <summary>
        /// Passed to Graphics.Clear in OnPaint, so it fills the margins around the graph;
        /// GraphBackgroundBrush fills the graph area itself.
        /// </summary>
        public Color ControlBackgroundColor;
        public Brush GraphBackgroundBrush;
        public Pen GraphBorderPen;
        /// <summary>
        /// Dotted by default in the constructor; OnPaint draws one line at the end of each
        /// division.
        /// </summary>
        public Pen GridLinePen;
        /// <summary>
        /// Used for every text on the control: the header labels, tick labels, checkbox captions
        /// and cursor readouts.
        /// </summary>
        public Brush GridTextBrush;

        /// <summary>
        /// Each channel has a pen and brush pair. The pen draws the trace line, and the brush draws
        /// the 'x' point markers, the checkbox fill and that channel's offset triangle.
        /// </summary>
        public Pen LinePen;
        public Pen Pin0LinePen;
        public Pen Pin1LinePen;
        /// <summary>
        /// Draws the vertical line at _ContinuousStream_CurT, which separates freshly written
        /// points from the previous sweep. It appears only when the visible span reaches
        /// ContinuousPlottingTime or the plot is stopped.
        /// </summary>
        public Pen ContinuousDisplayVerticalLinePen;
        public Brush PointMarkerBrush;
        public Brush Pin0PointMarkerBrush;
        public Brush Pin1PointMarkerBrush;

        /// <summary>
        /// Used for the cursor lines, the horizontal line between two cursors and the circle around
        /// each measured point.
        /// </summary>
        public Pen MarkerLinePen;
        /// <summary>
        /// Fills the box behind the cursor readouts drawn by OnPaint and DrawPointLabel, so the
        /// text stays legible over the traces.
        /// </summary>
        public Brush MarkerLabelBackgroundBrush;
        public Brush MarkerLabelTextBrush;

        /// <summary>
        /// Triangle at the top edge showing where t = 0 lies. Its pixel width and height are also
        /// used for the left-edge offset triangles of all three channels and for their mouse hit
        /// boxes.
        /// </summary>
        public Brush OriginMarkerBrush;
        public int OriginMarkerWidth;
        public int OriginMarkerHeight;

        /// <summary>
        /// Left-pointing triangle on the right edge at the trigger level. Its width and height also
        /// set the hit box used by OnMouseMove and OnMouseDown.
        /// </summary>
        public Brush RefMarkerBrush;
        public int RefMarkerWidth;
        public int RefMarkerHeight;

        /// <summary>
        /// Pixel gaps between the client rectangle and the graph area. Every handler rebuilds the
        /// graph area from these, so a change takes effect on the next event. LeftMargin holds the
        /// current tick labels; TopMargin holds the header text and checkboxes.
        /// </summary>
        public int LeftMargin;
        public int TopMargin;
        public int BottomMargin;
        public int RightMargin;

        /// <summary>
        /// Number of divisions across and down. The visible span is this count times the
        /// per-division value, centred on the shift. Tick label code divides these counts by 2 as
        /// integers, so an even count keeps the centre tick exact.
        /// </summary>
        public int NumHorizontalGrids;
        public int NumVerticalGrids;

        /// <summary>
        /// Seconds per horizontal division. It is set through TimebaseChange, which keeps it at 100
        /// ns or more.
        /// </summary>
        double _HorizontalUnitPerDiv_S;
        /// <summary>
        /// Amperes per vertical division for the current channel, set through RangeChange.
        /// </summary>
        double _VerticalUnitPerDiv_A;
        /// <summary>
        /// Per-division value shared by both logic channels. At its value of 1, levels 0 and 1 are
        /// one division apart; no member here changes it.
        /// </summary>
        double _VerticalUnitPerDiv_Pinx_V;

        /// <summary>
        /// Decimal places used for rounding. HorizontalLabel_Digits also rounds the values that
        /// pick the unit of the header and current labels. VerticalLabel_Digits rounds the tick
        /// texts and cursor readouts.
        /// </summary>
        public int HorizontalLabel_Digits;
        public int VerticalLabel_Digits;

        /// <summary>
        /// Each shift is the value shown at the centre of the graph: the window runs from the shift
        /// minus half the span to the shift plus half the span. With the constructor values the
        /// current shift is 5 mA, so the view spans 0 to 10 mA.
        /// </summary>
        double _HorizontalOriginMarkerShift_S;
        double _VerticalOriginMarkerShift_A;
        double _VerticalPin0MarkerShift_V;
        double _VerticalPin1MarkerShift_V;

        /// <summary>
        /// Clamp flags for the shifts. LimitHorizontalOrigin_Right keeps the shift at -half the
        /// span or more, so t = 0 stays left of the right edge; _Left does the same for the left
        /// edge. LimitVerticalOrigin_Bottom keeps the vertical shift at -half the span or more, so
        /// zero is no higher than the top edge; _Top keeps zero no lower than the bottom edge.
        /// </summary>
        public bool LimitHorizontalOrigin_Right;
        public bool LimitHorizontalOrigin_Left;
        public bool LimitVerticalOrigin_Top;
        public bool LimitVerticalOrigin_Bottom;

        /// <summary>
        /// Trigger reference level in amperes. It is drawn as the right-edge triangle and reported
        /// through VerticalRefShifted, and unlike the shifts it is never clamped.
        /// </summary>
        double _VerticalRefMarker_A;
        #endregion






        //Mouse moves
        bool _HorizontalOriginMarkerMoving;
        /// <summary>
        /// Horizontal drag state captured in OnMouseDown: the pixel where the drag began and the
        /// shift at that moment. OnMouseMove recomputes the shift from these each time instead of
        /// adding deltas, so rounding does not build up over a drag.
        /// </summary>
        int _HorizontalOriginMarkerMovingStart;
        double _HorizontalOriginMarkerStart;

        /// <summary>
        /// Vertical drag state shared by the three channels. _MovingChannel records which shift the
        /// start value came from and which shift OnMouseMove writes.
        /// </summary>
        bool _VerticalOriginMarkerMoving;
        int _VerticalOriginMarkerMovingStart;
        double _VerticalOriginMarkerStart;

        /// <summary>
        /// Trigger-level drag state, following the same pattern as the horizontal drag.
        /// </summary>
        bool _VerticalRefMarkerMoving;
        int _VerticalRefMarkerMovingStart;
        double _VerticalRefMarkerStart;

        /// <summary>
        /// Set together with the vertical drag flag. It also selects whether the drag is scaled by
        /// the current or the pin per-division value.
        /// </summary>
        int _MovingChannel; //0-current, 1-pin0, 2-pin1



        //Operational variables
        RunMode _CurRunMode;
        /// <summary>
        /// Two lists per channel form a double buffer. The list picked by _CurListAdderSwitch
        /// receives new samples, while the other keeps the previous sweep or capture. X is time in
        /// seconds and Y is amperes or a 0/1 level. Each list object is also its own lock, which
        /// guards the copies made in OnPaint against writes in the Add methods.
        /// </summary>
        List<PointF> _PointList_0;
        List<PointF> _PointList_1;

        /// <summary>
        /// Level lists use the same timestamps as the current lists. They store 1 or 0, or the
        /// running mean of those values while averaging.
        /// </summary>
        List<PointF> _Pin0LevelPointList_0;
        List<PointF> _Pin0LevelPointList_1;
        List<PointF> _Pin1LevelPointList_0;
        List<PointF> _Pin1LevelPointList_1;

        /// <summary>
        /// Averaging counters for triggered mode. The first counts completed captures already
        /// folded into the list being filled; the second is the index of the next point to update
        /// within the capture in progress.
        /// </summary>
        int _NumAveragesDoneCurList;
        int _NumPointsAddedCurAvg;

        int _TargetNumAverage; //Number of average is received in the triggered data. If this number changes compared to the previous received one, need to clear the plots.
        int _CurrentNumAverage; //Number of already done averages in the received triggered data
        
        /// <summary>
        /// Holds 0 or 1. It flips when a sweep reaches tMax in streaming mode, or when enough
        /// captures have been averaged in triggered mode.
        /// </summary>
        int _CurListAdderSwitch; //Holds the information about which list needs to be added with new data.
        /// <summary>
        /// With 0, OnPaint treats physical list 0 as the finished list and list 1 as the one being
        /// filled; with 1 the roles are swapped.
        /// </summary>
        int _CurListDisplaySwitch; //Holds the information about which list(with points) needs to beshown. This list is not the same as _CurListAdderSwitch.

        /// <summary>
        /// Time of the last stored sample. OnPaint draws ContinuousDisplayVerticalLinePen there to
        /// show where the sweep writes.
        /// </summary>
        double _ContinuousStream_CurT;

        bool _ListResetRequired; //This boolean needs to be set to true when some of the values changes, resulting in the need to recalculate points displayed.
                                 //Timebase, offset, range changes are some examples.

        public double ContinuousPlottingTime = 0.5; //In seconds, defines the treshold of time between continuous streamed data and triggered captured data

        /// <summary>
        /// Sets a minimum gap between data-driven redraws of 1000 / MaxRefreshRate ms, which is 20
        /// ms at the default of 50, measured from _LastDraw. A value of 0 gives an infinite period,
        /// so streamed data then never invalidates on its own.
        /// </summary>
        public int MaxRefreshRate = 50; //Maximum refresh rate the measured data is redrawn

        //Moving marker variables
        MarkerMode _CurMarkerMode;
        /// <summary>
        /// Measurement cursor state. _MarkerActive is toggled by a double-click. _MarkerPoint0 and
        /// _MarkerPoint1 are pixel positions fixed by later clicks, each with a Done flag, and
        /// _MarkerCurMousePosition follows the mouse while a point is still free.
        /// </summary>
        bool _MarkerActive;
        PointF _MarkerPoint0;
        bool _MarkerPoint0Done;
        PointF _MarkerPoint1;
        bool _MarkerPoint1Done;
        PointF _MarkerCurMousePosition;
        /// <summary>
        /// Set on activation so that the mouse-up ending the activating double-click does not place
        /// the first cursor.
        /// </summary>
        bool _MarkerNewlyActivated;

        /// <summary>
        /// Fraction of a division. 'x' point markers are drawn when two neighbouring plotted points
        /// are at least this far apart; at 500 px and 10 divisions the threshold is 12.5 px.
        /// </summary>
        public double DivisionFracPlotPointMarkersThreshold = 0.25;


        /// <summary>
        /// Time of the last OnPaint. The Add methods compare it with 1000 / MaxRefreshRate ms
        /// before invalidating.
        /// </summary>
        DateTime _LastDraw;

        /// <summary>
        /// Visibility flags toggled by the header checkboxes. The Received flags become true on the
        /// first non-empty level array, and no member here clears them. Until then the pin's
        /// checkbox and triangle are neither drawn nor clickable.
        /// </summary>
        private bool _PlotCurrent;
        private bool _PlotPin0;
        private bool _Pin0ValuesReceived;
        private bool _PlotPin1;
        private bool _Pin1ValuesReceived;
        /// <summary>
        /// 0 means current, 1 means pin 0 and 2 means pin 1. The selected channel's trace is drawn
        /// last so it lies on top, its caption is bold, and wheel and drag actions on the left
        /// margin act on its offset.
        /// </summary>
        int _SelectedChannel;
        /// <summary>
        /// Checkbox captions. Their measured widths position the next checkbox, so OnPaint and the
        /// mouse handlers place the boxes alike only while they measure the same strings with
        /// this.Font.
        /// </summary>
        string CheckboxCurrentStringText;
        public string CheckboxPin0StringText;
        public string CheckboxPin1StringText;


        #region Events
        /// <summary>
        /// Subscribers are stored in the private delegate below. The event is raised from
        /// OnMouseMove and OnMouseWheel when a drag or a wheel step below the graph changes the
        /// horizontal shift.
        /// </summary>
        public event EventHandler<HorizontalReferenceShiftedEventArgs> HorizontalOriginShifted
        {
            add { onHorizontalOrigShifted += value; }
            remove { onHorizontalOrigShifted -= value; }
        }
        private EventHandler<HorizontalReferenceShiftedEventArgs> onHorizontalOrigShifted;

        /// <summary>
        /// Raised when a drag or wheel step on the left margin changes a vertical offset, for
        /// whichever channel is being moved.
        /// </summary>
        public event EventHandler<VerticalReferenceShiftedEventArgs> VerticalOriginShifted
        {
            add { onVerticalOrigShifted += value; }
            remove { onVerticalOrigShifted -= value; }
        }
        private EventHandler<VerticalReferenceShiftedEventArgs> onVerticalOrigShifted;

        /// <summary>
        /// Raised when the trigger level changes by drag or by the wheel right of the graph; the
        /// args carry the new level in amperes.
        /// </summary>
        public event EventHandler<VerticalReferenceShiftedEventArgs> VerticalRefShifted
        {
            add { onVerticalRefShifted += value; }
            remove { onVerticalRefShifted -= value; }
        }
        private EventHandler<VerticalReferenceShiftedEventArgs> onVerticalRefShifted;

        /// <summary>
        /// Raised by every TimebaseChange call, including wheel zooms, with the timebase after the
        /// 100 ns floor is applied.
        /// </summary>
        public event EventHandler<TimebaseChangedEventArgs> TimebaseChanged
        {
            add { onTimebaseChanged += value; }
            remove { onTimebaseChanged -= value; }
        }
        private EventHandler<TimebaseChangedEventArgs> onTimebaseChanged;

        #endregion



        /// <summary>
        /// Sets the default colours, scales and layout. The vertical shift starts at half the span
        /// (5 mA with 10 divisions of 1 mA), so zero current sits on the bottom edge and the view
        /// shows 0 to 10 mA.
        /// </summary>
        public MeasurementToolPlot()
        {
            ControlBackgroundColor = Color.Black;
            GraphBackgroundBrush = Brushes.Black;
            GraphBorderPen = Pens.DarkGray;
            GridLinePen = new Pen(Color.DarkGray);
            GridLinePen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
            GridTextBrush = Brushes.White;

            OriginMarkerBrush = Brushes.YellowGreen;
            RefMarkerBrush = Brushes.WhiteSmoke;

            LinePen = Pens.Red;
            PointMarkerBrush = Brushes.Red;
            Pin0LinePen = Pens.GreenYellow;
            Pin0PointMarkerBrush = Brushes.GreenYellow;
            Pin1LinePen = Pens.AliceBlue;
            Pin1PointMarkerBrush = Brushes.AliceBlue;
            ContinuousDisplayVerticalLinePen = Pens.Blue;

            MarkerLinePen = Pens.Orange;
            MarkerLabelBackgroundBrush = Brushes.DarkSlateGray;
            MarkerLabelTextBrush = Brushes.White;



            //These are the initial values setting on the widget, 
            //but the user can and must change these values according to the live measurements.
            NumHorizontalGrids = 10;
            NumVerticalGrids = 10;
            _HorizontalUnitPerDiv_S = 0.2;
            _VerticalUnitPerDiv_A = 0.001;
            _VerticalUnitPerDiv_Pinx_V = 1;
            HorizontalLabel_Digits = 2;
            VerticalLabel_Digits = 2;

            OriginMarkerWidth = 10;
            OriginMarkerHeight = 10;
            _HorizontalOriginMarkerShift_S = 0;
            _VerticalOriginMarkerShift_A = NumVerticalGrids / 2f * _VerticalUnitPerDiv_A;
            _VerticalPin0MarkerShift_V = 0;
            _VerticalPin1MarkerShift_V = 0;
            LimitHorizontalOrigin_Right = false;
            LimitHorizontalOrigin_Left = false;
            LimitVerticalOrigin_Top = false;
            LimitVerticalOrigin_Bottom = true;


            _VerticalRefMarker_A = 0.001;
            RefMarkerWidth = 10;
            RefMarkerHeight = 10;

            LeftMargin = 60;
            TopMargin = 35;
            BottomMargin = 20;
            RightMargin = 20;

            _CurMarkerMode = MarkerMode.XDiff;
            _MarkerActive = false;
            // Double buffering lets OnPaint clear and redraw the whole control on every call
            // without visible flicker.
            this.DoubleBuffered = true;
            // Starts in Streaming with empty lists. Whichever Add method runs first compares its
            // own mode with this one and resets the lists if they differ.
            _CurRunMode = RunMode.Streaming;
            _PointList_0 = new List<PointF>();
            _PointList_1 = new List<PointF>();
            _Pin0LevelPointList_0 = new List<PointF>();
            _Pin0LevelPointList_1 = new List<PointF>();
            _Pin1LevelPointList_0 = new List<PointF>();
            _Pin1LevelPointList_1 = new List<PointF>();
            _CurListAdderSwitch = 0;
            _CurListDisplaySwitch = 0;
            _ContinuousStream_CurT = 0;
            _LastDraw = DateTime.Now;
            _PlotCurrent = true;
            _PlotPin0 = true;
            _Pin0ValuesReceived = false;
            _PlotPin1 = true;
            _Pin1ValuesReceived = false;
            CheckboxCurrentStringText = "Current";
            CheckboxPin0StringText = "PP2 logical level";
            CheckboxPin1StringText = "PP3 logical level";
            _SelectedChannel = 0;
        }

        /// <summary>
        /// Sets seconds per division and re-applies the horizontal clamp flags for the new span. It
        /// then floors the value at 100 ns, raises TimebaseChanged and marks the lists for reset,
        /// because the stored X values were laid out for the old window.
        /// </summary>
        public void TimebaseChange(double TimebaseS)
        {
            _HorizontalUnitPerDiv_S = TimebaseS;


            // Example: 10 divisions at 0.1 s give limits of ±0.5 s, so with
            // LimitHorizontalOrigin_Right a shift of -0.8 s becomes -0.5 s.
            if (_HorizontalOriginMarkerShift_S < -NumHorizontalGrids / 2f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Right)
            {
                _HorizontalOriginMarkerShift_S = -NumHorizontalGrids / 2f * _HorizontalUnitPerDiv_S;
            }
            else if (_HorizontalOriginMarkerShift_S > NumHorizontalGrids / 2f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Left)
            {
                _HorizontalOriginMarkerShift_S = NumHorizontalGrids / 2f * _HorizontalUnitPerDiv_S;
            }

            // Floor of 100 ns per division. A zero or negative request, such as a wheel step below
            // the smallest increment, ends here instead of producing a zero span, which the pixel
            // mapping divides by.
            if (_HorizontalUnitPerDiv_S < 100e-9)
            {
                _HorizontalUnitPerDiv_S = 100e-9;
            }
            // Handlers receive the value after the floor was applied.
            if (onTimebaseChanged != null)
            {
                TimebaseChangedEventArgs e = new TimebaseChangedEventArgs();
                e.NewTimebase_s = _HorizontalUnitPerDiv_S;
                onTimebaseChanged(this, e);
            }

            // The next Add call clears all six lists and restarts, instead of mixing points laid
            // out for the old window with new ones.
            _ListResetRequired = true;
            Invalidate();
        }
        /// <summary>
        /// Sets amperes per vertical division and re-applies the vertical clamp flags; unlike
        /// TimebaseChange it has no floor and raises no event. Example: with the default Bottom
        /// limit and 10 divisions, moving to 0.0005 A/div clamps a shift of -0.004 A to -0.0025 A.
        /// </summary>
        public void RangeChange(double Range)
        {
            _VerticalUnitPerDiv_A = Range;

            if (_VerticalOriginMarkerShift_A < -NumVerticalGrids / 2f * _VerticalUnitPerDiv_A && LimitVerticalOrigin_Bottom)
            {
                _VerticalOriginMarkerShift_A = -NumVerticalGrids / 2f * _VerticalUnitPerDiv_A;
            }
            else if (_VerticalOriginMarkerShift_A > NumVerticalGrids / 2f * _VerticalUnitPerDiv_A && LimitVerticalOrigin_Top)
            {
                _VerticalOriginMarkerShift_A = NumVerticalGrids / 2f * _VerticalUnitPerDiv_A;
            }

            // Forces the next data call to rebuild the lists for the new scale.
            _ListResetRequired = true;
            Invalidate();
        }

        /// <summary>
        /// Appends a block of streamed samples to the sweep. Samples start at tMin and advance by
        /// SamplingtimeS; once the time reaches tMax, the remaining samples go to the other list
        /// starting again from tMin, and the call returns true to report that wrap. Each Pin array
        /// is used only up to its own length, so a shorter level array leaves its lists shorter.
        /// </summary>
        public bool AddStreamedData(double[] CurMeasValues, double SamplingtimeS, bool[] Pin0Levels = null, bool[] Pin1Levels = null)
        {
            bool DisplayGotoNext = false;

            // An empty block or a zero sample time returns false without touching any state; a
            // zero step would stamp every sample with the same X.
            if (CurMeasValues == null || CurMeasValues.Length < 1 || SamplingtimeS == 0)
            {
                return DisplayGotoNext;
            }

            // Any non-empty level array, in either Add method, makes that pin's checkbox and
            // offset triangle appear from the next paint on.
            if(Pin0Levels != null && Pin0Levels.Length > 0)
            {
                _Pin0ValuesReceived = true;
            }
            if (Pin1Levels != null && Pin1Levels.Length > 0)
            {
                _Pin1ValuesReceived = true;
            }


            // Visible time window, computed with the same formula as OnPaint so samples land
            // exactly across the graph width. With 10 divisions of 0.2 s and no shift it runs from
            // -1 s to 1 s.
            double tMin = -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;
            double tMax = NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;


            // Coming from triggered or stopped mode, or after any scale or shift change, all
            // points are discarded. Writing restarts in list 0 at tMin, while the now empty list 1
            // takes the role of the old sweep.
            if (_CurRunMode != RunMode.Streaming || _ListResetRequired)
            {
                _CurRunMode = RunMode.Streaming;
                _ListResetRequired = false;

                // Each list is cleared under its own lock, so a copy in OnPaint sees either the
                // whole list or an empty one.
                lock (_PointList_0)
                {
                    _PointList_0.Clear();
                }
                lock (_PointList_1)
                {
                    _PointList_1.Clear();
                }
                lock (_Pin0LevelPointList_0)
                {
                    _Pin0LevelPointList_0.Clear();
                }
                lock (_Pin0LevelPointList_1)
                {
                    _Pin0LevelPointList_1.Clear();
                }
                lock (_Pin1LevelPointList_0)
                {
                    _Pin1LevelPointList_0.Clear();
                }
                lock (_Pin1LevelPointList_1)
                {
                    _Pin1LevelPointList_1.Clear();
                }

                _CurListAdderSwitch = 0;
                _CurListDisplaySwitch = 1;
                // Puts the sweep line at the left edge until the first sample arrives.
                _ContinuousStream_CurT = tMin;
            }

            // Windows of ContinuousPlottingTime or more (0.5 s by default) redraw on any new data.
            // Narrower windows redraw only when a sweep wraps, which is set further down, because
            // OnPaint then shows only finished sweeps.
            bool RefreshNeeded = (tMax - tMin) >= ContinuousPlottingTime;

            double t = 0;
            // Adds to list 0. The three locks for one list index are nested in the order current,
            // pin 0, pin 1.
            if (_CurListAdderSwitch == 0)
            {
                int NumAdded = 0;
                lock (_PointList_0)
                {
                    lock (_Pin0LevelPointList_0)
                    {
                        lock (_Pin1LevelPointList_0)
                        {

                            // Continues from the last stored time, or starts one step before tMin
                            // so that the first sample lands exactly on tMin. Because X is stored
                            // as float, the resumed time is the float-rounded value.
                            t = _PointList_0.Count > 0 ? _PointList_0[_PointList_0.Count - 1].X : tMin - SamplingtimeS;
                            for (int n = 0; n < CurMeasValues.Length; n++)
                            {
                                // Sample n is stamped t + SamplingtimeS and t then advances, so
                                // after the loop t equals the X of the last added sample.
                                _PointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));
                                if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }
                                NumAdded++;
                                t += SamplingtimeS;

                                // Stops once the stamp reaches the right edge. Example: from -1 s
                                // to 1 s in 0.1 s steps on an empty list, about 21 samples (-1.0
                                // through 1.0 s) fit before the rest of the block overflows into
                                // the other list.
                                if (t >= tMax)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // A shortfall means the sweep hit tMax. The roles swap so that list 1 receives
                // data while list 0 becomes the finished sweep shown behind it, and list 1
                // restarts at tMin with the remaining samples. Continuing the 21-sample example
                // with a 25-sample block, the last 4 land at -1.0, -0.9, -0.8 and -0.7 s.
                if (NumAdded != CurMeasValues.Length)
                {
                    DisplayGotoNext = true;
                    _CurListAdderSwitch = 1;
                    _CurListDisplaySwitch = 0;
                    RefreshNeeded = true;
                    lock (_PointList_1)
                    {
                        lock (_Pin0LevelPointList_1)
                        {
                            lock (_Pin1LevelPointList_1)
                            {
                                _PointList_1.Clear();
                                _Pin0LevelPointList_1.Clear();
                                _Pin1LevelPointList_1.Clear();
                                // Restarts one step before tMin. n keeps counting from NumAdded,
                                // so the Pin arrays stay aligned with CurMeasValues.
                                t = tMin - SamplingtimeS;
                                for (int n = NumAdded; n < CurMeasValues.Length; n++)
                                {
                                    _PointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));
                                    if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                    if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }
                                    NumAdded++;
                                    t += SamplingtimeS;

                                    // Stops at tMax again, so one block is spread over at most two
                                    // sweeps.
                                    if (t >= tMax)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else if (_CurListAdderSwitch == 1)
            {
                // Mirror of the list 0 branch, with the roles of the two lists exchanged.
                int NumAdded = 0;
                lock (_PointList_1)
                {
                    lock (_Pin0LevelPointList_1)
                    {
                        lock (_Pin1LevelPointList_1)
                        {
                            t = _PointList_1.Count > 0 ? _PointList_1[_PointList_1.Count - 1].X : tMin - SamplingtimeS;
                            for (int n = 0; n < CurMeasValues.Length; n++)
                            {
                                _PointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));
                                if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }
                                NumAdded++;
                                t += SamplingtimeS;

                                if (t >= tMax)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }


                // Wrap from list 1 back to list 0. Display switch 1 makes list 1 the finished
                // sweep that OnPaint shows behind the new data.
                if (NumAdded != CurMeasValues.Length)
                {
                    DisplayGotoNext = true;
                    _CurListAdderSwitch = 0;
                    _CurListDisplaySwitch = 1;
                    RefreshNeeded = true;
                    lock (_PointList_0)
                    {
                        lock (_Pin0LevelPointList_0)
                        {
                            lock (_Pin1LevelPointList_0)
                            {
                                _PointList_0.Clear();
                                _Pin0LevelPointList_0.Clear();
                                _Pin1LevelPointList_0.Clear();
                                t = tMin - SamplingtimeS;
                                for (int n = NumAdded; n < CurMeasValues.Length; n++)
                                {
                                    _PointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));
                                    if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                    if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }
                                    NumAdded++;
                                    t += SamplingtimeS;

                                    if (t >= tMax)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Sweep line position for OnPaint. When the block wrapped, this is the last time
            // written in the new list.
            _ContinuousStream_CurT = t;

            // Redraws only if at least 1000 / MaxRefreshRate ms have passed since the last paint
            // and RefreshNeeded is set. Blocks that arrive faster than that are stored and appear
            // at a later paint.
            double PeriodMilliSec = 1000f / MaxRefreshRate;
            TimeSpan LastDrawingSpan = (DateTime.Now - _LastDraw);
            if (LastDrawingSpan.TotalMilliseconds >= PeriodMilliSec)
            {
                if (RefreshNeeded)
                {
                    Invalidate();
                }
            }


            return DisplayGotoNext;
        }
        /// <summary>
        /// Stores one block of a triggered capture. The blocks of a capture are appended in order
        /// from the pre-trigger start time until EndOfData. Later captures are folded into the same
        /// points as a running mean until NumSamplesToAverage captures are in; then the lists swap,
        /// so the averaged result stays on screen while the next one builds.
        /// </summary>
        public void AddTriggeredData(double[] CurMeasValues, double SamplingtimeS, Int16 NumSamplesAfterTrigger, UInt16 TotNumSamples, bool EndOfData, bool[] Pin0Levels = null, bool[] Pin1Levels = null, UInt16 NumSamplesToAverage = 0)
        {
            if (CurMeasValues == null || CurMeasValues.Length < 1 || SamplingtimeS == 0)
            {
                return;
            }

            if (Pin0Levels != null && Pin0Levels.Length > 0)
            {
                _Pin0ValuesReceived = true;
            }
            if (Pin1Levels != null && Pin1Levels.Length > 0)
            {
                _Pin1ValuesReceived = true;
            }



            double tMin = -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;
            double tMax = NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;


            // A new mode, a reset request or a changed averaging target restarts both lists and
            // all counters.
            if (_CurRunMode != RunMode.Triggered || _ListResetRequired || _TargetNumAverage != NumSamplesToAverage)
            {
                _CurRunMode = RunMode.Triggered;
                _ListResetRequired = false;

                lock (_PointList_0)
                {
                    _PointList_0.Clear();
                }
                lock (_PointList_1)
                {
                    _PointList_1.Clear();
                }
                lock (_Pin0LevelPointList_0)
                {
                    _Pin0LevelPointList_0.Clear();
                }
                lock (_Pin0LevelPointList_1)
                {
                    _Pin0LevelPointList_1.Clear();
                }
                lock (_Pin1LevelPointList_0)
                {
                    _Pin1LevelPointList_0.Clear();
                }
                lock (_Pin1LevelPointList_1)
                {
                    _Pin1LevelPointList_1.Clear();
                }

                // The averaging counters restart together with the lists.
                _NumAveragesDoneCurList = 0;
                _NumPointsAddedCurAvg = 0;
                _CurListAdderSwitch = 0;
                _CurListDisplaySwitch = 1;

                // The first stored sample's time relative to the trigger is -(TotNumSamples -
                // NumSamplesAfterTrigger) * SamplingtimeS. Example: 1000 samples with 800 after
                // the trigger at 1 ms give -0.2 s; the first stamp is then -0.199 s and sample 200
                // lands at 0.
                _ContinuousStream_CurT = (-TotNumSamples + NumSamplesAfterTrigger) * SamplingtimeS;

                _CurrentNumAverage = 0;
            }
            // Saved after the comparison above, so that a changed count is detected on the next
            // call.
            _TargetNumAverage = NumSamplesToAverage;

            // Same wide-window rule as in AddStreamedData; averaging updates below also force a
            // redraw.
            bool RefreshNeeded = (tMax - tMin) >= ContinuousPlottingTime;


            double t = 0;
            if (_CurListAdderSwitch == 0)
            {
                lock (_PointList_0)
                {
                    lock (_Pin0LevelPointList_0)
                    {
                        lock (_Pin1LevelPointList_0)
                        {
                            // First capture into this list: points are appended as in the streamed
                            // case, but without the tMax cut, because a capture covers its own
                            // time range.
                            if (_NumAveragesDoneCurList == 0)
                            {
                                // Each new block continues from the last stored X; the first block
                                // starts at the pre-trigger time.
                                t = _PointList_0.Count > 0 ? _PointList_0[_PointList_0.Count - 1].X : (-TotNumSamples + NumSamplesAfterTrigger) * SamplingtimeS;
                                for (int n = 0; n < CurMeasValues.Length; n++)
                                {
                                    _PointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));

                                    if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                    if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_0.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }

                                    t += SamplingtimeS;
                                }
                                // The averaging count shown in the header restarts with every
                                // first capture.
                                _CurrentNumAverage = 0;
                            }
                            else
                            {
                                // Later captures overwrite point _NumPointsAddedCurAvg with the
                                // running mean (old * k + new) / (k + 1), where k captures are
                                // already folded in. Example: with k = 2, a stored 3 mA and a new
                                // 6 mA give (6 + 6) / 3 = 4 mA. The X values stay those of the
                                // first capture, and t takes the last stored X so the sweep line
                                // stays at the end of the capture.
                                t = _PointList_0[_PointList_0.Count - 1].X;
                                for (int n = 0; n < CurMeasValues.Length; n++)
                                {
                                    // The index checks skip samples beyond the length of the first
                                    // capture, so a longer later capture does not grow the list.
                                    if (_NumPointsAddedCurAvg < _PointList_0.Count)
                                    {
                                        _PointList_0[_NumPointsAddedCurAvg] = new PointF(_PointList_0[_NumPointsAddedCurAvg].X, (_PointList_0[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + Convert.ToSingle(CurMeasValues[n])) / (_NumAveragesDoneCurList + 1));
                                    }
                                    if (Pin0Levels != null && Pin0Levels.Length > n && _NumPointsAddedCurAvg < _Pin0LevelPointList_0.Count)
                                    {
                                        _Pin0LevelPointList_0[_NumPointsAddedCurAvg] = new PointF(_Pin0LevelPointList_0[_NumPointsAddedCurAvg].X, (_Pin0LevelPointList_0[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + (Pin0Levels[n] ? 1f : 0f)) / (_NumAveragesDoneCurList + 1));
                                    }
                                    if (Pin1Levels != null && Pin1Levels.Length > n && _NumPointsAddedCurAvg < _Pin1LevelPointList_0.Count)
                                    {
                                        _Pin1LevelPointList_0[_NumPointsAddedCurAvg] = new PointF(_Pin1LevelPointList_0[_NumPointsAddedCurAvg].X, (_Pin1LevelPointList_0[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + (Pin1Levels[n] ? 1f : 0f)) / (_NumAveragesDoneCurList + 1));
                                    }
                                    _NumPointsAddedCurAvg++;

                                    RefreshNeeded = true;
                                }
                            }
                        }
                    }
                }
                // EndOfData closes one capture: list 0 becomes the displayed list, the per-capture
                // point index rewinds and the counters grow.
                if (EndOfData)
                {
                    _NumAveragesDoneCurList++;
                    _CurListDisplaySwitch = 0;
                    _NumPointsAddedCurAvg = 0;
                    _CurrentNumAverage++;

                    // Once enough captures are averaged, the next capture goes to list 1, which is
                    // cleared. With NumSamplesToAverage at 0 or 1 this happens after every
                    // capture, so each capture is shown as is.
                    if (_NumAveragesDoneCurList >= NumSamplesToAverage)
                    {
                        _NumAveragesDoneCurList = 0;
                        _NumPointsAddedCurAvg = 0;
                        _CurListAdderSwitch = 1;
                        // The display stays on list 0, which now holds the finished result, while
                        // list 1 is empty and refilling.
                        _CurListDisplaySwitch = 0;

                        RefreshNeeded = true;
                        lock (_PointList_1)
                        {
                            _PointList_1.Clear();
                        }
                        lock (_Pin0LevelPointList_1)
                        { 
                            _Pin0LevelPointList_1.Clear();
                        }
                        lock (_Pin1LevelPointList_1)
                        {
                            _Pin1LevelPointList_1.Clear();
                        }
                    }
                }
            }
            else if (_CurListAdderSwitch == 1)
            {
                // Mirror of the list 0 branch, with the lists exchanged.
                lock (_PointList_1)
                {
                    lock (_Pin0LevelPointList_1)
                    {
                        lock (_Pin1LevelPointList_1)
                        {
                            if (_NumAveragesDoneCurList == 0)
                            {
                                t = _PointList_1.Count > 0 ? _PointList_1[_PointList_1.Count - 1].X : (-TotNumSamples + NumSamplesAfterTrigger) * SamplingtimeS;
                                for (int n = 0; n < CurMeasValues.Length; n++)
                                {
                                    _PointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Convert.ToSingle(CurMeasValues[n])));

                                    if (Pin0Levels != null && Pin0Levels.Length > n) { _Pin0LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin0Levels[n] ? 1f : 0f)); }
                                    if (Pin1Levels != null && Pin1Levels.Length > n) { _Pin1LevelPointList_1.Add(new PointF(Convert.ToSingle(t + SamplingtimeS), Pin1Levels[n] ? 1f : 0f)); }
                                    t += SamplingtimeS;
                                }
                                _CurrentNumAverage = 0;
                            }
                            else
                            {
                                t = _PointList_1[_PointList_1.Count - 1].X;
                                for (int n = 0; n < CurMeasValues.Length; n++)
                                {
                                    if (_NumPointsAddedCurAvg < _PointList_1.Count)
                                    {
                                        _PointList_1[_NumPointsAddedCurAvg] = new PointF(_PointList_1[_NumPointsAddedCurAvg].X, (_PointList_1[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + Convert.ToSingle(CurMeasValues[n])) / (_NumAveragesDoneCurList + 1));
                                    }
                                    if (Pin0Levels != null && Pin0Levels.Length > n && _NumPointsAddedCurAvg < _Pin0LevelPointList_1.Count)
                                    {
                                        _Pin0LevelPointList_1[_NumPointsAddedCurAvg] = new PointF(_Pin0LevelPointList_1[_NumPointsAddedCurAvg].X, (_Pin0LevelPointList_1[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + (Pin0Levels[n] ? 1f : 0f)) / (_NumAveragesDoneCurList + 1));
                                    }
                                    if (Pin1Levels != null && Pin1Levels.Length > n && _NumPointsAddedCurAvg < _Pin1LevelPointList_1.Count)
                                    {
                                        _Pin1LevelPointList_1[_NumPointsAddedCurAvg] = new PointF(_Pin1LevelPointList_1[_NumPointsAddedCurAvg].X, (_Pin1LevelPointList_1[_NumPointsAddedCurAvg].Y * _NumAveragesDoneCurList + (Pin1Levels[n] ? 1f : 0f)) / (_NumAveragesDoneCurList + 1));
                                    }
                                    _NumPointsAddedCurAvg++;

                                    RefreshNeeded = true;
                                }
                            }
                        }
                    }
                }
                // Display switch 1 makes list 1 the finished list once its capture ends.
                if (EndOfData)
                {
                    _NumAveragesDoneCurList++;
                    _CurListDisplaySwitch = 1;
                    _NumPointsAddedCurAvg = 0;
                    _CurrentNumAverage++;

                    if (_NumAveragesDoneCurList >= NumSamplesToAverage)
                    {
                        _NumAveragesDoneCurList = 0;
                        _NumPointsAddedCurAvg = 0;
                        _CurListAdderSwitch = 0;
                        _CurListDisplaySwitch = 1;

                        RefreshNeeded = true;
                        lock (_PointList_0)
                        {
                            _PointList_0.Clear();
                        }
                        lock(_Pin0LevelPointList_0)
                        {
                            _Pin0LevelPointList_0.Clear();
                        }
                        lock (_Pin1LevelPointList_0)
                        {
                            _Pin1LevelPointList_0.Clear();
                        }
                    }
                }
            }

            // Sweep line at the end of the stored capture.
            _ContinuousStream_CurT = t;

            double PeriodMilliSec = 1000f / MaxRefreshRate;
            TimeSpan LastDrawingSpan = (DateTime.Now - _LastDraw);
            // Unlike the streamed path, a needed refresh invalidates even inside the throttle
            // period. The single | evaluates both sides but otherwise acts as a plain or.
            if (LastDrawingSpan.TotalMilliseconds >= PeriodMilliSec | RefreshNeeded)
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Read-only views of the scale and shift fields. These change only through TimebaseChange,
        /// RangeChange and mouse input.
        /// </summary>
        public double HorizontalUnitPerDiv_S
        {
            get
            {
                return _HorizontalUnitPerDiv_S;
            }
        }
        public double VerticalUnitPerDiv_A
        {
            get
            {
                return _VerticalUnitPerDiv_A;
            }
        }
        public double VerticalRefMarker_A
        {
            get
            {
                return _VerticalRefMarker_A;
            }
        }
        public double HorizontalOriginShift_S
        {
            get
            {
                return _HorizontalOriginMarkerShift_S;
            }
        }


        /// <summary>
        /// In Stop mode OnPaint uses the wide-window drawing and sweep line whatever the span.
        /// Because Stop differs from both run modes, the next Add call of either kind clears the
        /// lists.
        /// </summary>
        public void Stop()
        {
            _CurRunMode = RunMode.Stop;
        }



        #region Designer marker handling
        /// <summary>
        /// Pixel X of t = 0, the inverse of the time mapping with tMin at the shift minus half the
        /// span. It is clamped to the graph edges so the marker stays visible when zero is off
        /// screen. Example: 500 px wide, 0.2 s/div and a 0.5 s shift give X + 250 - 125 = X + 125.
        /// </summary>
        float GetHorizontalOriginMarkerCenter(Rectangle ActualGraphArea)
        {

            float PossibleCenter = Convert.ToSingle(ActualGraphArea.X + ActualGraphArea.Width / 2.0f - _HorizontalOriginMarkerShift_S * ActualGraphArea.Width / _HorizontalUnitPerDiv_S / NumHorizontalGrids);

            if (PossibleCenter < ActualGraphArea.X)
            {
                return ActualGraphArea.X;
            }
            else if (PossibleCenter > ActualGraphArea.X + ActualGraphArea.Width)
            {
                return ActualGraphArea.X + ActualGraphArea.Width;
            }
            else
            {
                return PossibleCenter;
            }
        }

        /// <summary>
        /// Pixel Y of zero current: mid-height plus shift / (grids * unit) of the height, clamped
        /// to the graph. With the default 5 mA shift at 1 mA/div this is exactly the bottom edge.
        /// </summary>
        float GetVerticalOriginMarkerCenter(Rectangle ActualGraphArea)
        {
            float PossibleCenter = Convert.ToSingle(ActualGraphArea.Y + ActualGraphArea.Height - ActualGraphArea.Height / 2.0f + _VerticalOriginMarkerShift_A * ActualGraphArea.Height / _VerticalUnitPerDiv_A / NumVerticalGrids);


            if (PossibleCenter < ActualGraphArea.Y)
            {
                return ActualGraphArea.Y;
            }
            else if (PossibleCenter > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                return ActualGraphArea.Y + ActualGraphArea.Height;
            }
            else
            {
                return PossibleCenter;
            }
        }
        /// <summary>
        /// Same mapping for pin 0, using its own shift and the shared pin scale. With a shift of 0,
        /// level 0 sits at mid-height and level 1 one division higher.
        /// </summary>
        float GetVerticalPin0MarkerCenter(Rectangle ActualGraphArea)
        {
            float PossibleCenter = Convert.ToSingle(ActualGraphArea.Y + ActualGraphArea.Height - ActualGraphArea.Height / 2.0f + (_VerticalPin0MarkerShift_V) * ActualGraphArea.Height / _VerticalUnitPerDiv_Pinx_V / NumVerticalGrids);


            if (PossibleCenter < ActualGraphArea.Y)
            {
                return ActualGraphArea.Y;
            }
            else if (PossibleCenter > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                return ActualGraphArea.Y + ActualGraphArea.Height;
            }
            else
            {
                return PossibleCenter;
            }
        }
        /// <summary>
        /// Pin 1 counterpart of GetVerticalPin0MarkerCenter, using _VerticalPin1MarkerShift_V.
        /// </summary>
        float GetVerticalPin1MarkerCenter(Rectangle ActualGraphArea)
        {
            float PossibleCenter = Convert.ToSingle(ActualGraphArea.Y + ActualGraphArea.Height - ActualGraphArea.Height / 2.0f + (_VerticalPin1MarkerShift_V) * ActualGraphArea.Height / _VerticalUnitPerDiv_Pinx_V / NumVerticalGrids);


            if (PossibleCenter < ActualGraphArea.Y)
            {
                return ActualGraphArea.Y;
            }
            else if (PossibleCenter > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                return ActualGraphArea.Y + ActualGraphArea.Height;
            }
            else
            {
                return PossibleCenter;
            }
        }
        /// <summary>
        /// Pixel Y of the trigger level: the zero-current position moved up by level / (grids *
        /// unit) of the height, then clamped. At 1 mA/div, 10 divisions and a 300 px height, a 1 mA
        /// level sits 30 px above the zero line.
        /// </summary>
        float GetVerticalRefMarkerCenter(Rectangle ActualGraphArea)
        {
            float PossibleCenter = Convert.ToSingle(ActualGraphArea.Y + ActualGraphArea.Height - ActualGraphArea.Height / 2.0f + _VerticalOriginMarkerShift_A * ActualGraphArea.Height / _VerticalUnitPerDiv_A / NumVerticalGrids - _VerticalRefMarker_A * ActualGraphArea.Height / _VerticalUnitPerDiv_A / NumVerticalGrids);


            if (PossibleCenter < ActualGraphArea.Y)
            {
                return ActualGraphArea.Y;
            }
            else if (PossibleCenter > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                return ActualGraphArea.Y + ActualGraphArea.Height;
            }
            else
            {
                return PossibleCenter;
            }
        }

        #endregion


        /// <summary>
        /// Layout is read from ClientRectangle at paint time, so a resize only needs a repaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        /// <summary>
        /// Converts a pixel X to a time and finds the trace value there, writing both into
        /// PointAtMouseXPosition. It returns false when no pair of samples brackets that time; the
        /// X then still holds the time. OnPaint passes the list being filled as
        /// PartiallyAvailablePoints and the finished list as FullyAvailablePoints, and tMin and
        /// tMax must match the current window.
        /// </summary>
        bool FindClosestPointToPosition(PointF Position, Rectangle ActualGraphArea, double tMin, double tMax, double AMin, double AMax, PointF[] PartiallyAvailablePoints, PointF[] FullyAvailablePoints, ref PointF PointAtMouseXPosition)
        {
            if (PartiallyAvailablePoints == null || FullyAvailablePoints == null)
            {
                return false;
            }

            // Inverse of the plot mapping. Example: at 500 px wide from -1 s to 1 s, pixel X + 125
            // is -0.5 s.
            double MeasurementPosition = (Position.X - ActualGraphArea.X) * (tMax - tMin) / ActualGraphArea.Width + tMin;

            PointAtMouseXPosition.X = Convert.ToSingle(MeasurementPosition);
            bool PointAtMousePositionFound = false;

            //To search in partially available points as well, we need to make sure the most recent point is stored in the buffer.
            //Since the Increment between the samples might be large when the displayed time span is large, we check only when it reaches ContinuousPlottingTime.
            if (tMax - tMin >= ContinuousPlottingTime || _CurRunMode == RunMode.Stop)
            {
                // In the wide or stopped case the fresh points are searched first, then the old
                // sweep to their right, matching what OnPaint draws. MaxX ends up as the largest
                // time in the fresh list, which is the point up to which the old sweep is hidden.
                float MaxX = float.NegativeInfinity;
                for (int i = 0; i < PartiallyAvailablePoints.Length; i++) //Lists are filled where they are for the same x. Hence, we need to find the latest point position.
                {
                    if (PartiallyAvailablePoints[i].X > MaxX)
                    {
                        MaxX = PartiallyAvailablePoints[i].X;
                    }

                    if (PartiallyAvailablePoints[i].X == MeasurementPosition)
                    {
                        PointAtMouseXPosition.X = PartiallyAvailablePoints[i].X;
                        PointAtMouseXPosition.Y = PartiallyAvailablePoints[i].Y;
                        PointAtMousePositionFound = true;
                        break;
                    }
                    else if (PartiallyAvailablePoints[i].X > MeasurementPosition && i > 0 && PartiallyAvailablePoints[i - 1].X < MeasurementPosition)
                    {
                        // Linear interpolation between the two samples around the time. Example:
                        // (1.0 s, 2 mA) and (1.2 s, 4 mA) at 1.05 s give 2.5 mA. The X formula
                        // reduces to the requested time itself.
                        PointAtMouseXPosition.X = Convert.ToSingle((MeasurementPosition - PartiallyAvailablePoints[i - 1].X) / (PartiallyAvailablePoints[i].X - PartiallyAvailablePoints[i - 1].X) * (PartiallyAvailablePoints[i].X - PartiallyAvailablePoints[i - 1].X) + PartiallyAvailablePoints[i - 1].X);
                        PointAtMouseXPosition.Y = Convert.ToSingle((MeasurementPosition - PartiallyAvailablePoints[i - 1].X) / (PartiallyAvailablePoints[i].X - PartiallyAvailablePoints[i - 1].X) * (PartiallyAvailablePoints[i].Y - PartiallyAvailablePoints[i - 1].Y) + PartiallyAvailablePoints[i - 1].Y);

                        PointAtMousePositionFound = true;
                        break;
                    }
                }
                if (!PointAtMousePositionFound)
                {
                    // Old-sweep points at or right of MaxX are searched only if the fresh list did
                    // not cover the time.
                    for (int i = 0; i < FullyAvailablePoints.Length; i++)
                    {
                        if (FullyAvailablePoints[i].X >= MaxX)
                        {
                            if (FullyAvailablePoints[i].X == MeasurementPosition)
                            {
                                PointAtMouseXPosition.X = FullyAvailablePoints[i].X;
                                PointAtMouseXPosition.Y = FullyAvailablePoints[i].Y;
                                PointAtMousePositionFound = true;
                                break;
                            }
                            else if (FullyAvailablePoints[i].X > MeasurementPosition && i > 0 && FullyAvailablePoints[i - 1].X < MeasurementPosition)
                            {
                                PointAtMouseXPosition.X = Convert.ToSingle((MeasurementPosition - FullyAvailablePoints[i - 1].X) / (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) * (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) + FullyAvailablePoints[i - 1].X);
                                PointAtMouseXPosition.Y = Convert.ToSingle((MeasurementPosition - FullyAvailablePoints[i - 1].X) / (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) * (FullyAvailablePoints[i].Y - FullyAvailablePoints[i - 1].Y) + FullyAvailablePoints[i - 1].Y);

                                PointAtMousePositionFound = true;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // In the narrow case only the finished list is searched, matching the narrow
                // drawing path. With fewer than three points no value can be found.
                for (int i = 1; i < FullyAvailablePoints.Length - 1; i++)  //First and last points might be uncomplete.
                {
                    if (FullyAvailablePoints[i].X == MeasurementPosition)
                    {
                        PointAtMouseXPosition.X = FullyAvailablePoints[i].X;
                        PointAtMouseXPosition.Y = FullyAvailablePoints[i].Y;
                        PointAtMousePositionFound = true;
                        break;
                    }
                    else if (FullyAvailablePoints[i].X > MeasurementPosition && i > 0 && FullyAvailablePoints[i - 1].X < MeasurementPosition)
                    {
                        PointAtMouseXPosition.X = Convert.ToSingle((MeasurementPosition - FullyAvailablePoints[i - 1].X) / (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) * (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) + FullyAvailablePoints[i - 1].X);
                        PointAtMouseXPosition.Y = Convert.ToSingle((MeasurementPosition - FullyAvailablePoints[i - 1].X) / (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X) * (FullyAvailablePoints[i].Y - FullyAvailablePoints[i - 1].Y) + FullyAvailablePoints[i - 1].Y);

                        PointAtMousePositionFound = true;
                        break;
                    }
                }
            }

            return PointAtMousePositionFound;
        }

        /// <summary>
        /// Integrates current over time between two pixel X positions with the trapezoid rule and
        /// returns amperes times seconds, that is coulombs. Positions given right to left are
        /// swapped first. The sum runs from the sample at or just after the left time up to the
        /// first sample at or after the right time, in whole sample intervals. Example: samples (0
        /// s, 1 A) and (1 s, 3 A) add (1 + 3) / 2 * 1 = 2 C.
        /// </summary>
        double CalculateChargeBetweenTwoPoints(PointF PositionLeft, PointF PositionRight, Rectangle ActualGraphArea, double tMin, double tMax, double AMin, double AMax, PointF[] PartiallyAvailablePoints, PointF[] FullyAvailablePoints)
        {
            if (PartiallyAvailablePoints == null || FullyAvailablePoints == null)
            {
                return 0;
            }

            if (PositionLeft.X > PositionRight.X)
            {
                PointF TempPoint = PositionLeft;
                PositionLeft = PositionRight;
                PositionRight = TempPoint;
            }

            double MeasurementPositionLeft = (PositionLeft.X - ActualGraphArea.X) * (tMax - tMin) / ActualGraphArea.Width + tMin;
            double MeasurementPositionRight = (PositionRight.X - ActualGraphArea.X) * (tMax - tMin) / ActualGraphArea.Width + tMin;

            bool StartPointFound = false;
            double Charge = 0;

            //To search in partially available points as well, we need to make sure the most recent point is stored in the buffer.
            //Since the Increment between the samples might be large when the displayed time span is large, we check only when it reaches ContinuousPlottingTime.
            if (tMax - tMin >= ContinuousPlottingTime || _CurRunMode == RunMode.Stop)
            {
                // Wide or stopped case: the fresh list first, returning as soon as the end time is
                // reached. MaxX tracks the newest fresh time, as in FindClosestPointToPosition.
                float MaxX = float.NegativeInfinity;
                for (int i = 0; i < PartiallyAvailablePoints.Length; i++) //Lists are filled where they are for the same x. Hence, we need to find the latest point position.
                {
                    if (PartiallyAvailablePoints[i].X > MaxX)
                    {
                        MaxX = PartiallyAvailablePoints[i].X;
                    }

                    if (StartPointFound)
                    {
                        // Adds the interval ending at sample i. It is reached only after the start
                        // flag was set on an earlier sample, so i - 1 is valid.
                        Charge += (PartiallyAvailablePoints[i - 1].Y + PartiallyAvailablePoints[i].Y) / 2.0 * (PartiallyAvailablePoints[i].X - PartiallyAvailablePoints[i - 1].X);
                    }

                    if (PartiallyAvailablePoints[i].X >= MeasurementPositionRight)
                    {
                        return(Charge);
                    }
                    else if (PartiallyAvailablePoints[i].X == MeasurementPositionLeft)
                    {
                        StartPointFound = true;
                    }
                    else if (PartiallyAvailablePoints[i].X > MeasurementPositionLeft && i > 0 && PartiallyAvailablePoints[i - 1].X < MeasurementPositionLeft)
                    {
                        StartPointFound = true;
                    }
                }
                // StartPointFound carries over, so a span that begins in the fresh data continues
                // into the old sweep beyond MaxX.
                for (int i = 0; i < FullyAvailablePoints.Length; i++)
                {
                    if (FullyAvailablePoints[i].X >= MaxX)
                    {
                        if (StartPointFound)
                        {
                            Charge += (FullyAvailablePoints[i - 1].Y + FullyAvailablePoints[i].Y) / 2.0 * (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X);
                        }

                        if (FullyAvailablePoints[i].X >= MeasurementPositionRight)
                        {
                            return(Charge);
                        }

                        if (FullyAvailablePoints[i].X == MeasurementPositionLeft)
                        {
                            StartPointFound = true;
                        }
                        else if (FullyAvailablePoints[i].X > MeasurementPositionLeft && i > 0 && FullyAvailablePoints[i - 1].X < MeasurementPositionLeft)
                        {
                            StartPointFound = true;
                        }
                    }
                }
            }
            else
            {
                // Narrow case: only the finished list, skipping its first and last points as
                // FindClosestPointToPosition does.
                for (int i = 1; i < FullyAvailablePoints.Length - 1; i++)
                {
                    if (StartPointFound)
                    {
                        Charge += (FullyAvailablePoints[i-1].Y+ FullyAvailablePoints[i].Y) / 2.0 * (FullyAvailablePoints[i].X - FullyAvailablePoints[i - 1].X);
                    }

                    if (FullyAvailablePoints[i].X >= MeasurementPositionRight)
                    {
                        return(Charge);
                    }

                    if (FullyAvailablePoints[i].X == MeasurementPositionLeft)
                    {
                        StartPointFound = true;
                    }
                    else if (FullyAvailablePoints[i].X > MeasurementPositionLeft && i > 0 && FullyAvailablePoints[i - 1].X < MeasurementPositionLeft)
                    {
                        StartPointFound = true;
                    }
                }
            }

            // Reached when the end time lies past the data. It returns the sum up to the last
            // sample, or 0 if the start was never found.
            return Charge;
        }

        /// <summary>
        /// Maps one array of samples to pixels and draws it as a polyline clipped to the graph.
        /// Samples outside the horizontal range, or at or before AlreadyPlotted_tMax, are skipped.
        /// Interpolated points are added where the trace enters at the left edge or at the
        /// AlreadyPlotted_tMax boundary, and where it leaves at the right edge. Y is clamped to the
        /// graph, which lets OnPaint draw the old sweep to the right of the fresh data without a
        /// gap.
        /// </summary>
        void DrawPointsFromList(Rectangle ActualGraphArea, PointF[] Points, double tMin, double tMax, double AlreadyPlotted_tMax, double YMin, double YMax, Graphics g, Pen DesiredLinePen, Brush DesiredPointMarkerBrush)
        {
            List<PointF> PointsToPlot = new List<PointF>();

            bool DrawTransitionPoint = false;
            // FirstPoint means an earlier sample was skipped, and LastPoint that a sample lay past
            // the right edge. LastPointLoc is the index just before the first such sample.
            bool FirstPoint = false;
            bool LastPoint = false;
            int LastPointLoc = -1;

            for (int i = 0; i < Points.Length; i++)
            {
                PointF PlotPoint = new PointF();
                // Linear time-to-pixel mapping. Example: at 500 px from -1 s to 1 s, 0.5 s maps to
                // X + 375.
                PlotPoint.X = (float)((Points[i].X - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X);
                PlotPoint.X = (float)Math.Round(PlotPoint.X, 3); //Plot area abscisses are truncated to three digits on purpose to avoid floating point imprecision handling.


                // Keeps samples that are inside the graph horizontally and newer than
                // AlreadyPlotted_tMax. The | operators act as a plain or over the bools.
                if (!(PlotPoint.X < ActualGraphArea.X | PlotPoint.X > ActualGraphArea.X + ActualGraphArea.Width | Points[i].X <= AlreadyPlotted_tMax))
                {
                    // Value-to-pixel mapping with the minimum at the bottom edge. Example: in the
                    // default 0 to 10 mA window on a 300 px graph, 2.5 mA maps to 75 px above the
                    // bottom.
                    PlotPoint.Y = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (Points[i].Y - YMin) / (YMax - YMin) * ActualGraphArea.Height);

                    // For the first kept sample after a skipped one, a point is inserted at the
                    // AlreadyPlotted_tMax boundary, moved to the left edge when the boundary lies
                    // further left. The line then starts at the boundary rather than at the first
                    // kept sample; a sample exactly on the left edge needs no such point.
                    if (!DrawTransitionPoint && FirstPoint && PlotPoint.X > ActualGraphArea.X)
                    {
                        //Calculate transition point.
                        float t_firstPoint = (float)((Points[i - 1].X - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X);
                        float Y_FirstPoint = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (Points[i - 1].Y - YMin) / (YMax - YMin) * ActualGraphArea.Height);
                        float t_Transition = (float)((AlreadyPlotted_tMax - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X);
                        if(t_Transition < ActualGraphArea.X) //Since this may happen only because of floating point inacuracy, we make sure the abscisses do not go out of plot range.
                        {
                            t_Transition = ActualGraphArea.X;
                        }

                        // Y on the straight line from the previous sample to this one, taken at
                        // the transition X.
                        Y_FirstPoint = (t_Transition - t_firstPoint) / (PlotPoint.X - t_firstPoint) * (PlotPoint.Y - Y_FirstPoint) + Y_FirstPoint; //Assuming linearity between two points.

                        if (Y_FirstPoint > ActualGraphArea.Y + ActualGraphArea.Height)
                        {
                            Y_FirstPoint = ActualGraphArea.Y + ActualGraphArea.Height;
                        }
                        else if (Y_FirstPoint < ActualGraphArea.Y)
                        {
                            Y_FirstPoint = ActualGraphArea.Y;
                        }

                        PointsToPlot.Add(new PointF(t_Transition, Y_FirstPoint));

                        DrawTransitionPoint = true;
                    }


                    // Values above or below the window are drawn flat along the top or bottom
                    // edge.
                    if (PlotPoint.Y > ActualGraphArea.Y + ActualGraphArea.Height)
                    {
                        PlotPoint.Y = ActualGraphArea.Y + ActualGraphArea.Height;
                    }
                    else if (PlotPoint.Y < ActualGraphArea.Y)
                    {
                        PlotPoint.Y = ActualGraphArea.Y;
                    }


                    PointsToPlot.Add(PlotPoint);
                }
                else
                {
                    // Records that a sample was skipped and, for the first sample past the right
                    // edge, the index of the sample before it.
                    FirstPoint = true;
                    if(PlotPoint.X > ActualGraphArea.X + ActualGraphArea.Width)
                    {
                        if (!LastPoint)
                        {
                            LastPointLoc = i - 1;
                        }
                        LastPoint = true;
                    }
                }
            }


            // Adds a point on the right edge, interpolated toward the first sample past it, so the
            // trace reaches the edge. The & acts as a plain and.
            if (PointsToPlot.Count > 0 & LastPoint && LastPointLoc >= 0 && Points.Length > LastPointLoc + 1)  //We need to calculate the last point right on the right edge of the plot, it the last point is not already there
            {
                float t_LastPoint = (float)((Points[LastPointLoc + 1].X - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X);
                float Y_LastPoint = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (Points[LastPointLoc + 1].Y - YMin) / (YMax - YMin) * ActualGraphArea.Height);

                Y_LastPoint = (ActualGraphArea.X + ActualGraphArea.Width - PointsToPlot[PointsToPlot.Count - 1].X) / (t_LastPoint - PointsToPlot[PointsToPlot.Count - 1].X) * (Y_LastPoint - PointsToPlot[PointsToPlot.Count - 1].Y) + PointsToPlot[PointsToPlot.Count - 1].Y; //Assuming linearity between two points.

                if (Y_LastPoint > ActualGraphArea.Y + ActualGraphArea.Height)
                {
                    Y_LastPoint = ActualGraphArea.Y + ActualGraphArea.Height;
                }
                else if (Y_LastPoint < ActualGraphArea.Y)
                {
                    Y_LastPoint = ActualGraphArea.Y;
                }

                PointsToPlot.Add(new PointF(ActualGraphArea.X + ActualGraphArea.Width, Y_LastPoint));
            }

            // A polyline needs at least two points, so a single visible sample draws nothing.
            if (PointsToPlot.Count > 1)
            {
                g.DrawLines(DesiredLinePen, PointsToPlot.ToArray());

                // Draws an 'x' at every plotted point when the two middle points are at least
                // DivisionFracPlotPointMarkersThreshold of a division apart. The interpolated edge
                // points get markers too.
                if(Math.Abs(PointsToPlot[PointsToPlot.Count / 2 - 1].X - PointsToPlot[PointsToPlot.Count / 2].X) >= (ActualGraphArea.Width / NumHorizontalGrids) * DivisionFracPlotPointMarkersThreshold)
                {
                    // Centres the glyph on each point using its measured size.
                    SizeF CharSize = g.MeasureString("x", this.Font);
                    for (int i = 0; i < PointsToPlot.Count; i++)
                    {
                        g.DrawString("x", this.Font, DesiredPointMarkerBrush, PointsToPlot[i].X - CharSize.Width / 2f, PointsToPlot[i].Y - CharSize.Height / 2f);
                    }
                }
            }
        }



        /// <summary>
        /// Redraws everything from field state: frame and grid, copies of the point lists, traces,
        /// sweep line, header labels, checkboxes, offset and trigger triangles, tick labels and,
        /// when active, the measurement cursors. Draw order decides overlap: non-selected traces
        /// first, then the selected one, with markers and labels last.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Stamped at the start so the Add methods' throttle counts from this paint.
            _LastDraw = DateTime.Now;

            Graphics g = e.Graphics;

            Rectangle FullGraphArea = this.ClientRectangle;
            int FullGraphWidth = this.ClientRectangle.Width;
            int FullGraphHeight = this.ClientRectangle.Height;

            g.Clear(ControlBackgroundColor);

            // Graph area inside the margins. The mouse handlers rebuild the same rectangle to
            // hit-test what is drawn here.
            Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);
            g.FillRectangle(GraphBackgroundBrush, ActualGraphArea);
            g.DrawRectangle(GraphBorderPen, ActualGraphArea);

            // One dotted line at the end of each division, the last one on the right border.
            // Example: 500 px and 10 divisions give a line every 50 px.
            float divSize = Convert.ToSingle(ActualGraphArea.Width) / NumHorizontalGrids;
            for (int i = 0; i < NumHorizontalGrids; i++)
            {
                g.DrawLine(GridLinePen, ActualGraphArea.X + (i + 1) * divSize, ActualGraphArea.Y, ActualGraphArea.X + (i + 1) * divSize, ActualGraphArea.Y + ActualGraphArea.Height);
            }
            divSize = Convert.ToSingle(ActualGraphArea.Height) / NumVerticalGrids;
            for (int i = 0; i < NumVerticalGrids; i++)
            {
                g.DrawLine(GridLinePen, ActualGraphArea.X, ActualGraphArea.Y + (i + 1) * divSize, ActualGraphArea.X + ActualGraphArea.Width, ActualGraphArea.Y + (i + 1) * divSize);
            }



            // Visible window for each channel: its shift plus or minus half the span. Defaults: -1
            // to 1 s, 0 to 10 mA, and -5 to 5 for each pin level.
            double tMin = -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;
            double tMax = NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S + _HorizontalOriginMarkerShift_S;
            double AMin = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A + _VerticalOriginMarkerShift_A;
            double AMax = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A + _VerticalOriginMarkerShift_A;

            double Pin0Min = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V + _VerticalPin0MarkerShift_V;
            double Pin0Max = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V + _VerticalPin0MarkerShift_V;

            double Pin1Min = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V + _VerticalPin1MarkerShift_V;
            double Pin1Max = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V + _VerticalPin1MarkerShift_V;



            // Arrays ending in 0 receive the finished list and arrays ending in 1 the list being
            // filled, whichever physical list that is. All drawing below works only on these
            // copies.
            PointF[] NotFullyAvailablePoints0 = null;
            PointF[] NotFullyAvailablePoints1 = null;
            PointF[] Pin0NotFullyAvailablePoints0 = null;
            PointF[] Pin0NotFullyAvailablePoints1 = null;
            PointF[] Pin1NotFullyAvailablePoints0 = null;
            PointF[] Pin1NotFullyAvailablePoints1 = null;

            if (_CurListDisplaySwitch == 0)  //Current list is list 0, but list1 is not completely available
            {
                try
                {
                    // Each list is locked only while its count is read and its items copied, so
                    // the array length and CopyTo agree.
                    lock (_PointList_0)
                    {
                        NotFullyAvailablePoints0 = new PointF[_PointList_0.Count];
                        _PointList_0.CopyTo(NotFullyAvailablePoints0);
                    }
                    lock (_PointList_1)
                    {
                        NotFullyAvailablePoints1 = new PointF[_PointList_1.Count];
                        _PointList_1.CopyTo(NotFullyAvailablePoints1);
                    }

                    lock (_Pin0LevelPointList_0)
                    {
                        Pin0NotFullyAvailablePoints0 = new PointF[_Pin0LevelPointList_0.Count];
                        _Pin0LevelPointList_0.CopyTo(Pin0NotFullyAvailablePoints0);
                    }
                    lock (_Pin0LevelPointList_1)
                    {
                        Pin0NotFullyAvailablePoints1 = new PointF[_Pin0LevelPointList_1.Count];
                        _Pin0LevelPointList_1.CopyTo(Pin0NotFullyAvailablePoints1);
                    }
                    lock (_Pin1LevelPointList_0)
                    {
                        Pin1NotFullyAvailablePoints0 = new PointF[_Pin1LevelPointList_0.Count];
                        _Pin1LevelPointList_0.CopyTo(Pin1NotFullyAvailablePoints0);
                    }
                    lock (_Pin1LevelPointList_1)
                    {
                        Pin1NotFullyAvailablePoints1 = new PointF[_Pin1LevelPointList_1.Count];
                        _Pin1LevelPointList_1.CopyTo(Pin1NotFullyAvailablePoints1);
                    }

                }
                catch
                {
                    // If copying throws, the current-channel arrays become null so that trace is
                    // skipped in this paint. Null checks below guard every array.
                    NotFullyAvailablePoints0 = null;
                    NotFullyAvailablePoints1 = null;
                    Pin0NotFullyAvailablePoints0 = null;
                    Pin1NotFullyAvailablePoints0 = null;
                }

            }
            else if (_CurListDisplaySwitch == 1)  //Current list is list 1, but list0 is not completely available
            {
                try
                {
                    lock (_PointList_1)
                    {
                        // Roles swapped: physical list 1 is copied as the finished list.
                        NotFullyAvailablePoints0 = new PointF[_PointList_1.Count];
                        _PointList_1.CopyTo(NotFullyAvailablePoints0);
                    }
                    lock (_PointList_0)
                    {
                        NotFullyAvailablePoints1 = new PointF[_PointList_0.Count];
                        _PointList_0.CopyTo(NotFullyAvailablePoints1);
                    }
                    lock (_Pin0LevelPointList_1)
                    {
                        Pin0NotFullyAvailablePoints0 = new PointF[_Pin0LevelPointList_1.Count];
                        _Pin0LevelPointList_1.CopyTo(Pin0NotFullyAvailablePoints0);
                    }
                    lock (_Pin0LevelPointList_0)
                    {
                        Pin0NotFullyAvailablePoints1 = new PointF[_Pin0LevelPointList_0.Count];
                        _Pin0LevelPointList_0.CopyTo(Pin0NotFullyAvailablePoints1);
                    }

                    lock (_Pin1LevelPointList_1)
                    {
                        Pin1NotFullyAvailablePoints0 = new PointF[_Pin1LevelPointList_1.Count];
                        _Pin1LevelPointList_1.CopyTo(Pin1NotFullyAvailablePoints0);
                    }
                    lock (_Pin1LevelPointList_0)
                    {
                        Pin1NotFullyAvailablePoints1 = new PointF[_Pin1LevelPointList_0.Count];
                        _Pin1LevelPointList_0.CopyTo(Pin1NotFullyAvailablePoints1);
                    }

                }
                catch
                {
                    NotFullyAvailablePoints0 = null;
                    NotFullyAvailablePoints1 = null;
                    Pin0NotFullyAvailablePoints0 = null;
                    Pin1NotFullyAvailablePoints0 = null;
                }
            }

            double AlreadyPlotted_tMax;

            if (((tMax - tMin) >= ContinuousPlottingTime || _CurRunMode == RunMode.Stop))  //If timebase large enough, we plot independently the points in the two lists, to ensure proper visualization
            {
                // For each channel, the list being filled is drawn over the whole window and its
                // last time is noted; the finished list is then drawn only after that time. New
                // data thus replaces the old sweep from the left. This first pass draws every
                // channel except the selected one.
                AlreadyPlotted_tMax = 0;
                if (_SelectedChannel != 0)
                {
                    // tMin - 1 lies before every visible sample, so when the list being filled is
                    // empty the finished list is drawn whole.
                    AlreadyPlotted_tMax = tMin - 1;
                    if (NotFullyAvailablePoints1 != null && NotFullyAvailablePoints1.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                        // Boundary for the finished list: the newest time in the list being
                        // filled.
                        AlreadyPlotted_tMax = NotFullyAvailablePoints1[NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (NotFullyAvailablePoints0 != null && NotFullyAvailablePoints0.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                }
                if (_SelectedChannel != 1)
                {
                    AlreadyPlotted_tMax = tMin - 1;
                    if (Pin0NotFullyAvailablePoints1 != null && Pin0NotFullyAvailablePoints1.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                        AlreadyPlotted_tMax = Pin0NotFullyAvailablePoints1[Pin0NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (Pin0NotFullyAvailablePoints0 != null && Pin0NotFullyAvailablePoints0.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                }
                if (_SelectedChannel != 2)
                {
                    AlreadyPlotted_tMax = tMin - 1;
                    if (Pin1NotFullyAvailablePoints1 != null && Pin1NotFullyAvailablePoints1.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                        AlreadyPlotted_tMax = Pin1NotFullyAvailablePoints1[Pin1NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (Pin1NotFullyAvailablePoints0 != null && Pin1NotFullyAvailablePoints0.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                }

                // The second pass draws only the selected channel, after the others, so it lies on
                // top.
                if (_SelectedChannel == 0)
                {
                    AlreadyPlotted_tMax = tMin - 1;
                    if (NotFullyAvailablePoints1 != null && NotFullyAvailablePoints1.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                        AlreadyPlotted_tMax = NotFullyAvailablePoints1[NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (NotFullyAvailablePoints0 != null && NotFullyAvailablePoints0.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                }
                else if (_SelectedChannel == 1)
                {
                    AlreadyPlotted_tMax = tMin - 1;
                    if (Pin0NotFullyAvailablePoints1 != null && Pin0NotFullyAvailablePoints1.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                        AlreadyPlotted_tMax = Pin0NotFullyAvailablePoints1[Pin0NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (Pin0NotFullyAvailablePoints0 != null && Pin0NotFullyAvailablePoints0.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                }
                else if (_SelectedChannel == 2)
                {
                    AlreadyPlotted_tMax = tMin - 1;
                    if (Pin1NotFullyAvailablePoints1 != null && Pin1NotFullyAvailablePoints1.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                        AlreadyPlotted_tMax = Pin1NotFullyAvailablePoints1[Pin1NotFullyAvailablePoints1.Length - 1].X;
                    }
                    if (Pin1NotFullyAvailablePoints0 != null && Pin1NotFullyAvailablePoints0.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints0, tMin, tMax, AlreadyPlotted_tMax, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                }
            }
            else //In this case, we have to wait the most recent points in the lists to be complete before plotting (since the time increment is small, even within the same trigger event).
            {
                // Shows the finished list if it has points, else the list being filled, as right
                // after a reset; the selected channel again comes last.
                if(_SelectedChannel != 0)
                {
                    if (NotFullyAvailablePoints0 != null && NotFullyAvailablePoints0.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                    else if (NotFullyAvailablePoints1 != null && NotFullyAvailablePoints1.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                }
                if(_SelectedChannel != 1)
                {
                    if (Pin0NotFullyAvailablePoints0 != null && Pin0NotFullyAvailablePoints0.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                    else if (Pin0NotFullyAvailablePoints1 != null && Pin0NotFullyAvailablePoints1.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                }
                if (_SelectedChannel != 2)
                {
                    if (Pin1NotFullyAvailablePoints0 != null && Pin1NotFullyAvailablePoints0.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                    else if (Pin1NotFullyAvailablePoints1 != null && Pin1NotFullyAvailablePoints1.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                }
                if(_SelectedChannel == 0)
                {
                    if (NotFullyAvailablePoints0 != null && NotFullyAvailablePoints0.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                    else if (NotFullyAvailablePoints1 != null && NotFullyAvailablePoints1.Length > 0 && _PlotCurrent)
                    {
                        DrawPointsFromList(ActualGraphArea, NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, AMin, AMax, g, LinePen, PointMarkerBrush);
                    }
                }
                else if(_SelectedChannel == 1)
                {
                    if (Pin0NotFullyAvailablePoints0 != null && Pin0NotFullyAvailablePoints0.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                    else if (Pin0NotFullyAvailablePoints1 != null && Pin0NotFullyAvailablePoints1.Length > 0 && _PlotPin0)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin0NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin0Min, Pin0Max, g, Pin0LinePen, Pin0PointMarkerBrush);
                    }
                }
                else if(_SelectedChannel == 2)
                {
                    if (Pin1NotFullyAvailablePoints0 != null && Pin1NotFullyAvailablePoints0.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints0, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                    else if (Pin1NotFullyAvailablePoints1 != null && Pin1NotFullyAvailablePoints1.Length > 0 && _PlotPin1)
                    {
                        DrawPointsFromList(ActualGraphArea, Pin1NotFullyAvailablePoints1, tMin, tMax, double.NegativeInfinity, Pin1Min, Pin1Max, g, Pin1LinePen, Pin1PointMarkerBrush);
                    }
                }

                
            }


            if (((tMax - tMin) >= ContinuousPlottingTime || _CurRunMode == RunMode.Stop))  //Draw vertical separation line. the plotting is happening in the widget properly, without need to wait for the two lists to complete.
            {
                // Vertical line at the last written time, marking where the sweep writes next.
                PointF[] VertDashBetweenDisplayingList = new PointF[2];
                VertDashBetweenDisplayingList[0] = new PointF((float)((_ContinuousStream_CurT - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X), ActualGraphArea.Y);
                VertDashBetweenDisplayingList[1] = new PointF((float)((_ContinuousStream_CurT - tMin) / (tMax - tMin) * ActualGraphArea.Width + ActualGraphArea.X), ActualGraphArea.Y + ActualGraphArea.Height);
                g.DrawLine(ContinuousDisplayVerticalLinePen, VertDashBetweenDisplayingList[0], VertDashBetweenDisplayingList[1]);
            }


            // Header unit: the first of s, ms and µs whose rounded value is at least 1, otherwise
            // ns. The default 0.2 s/div rounds to 0.2, under 1, so the header reads 200ms / div.
            string TimeUnit = "s";
            double TimeMultiplier = 1;
            if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "s";
                TimeMultiplier = 1;
            }
            else if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000.0f, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "ms";
                TimeMultiplier = 1000.0f;
            }
            else if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000000.0f, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "µs";
                TimeMultiplier = 1000000.0f;
            }
            else
            {
                TimeUnit = "ns";
                TimeMultiplier = 1000000000.0f;
            }
            string xLabel = "Horizontal: " + Math.Round(_HorizontalUnitPerDiv_S * TimeMultiplier, HorizontalLabel_Digits).ToString() + TimeUnit + " / div";
            // Header text starts 2 px inside the top-left corner of the control.
            g.DrawString(xLabel, this.Font, GridTextBrush, FullGraphArea.X + 2, FullGraphArea.Y + 2);

            // Same unit ladder for the current scale, rounded to HorizontalLabel_Digits for the
            // test and to VerticalLabel_Digits for the text. The default 0.001 A rounds to 0 at
            // two digits, so the label reads 1mA / div.
            string IunitLabel = "A";
            double IUnitMultiplier = 1;
            if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A, HorizontalLabel_Digits)) >= 1)
            {
                IunitLabel = "A";
                IUnitMultiplier = 1;
            }
            else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000.0f, HorizontalLabel_Digits)) >= 1)
            {
                IunitLabel = "mA";
                IUnitMultiplier = 1000.0f;
            }
            else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000000.0f, HorizontalLabel_Digits)) >= 1)
            {
                IunitLabel = "µA";
                IUnitMultiplier = 1000000.0f;
            }
            else
            {
                IunitLabel = "nA";
                IUnitMultiplier = 1000000000.0f;
            }
            string yLabel = "Vertical: " + Math.Round(_VerticalUnitPerDiv_A * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel + " / div";
            // Header items sit at fixed offsets of 0, 150, 300 and 400 px from the left edge.
            g.DrawString(yLabel, this.Font, GridTextBrush, FullGraphArea.X + 2 + 150, FullGraphArea.Y + 2);



            // Trigger level label with the same unit ladder; the default 1 mA reads Trigger: 1mA.
            string TriggerUnit = "A";
            double TriggerUnitMultiplier = 1;
            if(Math.Abs(Math.Round(_VerticalRefMarker_A, HorizontalLabel_Digits)) >= 1)
            {
                TriggerUnit = "A";
                TriggerUnitMultiplier = 1;
            }
            else if(Math.Abs(Math.Round(_VerticalRefMarker_A * 1000, HorizontalLabel_Digits)) >= 1)
            {
                TriggerUnit = "mA";
                TriggerUnitMultiplier = 1000;
            }
            else if(Math.Abs(Math.Round(_VerticalRefMarker_A * 1000000, HorizontalLabel_Digits)) >= 1)
            {
                TriggerUnit = "µA";
                TriggerUnitMultiplier = 1000000;
            }
            else
            {
                TriggerUnit = "nA";
                TriggerUnitMultiplier = 1000000000;
            }
            string TriggerLabel = "Trigger: " + Math.Round(_VerticalRefMarker_A * TriggerUnitMultiplier, VerticalLabel_Digits).ToString() + TriggerUnit;
            g.DrawString(TriggerLabel, this.Font, GridTextBrush, FullGraphArea.X + 2 + 300, FullGraphArea.Y + 2);

            // Averaging progress appears only when more than one capture is averaged.
            // _CurrentNumAverage counts the captures folded into the current result.
            if (_TargetNumAverage > 1)
            {
                string AverageLabel = "Averaging: " + _CurrentNumAverage + "/" + _TargetNumAverage + " averaged";
                g.DrawString(AverageLabel, this.Font, GridTextBrush, FullGraphArea.X + 2 + 400, FullGraphArea.Y + 2);
            }


            // Checkbox square of TopMargin / 2 - 4 px, 13.5 px at the default 35, in the upper
            // half of the top margin. It is filled when the channel is shown.
            RectangleF CheckCurrentRect = new RectangleF(ActualGraphArea.X, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
            if(_PlotCurrent)
            {
                g.FillRectangle(PointMarkerBrush, CheckCurrentRect);
            }
            // The selected channel's caption is bold. Only a font created here is disposed, never
            // this.Font.
            Font CheckFont = this.Font;
            if (_SelectedChannel == 0)
            {
                CheckFont = new Font(CheckFont, FontStyle.Bold);
            }
            g.DrawRectangle(GraphBorderPen, CheckCurrentRect.X, CheckCurrentRect.Y, CheckCurrentRect.Width, CheckCurrentRect.Height);
            SizeF CheckStringSizeCurrent = g.MeasureString(CheckboxCurrentStringText, this.Font);
            g.DrawString(CheckboxCurrentStringText, CheckFont, GridTextBrush, CheckCurrentRect.X + CheckCurrentRect.Width + 2, CheckCurrentRect.Y);
            if (_SelectedChannel == 0) { CheckFont.Dispose(); }


            // Each following checkbox starts after the previous box, plus 2 px, the measured
            // caption width and 5 px.
            RectangleF CheckPin0Rect = new RectangleF(CheckCurrentRect.X + CheckCurrentRect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
            // A pin checkbox appears only after that pin's levels arrive. Pin 1's box still leaves
            // room for pin 0's caption either way.
            if (_Pin0ValuesReceived)
            {
                if (_PlotPin0)
                {
                    g.FillRectangle(Pin0PointMarkerBrush, CheckPin0Rect);
                }
                CheckFont = this.Font;
                if (_SelectedChannel == 1)
                {
                    CheckFont = new Font(CheckFont, FontStyle.Bold);
                }
                g.DrawRectangle(GraphBorderPen, CheckPin0Rect.X, CheckPin0Rect.Y, CheckPin0Rect.Width, CheckPin0Rect.Height);
                g.DrawString(CheckboxPin0StringText, CheckFont, GridTextBrush, CheckPin0Rect.X + CheckPin0Rect.Width + 2, CheckPin0Rect.Y);
                if (_SelectedChannel == 1) { CheckFont.Dispose(); }
            }
            // Re-measured with pin 0's caption to position pin 1's box.
            CheckStringSizeCurrent = g.MeasureString(CheckboxPin0StringText, this.Font);

            RectangleF CheckPin1Rect = new RectangleF(CheckPin0Rect.X + CheckPin0Rect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
            if (_Pin1ValuesReceived)
            {
                if (_PlotPin1)
                {
                    g.FillRectangle(Pin1PointMarkerBrush, CheckPin1Rect);
                }
                CheckFont = this.Font;
                if (_SelectedChannel == 2)
                {
                    CheckFont = new Font(CheckFont, FontStyle.Bold);
                }
                g.DrawRectangle(GraphBorderPen, CheckPin1Rect.X, CheckPin1Rect.Y, CheckPin1Rect.Width, CheckPin1Rect.Height);
                CheckStringSizeCurrent = g.MeasureString(CheckboxPin1StringText, this.Font);
                g.DrawString(CheckboxPin1StringText, CheckFont, GridTextBrush, CheckPin1Rect.X + CheckPin1Rect.Width + 2, CheckPin1Rect.Y);
                if (_SelectedChannel == 2) { CheckFont.Dispose(); }
            }

            // Down-pointing triangle at the top edge marking t = 0.
            PointF[] MarkerPointsHorizontal = new PointF[3];
            float MarkerXStart = GetHorizontalOriginMarkerCenter(ActualGraphArea);
            MarkerPointsHorizontal[0] = new PointF(MarkerXStart - OriginMarkerWidth / 2.0f, ActualGraphArea.Y);
            MarkerPointsHorizontal[1] = new PointF(MarkerXStart + OriginMarkerWidth / 2.0f, ActualGraphArea.Y);
            MarkerPointsHorizontal[2] = new PointF(MarkerXStart, ActualGraphArea.Y + OriginMarkerHeight);
            g.FillPolygon(OriginMarkerBrush, MarkerPointsHorizontal);

            // Right-pointing triangles on the left edge mark each channel's zero: pin 1 first,
            // then pin 0, then current. The selected channel's triangle is drawn once more below
            // so it lies on top.
            if(_Pin1ValuesReceived && _PlotPin1)
            {
                PointF[] MarkerPointsVerticalPin1 = new PointF[3];
                float MarkerYPin1Start = GetVerticalPin1MarkerCenter(ActualGraphArea);
                MarkerPointsVerticalPin1[0] = new PointF(ActualGraphArea.X, MarkerYPin1Start - OriginMarkerWidth / 2.0f);
                MarkerPointsVerticalPin1[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYPin1Start);
                MarkerPointsVerticalPin1[2] = new PointF(ActualGraphArea.X, MarkerYPin1Start + OriginMarkerWidth / 2.0f);
                g.FillPolygon(Pin1PointMarkerBrush, MarkerPointsVerticalPin1);
            }
            if (_Pin0ValuesReceived && _PlotPin0)
            {
                PointF[] MarkerPointsVerticalPin0 = new PointF[3];
                float MarkerYPin0Start = GetVerticalPin0MarkerCenter(ActualGraphArea);
                MarkerPointsVerticalPin0[0] = new PointF(ActualGraphArea.X, MarkerYPin0Start - OriginMarkerWidth / 2.0f);
                MarkerPointsVerticalPin0[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYPin0Start);
                MarkerPointsVerticalPin0[2] = new PointF(ActualGraphArea.X, MarkerYPin0Start + OriginMarkerWidth / 2.0f);
                g.FillPolygon(Pin0PointMarkerBrush, MarkerPointsVerticalPin0);
            }
            if (_PlotCurrent)
            {
                PointF[] MarkerPointsVertical = new PointF[3];
                float MarkerYStart = GetVerticalOriginMarkerCenter(ActualGraphArea);
                MarkerPointsVertical[0] = new PointF(ActualGraphArea.X, MarkerYStart - OriginMarkerWidth / 2.0f);
                MarkerPointsVertical[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYStart);
                MarkerPointsVertical[2] = new PointF(ActualGraphArea.X, MarkerYStart + OriginMarkerWidth / 2.0f);
                g.FillPolygon(PointMarkerBrush, MarkerPointsVertical);
            }
            if(_SelectedChannel == 0 && _PlotCurrent)
            {
                PointF[] MarkerPointsVertical = new PointF[3];
                float MarkerYStart = GetVerticalOriginMarkerCenter(ActualGraphArea);
                MarkerPointsVertical[0] = new PointF(ActualGraphArea.X, MarkerYStart - OriginMarkerWidth / 2.0f);
                MarkerPointsVertical[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYStart);
                MarkerPointsVertical[2] = new PointF(ActualGraphArea.X, MarkerYStart + OriginMarkerWidth / 2.0f);
                g.FillPolygon(PointMarkerBrush, MarkerPointsVertical);
            }
            else if (_SelectedChannel == 1 && _PlotPin0)
            {
                PointF[] MarkerPointsVertical = new PointF[3];
                float MarkerYStart = GetVerticalPin0MarkerCenter(ActualGraphArea);
                MarkerPointsVertical[0] = new PointF(ActualGraphArea.X, MarkerYStart - OriginMarkerWidth / 2.0f);
                MarkerPointsVertical[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYStart);
                MarkerPointsVertical[2] = new PointF(ActualGraphArea.X, MarkerYStart + OriginMarkerWidth / 2.0f);
                g.FillPolygon(Pin0PointMarkerBrush, MarkerPointsVertical);
            }
            else if (_SelectedChannel == 2 && _PlotPin1)
            {
                PointF[] MarkerPointsVertical = new PointF[3];
                float MarkerYStart = GetVerticalPin1MarkerCenter(ActualGraphArea);
                MarkerPointsVertical[0] = new PointF(ActualGraphArea.X, MarkerYStart - OriginMarkerWidth / 2.0f);
                MarkerPointsVertical[1] = new PointF(ActualGraphArea.X + OriginMarkerHeight, MarkerYStart);
                MarkerPointsVertical[2] = new PointF(ActualGraphArea.X, MarkerYStart + OriginMarkerWidth / 2.0f);
                g.FillPolygon(Pin1PointMarkerBrush, MarkerPointsVertical);
            }

            // Left-pointing triangle on the right edge at the trigger level.
            PointF[] TriggerMarker = new PointF[3];
            float MarkerYRef = GetVerticalRefMarkerCenter(ActualGraphArea);
            TriggerMarker[0] = new PointF(ActualGraphArea.X + ActualGraphArea.Width, MarkerYRef - RefMarkerWidth / 2.0f);
            TriggerMarker[1] = new PointF(ActualGraphArea.X + ActualGraphArea.Width - RefMarkerHeight, MarkerYRef);
            TriggerMarker[2] = new PointF(ActualGraphArea.X + ActualGraphArea.Width, MarkerYRef + RefMarkerWidth / 2.0f);
            g.FillPolygon(RefMarkerBrush, TriggerMarker);

            #region Tick labels on display borders
            // Tick labels under the graph. The unit is chosen from the larger end value of the
            // window, and (NumHorizontalGrids / 2) is integer division. The defaults give ends of
            // ±1 s, so the labels read -1s, -0.8s and so on up to 1s.
            float LineSpaceWidth = Convert.ToSingle(ActualGraphArea.Width) / NumHorizontalGrids;
            bool TicksOverlapping = false;
            TimeUnit = "s";
            TimeMultiplier = 1;
            if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * (NumHorizontalGrids / 2) + _HorizontalOriginMarkerShift_S, HorizontalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * (NumHorizontalGrids / 2) - _HorizontalOriginMarkerShift_S, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "s";
                TimeMultiplier = 1;
            }
            else if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000.0f * (NumHorizontalGrids / 2) + _HorizontalOriginMarkerShift_S * 1000, HorizontalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000.0f * (NumHorizontalGrids / 2) - _HorizontalOriginMarkerShift_S * 1000, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "ms";
                TimeMultiplier = 1000.0f;
            }
            else if (Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000000.0f * (NumHorizontalGrids / 2) + _HorizontalOriginMarkerShift_S * 1000000, HorizontalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_HorizontalUnitPerDiv_S * 1000000.0f * (NumHorizontalGrids / 2) - _HorizontalOriginMarkerShift_S * 1000000, HorizontalLabel_Digits)) >= 1)
            {
                TimeUnit = "µs";
                TimeMultiplier = 1000000.0f;
            }
            else
            {
                TimeUnit = "ns";
                TimeMultiplier = 1000000000.0f;
            }

            // Label i is centred under grid line i.
            for (int i = 0; i <= NumHorizontalGrids; i++)
            {
                string TimeString = Math.Round(-NumHorizontalGrids / 2 * _HorizontalUnitPerDiv_S * TimeMultiplier + i * _HorizontalUnitPerDiv_S * TimeMultiplier + _HorizontalOriginMarkerShift_S * TimeMultiplier, HorizontalLabel_Digits).ToString() + TimeUnit;
                SizeF szLabelSize = g.MeasureString(TimeString, this.Font);
                // Since | binds tighter than &&, only odd labels are ever skipped. An odd label is
                // dropped when it is wider than a division, or once an earlier odd label was
                // dropped.
                if (szLabelSize.Width >= LineSpaceWidth | TicksOverlapping && i % 2 != 0) //If not enough space to write all the ticks each in two lines, we overlap the values
                {
                    TicksOverlapping = true;
                }
                else
                {
                    g.DrawString(TimeString, this.Font, GridTextBrush, ActualGraphArea.X + i * LineSpaceWidth - szLabelSize.Width / 2, ActualGraphArea.Y + ActualGraphArea.Height);
                }
            }


            // Current tick labels on the left margin, with the unit again chosen from the larger
            // end value. Defaults: ends of 0 and 10 mA, so the labels read 0mA to 10mA from bottom
            // to top.
            float LineSpaceHeight = Convert.ToSingle(ActualGraphArea.Height) / NumVerticalGrids;
            TicksOverlapping = false;
            IunitLabel = "A";
            IUnitMultiplier = 1;
            if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * (NumVerticalGrids / 2) + _VerticalOriginMarkerShift_A, VerticalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_VerticalUnitPerDiv_A * (NumVerticalGrids / 2) - _VerticalOriginMarkerShift_A, VerticalLabel_Digits)) >= 1)
            {
                IunitLabel = "A";
                IUnitMultiplier = 1;
            }
            else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000.0f * (NumVerticalGrids / 2) + _VerticalOriginMarkerShift_A * 1000, VerticalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000.0f * (NumVerticalGrids / 2) - _VerticalOriginMarkerShift_A * 1000, VerticalLabel_Digits)) >= 1)
            {
                IunitLabel = "mA";
                IUnitMultiplier = 1000.0f;
            }
            else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000000.0f * (NumVerticalGrids / 2) + _VerticalOriginMarkerShift_A * 1000000, VerticalLabel_Digits)) >= 1 || Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000000.0f * (NumVerticalGrids / 2) - _VerticalOriginMarkerShift_A * 1000000, VerticalLabel_Digits)) >= 1)
            {
                IunitLabel = "µA";
                IUnitMultiplier = 1000000.0f;
            }
            else
            {
                IunitLabel = "nA";
                IUnitMultiplier = 1000000000.0f;
            }

            // This case arises when the offset is large compared with a division. The centre line
            // shows the offset in its own unit followed by +, and the other lines show distances
            // from it in a unit chosen from the division size. Example: 1 µA/div with a 1 mA shift
            // shows 1mA + in the middle and -5µA to 5µA around it.
            if (Math.Round(_VerticalUnitPerDiv_A * IUnitMultiplier, 2) < 0.05) //If the current division value is too small, we skip all labels on the way for visualization clarity.
            {
                if (Math.Abs(Math.Round(_VerticalOriginMarkerShift_A, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "A";
                    IUnitMultiplier = 1;
                }
                else if (Math.Abs(Math.Round(_VerticalOriginMarkerShift_A * 1000.0f, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "mA";
                    IUnitMultiplier = 1000.0f;
                }
                else if (Math.Abs(Math.Round(_VerticalOriginMarkerShift_A * 1000000.0f, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "µA";
                    IUnitMultiplier = 1000000.0f;
                }
                else
                {
                    IunitLabel = "nA";
                    IUnitMultiplier = 1000000000.0f;
                }

                string ILabel = Math.Round(-NumVerticalGrids / 2 * _VerticalUnitPerDiv_A * IUnitMultiplier + NumVerticalGrids / 2 * _VerticalUnitPerDiv_A * IUnitMultiplier + _VerticalOriginMarkerShift_A * IUnitMultiplier, VerticalLabel_Digits) + IunitLabel + " +";
                SizeF szSize = g.MeasureString(ILabel, this.Font);
                // Drawn centred on the middle grid line.
                g.DrawString(ILabel, this.Font, GridTextBrush, 5, ActualGraphArea.Y + ActualGraphArea.Height - szSize.Height / 2 - NumVerticalGrids / 2 * LineSpaceHeight);

                IUnitMultiplier = 1;
                if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1, 2)) >= 0.05)
                {
                    IunitLabel = "A";
                    IUnitMultiplier = 1;
                }
                else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000.0f, 2)) >= 0.05)
                {
                    IunitLabel = "mA";
                    IUnitMultiplier = 1000.0f;
                }
                else if (Math.Abs(Math.Round(_VerticalUnitPerDiv_A * 1000000.0f, 2)) >= 0.05)
                {
                    IunitLabel = "µA";
                    IUnitMultiplier = 1000000.0f;
                }
                else
                {
                    IunitLabel = "nA";
                    IUnitMultiplier = 1000000000.0f;
                }


                for (int i = 0; i <= NumVerticalGrids; i++)
                {
                    if (i != NumVerticalGrids / 2)
                    {
                        ILabel = Math.Round(((-NumVerticalGrids / 2) + i) * _VerticalUnitPerDiv_A * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel;
                        szSize = g.MeasureString(ILabel, this.Font);
                        if (szSize.Height >= LineSpaceHeight | TicksOverlapping && i % 2 != 0) //If not enough space to write all the ticks each in two lines, we overlap the values
                        {
                            TicksOverlapping = true;
                        }
                        else
                        {
                            // The bottom label is lifted by its full height so it stays above the
                            // bottom edge; the others are centred on their line.
                            if (i == 0)
                            {
                                g.DrawString(ILabel, this.Font, GridTextBrush, 5, ActualGraphArea.Y + ActualGraphArea.Height - szSize.Height - (i) * LineSpaceHeight);
                            }
                            else
                            {
                                g.DrawString(ILabel, this.Font, GridTextBrush, 5, ActualGraphArea.Y + ActualGraphArea.Height - szSize.Height / 2 - (i) * LineSpaceHeight);
                            }
                        }
                    }
                }
            }
            else
            {
                // Regular case: absolute values at every line, in the unit chosen above.
                for (int i = 0; i <= NumVerticalGrids; i++)
                {
                    string ILabel = Math.Round(-NumVerticalGrids / 2 * _VerticalUnitPerDiv_A * IUnitMultiplier + i * _VerticalUnitPerDiv_A * IUnitMultiplier + _VerticalOriginMarkerShift_A * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel;
                    SizeF szSize = g.MeasureString(ILabel, this.Font);
                    if (szSize.Height >= LineSpaceHeight | TicksOverlapping && i % 2 != 0) //If not enough space to write all the ticks each in two lines, we overlap the values
                    {
                        TicksOverlapping = true;
                    }
                    else
                    {
                        if (i == 0)
                        {
                            g.DrawString(ILabel, this.Font, GridTextBrush, 5, ActualGraphArea.Y + ActualGraphArea.Height - szSize.Height - (i) * LineSpaceHeight);
                        }
                        else
                        {
                            g.DrawString(ILabel, this.Font, GridTextBrush, 5, ActualGraphArea.Y + ActualGraphArea.Height - szSize.Height / 2 - (i) * LineSpaceHeight);
                        }
                    }
                }
            }

            #endregion



            #region Markers

            // Cursor drawing for XDiff mode; the branch depends on how many cursor points are
            // fixed. Values are always looked up in the current channel's arrays.
            if (_MarkerActive && _CurMarkerMode == MarkerMode.XDiff)
            {
                // No point fixed yet: a line follows the mouse, with a readout of the current at
                // that time.
                if(!_MarkerPoint0Done && !_MarkerPoint1Done)
                {
                    PointF[] VerticalDash = new PointF[2];
                    VerticalDash[0] = new PointF(_MarkerCurMousePosition.X, ActualGraphArea.Y);
                    VerticalDash[1] = new PointF(_MarkerCurMousePosition.X, ActualGraphArea.Y + ActualGraphArea.Height);
                    g.DrawLines(MarkerLinePen, VerticalDash);


                    PointF PointAtMouseXPositionLeft = new PointF();
                    // The partial list is the current-channel list being filled; the full list is
                    // the finished one.
                    bool PointAtMousePositionFoundLeft = FindClosestPointToPosition(_MarkerCurMousePosition, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0, ref PointAtMouseXPositionLeft);

                    PointF PreviousLabelPoint = new PointF();
                    SizeF PreviousLabelSize = new SizeF();
                    DrawPointLabel(PointAtMouseXPositionLeft, _MarkerCurMousePosition.X, false, ref PreviousLabelPoint, ref PreviousLabelSize, PointAtMousePositionFoundLeft, g, ActualGraphArea, AMin, AMax);


                    // Nothing follows the marker section, so these returns only skip the remaining
                    // branches.
                    return;
                }
                else if(_MarkerPoint0Done && !_MarkerPoint1Done)
                {
                    // First point fixed, second following the mouse. This draws both lines, a
                    // horizontal line at the mouse height, a readout at each end and a box with
                    // the differences.
                    PointF[] VerticalDash = new PointF[2];
                    VerticalDash[0] = new PointF(_MarkerPoint0.X, ActualGraphArea.Y);
                    VerticalDash[1] = new PointF(_MarkerPoint0.X, ActualGraphArea.Y + ActualGraphArea.Height);
                    g.DrawLines(MarkerLinePen, VerticalDash);



                    VerticalDash = new PointF[2];
                    VerticalDash[0] = new PointF(_MarkerCurMousePosition.X, ActualGraphArea.Y);
                    VerticalDash[1] = new PointF(_MarkerCurMousePosition.X, ActualGraphArea.Y + ActualGraphArea.Height);
                    g.DrawLines(MarkerLinePen, VerticalDash);


                    double Charge;

                    PointF PointAtMouseXPositionLeft = new PointF();
                    bool PointAtMousePositionFoundLeft = FindClosestPointToPosition(_MarkerPoint0, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0, ref PointAtMouseXPositionLeft);




                    //HorizontalLine between markers!!!
                    VerticalDash = new PointF[2];
                    // Horizontal line at the mouse height between the two cursors; the difference
                    // box hangs just below it.
                    VerticalDash[0] = new PointF(_MarkerPoint0.X, _MarkerCurMousePosition.Y);
                    VerticalDash[1] = new PointF(_MarkerCurMousePosition.X, _MarkerCurMousePosition.Y);
                    g.DrawLines(MarkerLinePen, VerticalDash);



                    PointF PreviousLabelPoint = new PointF();
                    SizeF PreviousLabelSize = new SizeF();
                    // The left readout is drawn first with CheckPreviousLabel false, so it records
                    // its box. The right readout then moves away from it if they overlap.
                    DrawPointLabel(PointAtMouseXPositionLeft, _MarkerPoint0.X, false, ref PreviousLabelPoint, ref PreviousLabelSize, PointAtMousePositionFoundLeft, g, ActualGraphArea, AMin, AMax);

                    PointF PointAtMouseXPositionRight = new PointF();
                    bool PointAtMousePositionFoundRight = FindClosestPointToPosition(_MarkerCurMousePosition, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0, ref PointAtMouseXPositionRight);

                    DrawPointLabel(PointAtMouseXPositionRight, _MarkerCurMousePosition.X, true, ref PreviousLabelPoint, ref PreviousLabelSize, PointAtMousePositionFoundRight, g, ActualGraphArea, AMin, AMax);

                    // dX is in seconds, taken from the interpolated times, and is negative when
                    // the second cursor lies left of the first. dY stays 0 unless both values were
                    // found.
                    double dX = PointAtMouseXPositionRight.X - PointAtMouseXPositionLeft.X;
                    double dY = 0;
                    if(PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                    {
                        dY = PointAtMouseXPositionRight.Y - PointAtMouseXPositionLeft.Y;
                    }

                    // Equal times draw no difference box, which also keeps 1/dX from dividing by
                    // zero.
                    if (dX != 0)
                    {
                        double tMeasurement = dX;
                        TimeUnit = "s";
                        TimeMultiplier = 1;
                        // Unit ladder on |dX|. Example: 0.002 s reads dX: 2ms, 1/dX: 500Hz.
                        if (Math.Abs(Math.Round(tMeasurement, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "s";
                            TimeMultiplier = 1;
                        }
                        else if (Math.Abs(Math.Round(tMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "ms";
                            TimeMultiplier = 1000.0f;
                        }
                        else if (Math.Abs(Math.Round(tMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "µs";
                            TimeMultiplier = 1000000.0f;
                        }
                        else
                        {
                            TimeUnit = "ns";
                            TimeMultiplier = 1000000000.0f;
                        }
                        string MarkerStringMeasurements = "dX: " + Math.Round(tMeasurement * TimeMultiplier, VerticalLabel_Digits).ToString() + TimeUnit + ", 1/dX: " + Math.Round(1 / dX, 2).ToString() + "Hz";

                        double AMeasurement = dY;
                        IunitLabel = "A";
                        IUnitMultiplier = 1;
                        if (Math.Abs(Math.Round(AMeasurement, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "A";
                            IUnitMultiplier = 1;
                        }
                        else if (Math.Abs(Math.Round(AMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "mA";
                            IUnitMultiplier = 1000.0f;
                        }
                        else if (Math.Abs(Math.Round(AMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "µA";
                            IUnitMultiplier = 1000000.0f;
                        }
                        else
                        {
                            IunitLabel = "nA";
                            IUnitMultiplier = 1000000000.0f;
                        }

                        if (PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                        {
                            MarkerStringMeasurements += ", dY: " + Math.Round(AMeasurement * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel;
                        }
                        else
                        {
                            MarkerStringMeasurements += ", dY: n.a.";
                        }



                        // Charge needs data at both ends. The thresholds pick C, mC or µC, and
                        // negative sums fall through to µC.
                        if (PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                        {
                            // Integrates between the stored pixel positions, the same ones the
                            // readouts used.
                            Charge = CalculateChargeBetweenTwoPoints(_MarkerPoint0, _MarkerCurMousePosition, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0);

                            if (Charge >= 1)
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge, 3).ToString() + "C";
                            }
                            else if (Charge >= 0.001)
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge * 1000, 3).ToString() + "mC";
                            }
                            else
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge * 1000000, 3).ToString() + "µC";
                            }
                        }
                        else
                        {
                            MarkerStringMeasurements += ", Q: n.a.";
                        }


                        SizeF szMarkerXDiffStringSize = g.MeasureString(MarkerStringMeasurements, this.Font);
                        PointF MarkerXDiffStringStart = new PointF();
                        // Box centred between the two cursors, just below the horizontal line.
                        MarkerXDiffStringStart.X = _MarkerPoint0.X + (_MarkerCurMousePosition.X - _MarkerPoint0.X) / 2 - szMarkerXDiffStringSize.Width / 2;
                        MarkerXDiffStringStart.Y = _MarkerCurMousePosition.Y + 1;
                        g.FillRectangle(MarkerLabelBackgroundBrush, MarkerXDiffStringStart.X, MarkerXDiffStringStart.Y, szMarkerXDiffStringSize.Width, szMarkerXDiffStringSize.Height);
                        g.DrawString(MarkerStringMeasurements, this.Font, GridTextBrush, MarkerXDiffStringStart);

                    }

                    return;
                }
                else if(_MarkerPoint0Done && _MarkerPoint1Done)
                {
                    // Both points fixed: the same drawing as above with _MarkerPoint1 in place of
                    // the mouse, so the readout stays put while the data keeps updating under it.
                    PointF[] VerticalDash = new PointF[2];
                    VerticalDash[0] = new PointF(_MarkerPoint0.X, ActualGraphArea.Y);
                    VerticalDash[1] = new PointF(_MarkerPoint0.X, ActualGraphArea.Y + ActualGraphArea.Height);
                    g.DrawLines(MarkerLinePen, VerticalDash);



                    VerticalDash = new PointF[2];
                    VerticalDash[0] = new PointF(_MarkerPoint1.X, ActualGraphArea.Y);
                    VerticalDash[1] = new PointF(_MarkerPoint1.X, ActualGraphArea.Y + ActualGraphArea.Height);
                    g.DrawLines(MarkerLinePen, VerticalDash);




                    //HorizontalLine between markers!!!
                    VerticalDash = new PointF[2];
                    // Horizontal line at the height where the second point was clicked.
                    VerticalDash[0] = new PointF(_MarkerPoint0.X, _MarkerPoint1.Y);
                    VerticalDash[1] = new PointF(_MarkerPoint1.X, _MarkerPoint1.Y);
                    g.DrawLines(MarkerLinePen, VerticalDash);



                    PointF PointAtMouseXPositionLeft = new PointF();
                    bool PointAtMousePositionFoundLeft = FindClosestPointToPosition(_MarkerPoint0, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0, ref PointAtMouseXPositionLeft);

                    PointF PreviousLabelPoint = new PointF();
                    SizeF PreviousLabelSize = new SizeF();
                    DrawPointLabel(PointAtMouseXPositionLeft, _MarkerPoint0.X, false, ref PreviousLabelPoint, ref PreviousLabelSize, PointAtMousePositionFoundLeft, g, ActualGraphArea, AMin, AMax);

                    PointF PointAtMouseXPositionRight = new PointF();
                    bool PointAtMousePositionFoundRight = FindClosestPointToPosition(_MarkerPoint1, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0, ref PointAtMouseXPositionRight);

                    DrawPointLabel(PointAtMouseXPositionRight, _MarkerPoint1.X, true, ref PreviousLabelPoint, ref PreviousLabelSize, PointAtMousePositionFoundRight, g, ActualGraphArea, AMin, AMax);

                    double dX = PointAtMouseXPositionRight.X - PointAtMouseXPositionLeft.X;
                    double dY = 0;
                    if (PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                    {
                        dY = PointAtMouseXPositionRight.Y - PointAtMouseXPositionLeft.Y;
                    }

                    if (dX != 0)
                    {
                        double tMeasurement = dX;
                        TimeUnit = "s";
                        TimeMultiplier = 1;
                        if (Math.Abs(Math.Round(tMeasurement, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "s";
                            TimeMultiplier = 1;
                        }
                        else if (Math.Abs(Math.Round(tMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "ms";
                            TimeMultiplier = 1000.0f;
                        }
                        else if (Math.Abs(Math.Round(tMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            TimeUnit = "µs";
                            TimeMultiplier = 1000000.0f;
                        }
                        else
                        {
                            TimeUnit = "ns";
                            TimeMultiplier = 1000000000.0f;
                        }
                        string MarkerStringMeasurements = "dX: " + Math.Round(tMeasurement * TimeMultiplier, VerticalLabel_Digits).ToString() + TimeUnit + ", 1/dX: " + Math.Round(1 / dX, 2).ToString() + "Hz";

                        double AMeasurement = dY;
                        IunitLabel = "A";
                        IUnitMultiplier = 1;
                        if (Math.Abs(Math.Round(AMeasurement, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "A";
                            IUnitMultiplier = 1;
                        }
                        else if (Math.Abs(Math.Round(AMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "mA";
                            IUnitMultiplier = 1000.0f;
                        }
                        else if (Math.Abs(Math.Round(AMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
                        {
                            IunitLabel = "µA";
                            IUnitMultiplier = 1000000.0f;
                        }
                        else
                        {
                            IunitLabel = "nA";
                            IUnitMultiplier = 1000000000.0f;
                        }

                        if (PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                        {
                            MarkerStringMeasurements += ", dY: " + Math.Round(AMeasurement * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel;
                        }
                        else
                        {
                            MarkerStringMeasurements += ", dY: n.a.";
                        }


                       double Charge;
                        if (PointAtMousePositionFoundLeft & PointAtMousePositionFoundRight)
                        {
                            Charge = CalculateChargeBetweenTwoPoints(_MarkerPoint0, _MarkerPoint1, ActualGraphArea, tMin, tMax, AMin, AMax, NotFullyAvailablePoints1, NotFullyAvailablePoints0);

                            if (Charge >= 1)
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge, 3).ToString() + "C";
                            }
                            else if (Charge >= 0.001)
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge * 1000, 3).ToString() + "mC";
                            }
                            else
                            {
                                MarkerStringMeasurements += ", Q: " + Math.Round(Charge * 1000000, 3).ToString() + "µC";
                            }
                        }
                        else
                        {
                            MarkerStringMeasurements += ", Q: n.a.";
                        }

                        SizeF szMarkerXDiffStringSize = g.MeasureString(MarkerStringMeasurements, this.Font);
                        PointF MarkerXDiffStringStart = new PointF();
                        // Centred between the fixed cursors, below the line.
                        MarkerXDiffStringStart.X = _MarkerPoint0.X + (_MarkerPoint1.X - _MarkerPoint0.X) / 2 - szMarkerXDiffStringSize.Width / 2;
                        MarkerXDiffStringStart.Y = _MarkerPoint1.Y + 1;
                        g.FillRectangle(MarkerLabelBackgroundBrush, MarkerXDiffStringStart.X, MarkerXDiffStringStart.Y, szMarkerXDiffStringSize.Width, szMarkerXDiffStringSize.Height);
                        g.DrawString(MarkerStringMeasurements, this.Font, GridTextBrush, MarkerXDiffStringStart);


                    }


                    return;
                }
            }

            #endregion
        }


        /// <summary>
        /// Draws one cursor readout, 'X: time, Y: value', with a unit chosen per value; it circles
        /// the measured point and keeps the box inside the graph. If no value was found, Y reads
        /// n.a. and the box is placed relative to the zero-current line. With CheckPreviousLabel
        /// false the box position and size are stored in the ref parameters; with true the box
        /// moves above or below that stored box when they overlap horizontally.
        /// </summary>
        void DrawPointLabel(PointF PointAtMousePosition, float LabelPointTargetX, bool CheckPreviousLabel, ref PointF PreviousLabelPoint, ref SizeF PreviousLabelStringSize, bool PointAtMousePositionFound, Graphics g, Rectangle ActualGraphArea, double AMin, double AMax)
        {
            double tMeasurement = PointAtMousePosition.X;
            string TimeUnit = "s";
            // Integer multipliers are used here; 1e9 still fits in an int.
            int TimeMultiplier = 1;
            // Example: 0.0125 s rounds below 1 in seconds, then to 12.5 in milliseconds, so the
            // text reads X: 12.5ms.
            if (Math.Abs(Math.Round(tMeasurement, VerticalLabel_Digits)) >= 1)
            {
                TimeUnit = "s";
                TimeMultiplier = 1;
            }
            else if (Math.Abs(Math.Round(tMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
            {
                TimeUnit = "ms";
                TimeMultiplier = 1000;
            }
            else if (Math.Abs(Math.Round(tMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
            {
                TimeUnit = "µs";
                TimeMultiplier = 1000000;
            }
            else
            {
                TimeUnit = "ns";
                TimeMultiplier = 1000000000;
            }
            string MarkerStringMeasurements = "X: " + Math.Round(tMeasurement * TimeMultiplier, VerticalLabel_Digits).ToString() + TimeUnit;



            if (PointAtMousePositionFound)
            {
                // Value unit picked with the same ladder as the time unit.
                double AMeasurement = PointAtMousePosition.Y;
                string IunitLabel = "A";
                int IUnitMultiplier = 1;
                if (Math.Abs(Math.Round(AMeasurement, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "A";
                    IUnitMultiplier = 1;
                }
                else if (Math.Abs(Math.Round(AMeasurement * 1000.0f, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "mA";
                    IUnitMultiplier = 1000;
                }
                else if (Math.Abs(Math.Round(AMeasurement * 1000000.0f, VerticalLabel_Digits)) >= 1)
                {
                    IunitLabel = "µA";
                    IUnitMultiplier = 1000000;
                }
                else
                {
                    IunitLabel = "nA";
                    IUnitMultiplier = 1000000000;
                }

                MarkerStringMeasurements += ", Y: " + Math.Round(AMeasurement * IUnitMultiplier, VerticalLabel_Digits).ToString() + IunitLabel;
            }
            else
            {
                MarkerStringMeasurements += ", Y: n.a.";
            }
               

            PointF MarkerPointStart = new PointF();
            if (PointAtMousePositionFound)
            {
                // The box starts at the point's screen height, or at the zero line when no value
                // was found.
                MarkerPointStart.Y = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (PointAtMousePosition.Y - AMin) / (AMax - AMin) * ActualGraphArea.Height);
            }
            else
            {
                MarkerPointStart.Y = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (0 - AMin) / (AMax - AMin) * ActualGraphArea.Height);
            }
            MarkerPointStart.X = LabelPointTargetX;
            SizeF szMarkerPositionStringSize = g.MeasureString(MarkerStringMeasurements, this.Font);
            // Moved 1.5 text heights away from the point: up when its Y is greater than half the
            // graph height, down otherwise, so the circle stays visible.
            if (MarkerPointStart.Y > ActualGraphArea.Height / 2)
            {
                MarkerPointStart.Y -= (float)(szMarkerPositionStringSize.Height * 1.5);
            }
            else
            {
                MarkerPointStart.Y += (float)(szMarkerPositionStringSize.Height * 1.5);
            }


            if (PointAtMousePositionFound)
            {
                // An 8 px circle around the actual point, drawn before the box is clamped so it
                // marks the true position.
                float PointY = (float)(ActualGraphArea.Y + ActualGraphArea.Height - (PointAtMousePosition.Y - AMin) / (AMax - AMin) * ActualGraphArea.Height);
                g.DrawEllipse(MarkerLinePen, MarkerPointStart.X - 4, PointY - 4, 8, 8);
            }

            // Keeps the box within the graph vertically, then pulls it left if it would cross the
            // right edge.
            if (MarkerPointStart.Y < ActualGraphArea.Y)
            {
                MarkerPointStart.Y = ActualGraphArea.Y;
            }
            else if (MarkerPointStart.Y + szMarkerPositionStringSize.Height > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                MarkerPointStart.Y = ActualGraphArea.Y + ActualGraphArea.Height - szMarkerPositionStringSize.Height;
            }


            if (MarkerPointStart.X + szMarkerPositionStringSize.Width > ActualGraphArea.X + ActualGraphArea.Width)
            {
                MarkerPointStart.X = ActualGraphArea.X + ActualGraphArea.Width - szMarkerPositionStringSize.Width;
            }


            // For the second label, overlapping horizontal ranges push the box above the first
            // one, or below it when there is no room above, and the reverse.
            if (CheckPreviousLabel)
            {
                if (!(MarkerPointStart.X > PreviousLabelPoint.X + PreviousLabelStringSize.Width | MarkerPointStart.X + szMarkerPositionStringSize.Width < PreviousLabelPoint.X)) //Labels overlap
                {
                    if (MarkerPointStart.Y < PreviousLabelPoint.Y && MarkerPointStart.Y + szMarkerPositionStringSize.Height > PreviousLabelPoint.Y) //Marker will be drawn over the previous marker writing box, so it need to go over or BELOW th previous marker point.
                    {
                        //We go over the marker location
                        MarkerPointStart.Y = PreviousLabelPoint.Y - szMarkerPositionStringSize.Height;
                        if (MarkerPointStart.Y < ActualGraphArea.Y) //If there is not enough space above the previous marker place, we go below the previous marker point.
                        {
                            MarkerPointStart.Y = PreviousLabelPoint.Y + PreviousLabelStringSize.Height;
                        }
                    }
                    else if (MarkerPointStart.Y > PreviousLabelPoint.Y && MarkerPointStart.Y < PreviousLabelPoint.Y + PreviousLabelStringSize.Height) //Marker will be drawn over the previous marker writing box, so it need to go over or BELOW th previous marker point.
                    {
                        //We go under the marker location
                        MarkerPointStart.Y = PreviousLabelPoint.Y + PreviousLabelStringSize.Height;
                        if (MarkerPointStart.Y + szMarkerPositionStringSize.Height > ActualGraphArea.Y + ActualGraphArea.Height) //If there is not enough space below the previous marker place, we go above the previous marker point.
                        {
                            MarkerPointStart.Y = PreviousLabelPoint.Y - szMarkerPositionStringSize.Height;
                        }
                    }
                    else if (MarkerPointStart.Y == PreviousLabelPoint.Y) //Marker will be drawn over the previous marker writing box, so it need to go over or BELOW th previous marker point.
                    {
                        if (MarkerPointStart.Y > ActualGraphArea.Y + ActualGraphArea.Height / 2) //If there is not enough space below the previous marker place, we go above the previous marker point.
                        {
                            MarkerPointStart.Y = PreviousLabelPoint.Y - szMarkerPositionStringSize.Height;
                        }
                        else
                        {
                            MarkerPointStart.Y = PreviousLabelPoint.Y + PreviousLabelStringSize.Height;
                        }
                    }

                }
            }
            else
            {
                // The first label records where it went, so the second call can avoid it.
                PreviousLabelPoint = MarkerPointStart;
                PreviousLabelStringSize = szMarkerPositionStringSize;
            }


            g.FillRectangle(MarkerLabelBackgroundBrush, MarkerPointStart.X, MarkerPointStart.Y, szMarkerPositionStringSize.Width, szMarkerPositionStringSize.Height);
            g.DrawString(MarkerStringMeasurements, this.Font, GridTextBrush, MarkerPointStart);
        }

        /// <summary>
        /// Handles, in priority order, moving the free cursor, applying an active drag, or, when
        /// nothing is being dragged, choosing the mouse cursor shape for what lies under the
        /// pointer.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Rectangle FullGraphArea = this.ClientRectangle;
            int FullGraphWidth = this.ClientRectangle.Width;
            int FullGraphHeight = this.ClientRectangle.Height;

            Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);

            if (_MarkerActive && _CurMarkerMode == MarkerMode.XDiff)
            {
                // Cursor X is clamped to the graph. Y stays free and becomes the height of the
                // horizontal measurement line.
                _MarkerCurMousePosition = new PointF(e.X, e.Y);
                if (_MarkerCurMousePosition.X < ActualGraphArea.X)
                {
                    _MarkerCurMousePosition.X = ActualGraphArea.X;
                }
                else if (_MarkerCurMousePosition.X > ActualGraphArea.X + ActualGraphArea.Width)
                {
                    _MarkerCurMousePosition.X = ActualGraphArea.X + ActualGraphArea.Width;
                }
                Invalidate();
            }


            if (_HorizontalOriginMarkerMoving)
            {
                // Recomputed from the drag start each time. Moving right by one pixel lowers the
                // shift by one pixel's worth of time, so the trace follows the mouse; at 500 px
                // and 0.2 s/div one pixel is 4 ms.
                double NewOrigin = _HorizontalOriginMarkerStart - ((e.X - _HorizontalOriginMarkerMovingStart) * (NumHorizontalGrids * _HorizontalUnitPerDiv_S) / (ActualGraphArea.Width));
                // Rounded to tenths of a division: at 0.2 s/div a raw 0.137 s becomes 0.14 s.
                NewOrigin = NewOrigin * 10.0f / _HorizontalUnitPerDiv_S;
                NewOrigin = Math.Round(NewOrigin, 0) / 10.0f * _HorizontalUnitPerDiv_S; //This will avoid too many decimals


                // Same clamp as in TimebaseChange, controlled by the limit flags.
                if (NewOrigin < -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Right)
                {
                    NewOrigin = -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S;
                }
                else if (NewOrigin > NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Left)
                {
                    NewOrigin = NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S;
                }

                // Only a real change raises the event and requests a reset, so motion within one
                // step does nothing.
                if (NewOrigin != _HorizontalOriginMarkerShift_S)
                {
                    _HorizontalOriginMarkerShift_S = NewOrigin;
                    HorizontalReferenceShiftedEventArgs e1 = new HorizontalReferenceShiftedEventArgs();
                    e1.NewShift_s = _HorizontalOriginMarkerShift_S;
                    if (onHorizontalOrigShifted != null)
                    {
                        onHorizontalOrigShifted(this, e1);
                    }
                    _ListResetRequired = true;
                    Invalidate();
                }
            }
            else if (_VerticalOriginMarkerMoving)
            {
                if (_MovingChannel == 0)
                {
                    // Dragging up lowers the shift, which moves the zero marker and trace up with
                    // the mouse. The result is rounded to tenths of a division and clamped by the
                    // vertical limit flags.
                    double NewOrigin = _VerticalOriginMarkerStart - ((_VerticalOriginMarkerMovingStart - e.Y) * (NumVerticalGrids * _VerticalUnitPerDiv_A) / ActualGraphArea.Height);
                    NewOrigin = NewOrigin * 10.0f / _VerticalUnitPerDiv_A;
                    NewOrigin = Math.Round(NewOrigin, 0) / 10.0f * _VerticalUnitPerDiv_A; //This will avoid too many decimals

                    if (NewOrigin < -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A && LimitVerticalOrigin_Bottom)
                    {
                        NewOrigin = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A;
                    }
                    else if (NewOrigin > NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A && LimitVerticalOrigin_Top)
                    {
                        NewOrigin = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_A;
                    }

                    if (NewOrigin != _VerticalOriginMarkerShift_A)
                    {
                        _VerticalOriginMarkerShift_A = NewOrigin;
                        VerticalReferenceShiftedEventArgs e2 = new VerticalReferenceShiftedEventArgs();
                        e2.NewShift_A = _VerticalOriginMarkerShift_A;
                        if (onVerticalOrigShifted != null)
                        {
                            onVerticalOrigShifted(this, e2);
                        }
                        _ListResetRequired = true;
                        Invalidate();
                    }
                }
                else if (_MovingChannel == 1)
                {
                    // Pin 0 uses the pin scale for both the pixel conversion and the rounding; the
                    // limit flags apply in the same way.
                    double NewOrigin = _VerticalOriginMarkerStart - ((_VerticalOriginMarkerMovingStart - e.Y) * (NumVerticalGrids * _VerticalUnitPerDiv_Pinx_V) / ActualGraphArea.Height);
                    NewOrigin = NewOrigin * 10.0f / _VerticalUnitPerDiv_Pinx_V;
                    NewOrigin = Math.Round(NewOrigin, 0) / 10.0f * _VerticalUnitPerDiv_Pinx_V; //This will avoid too many decimals

                    if (NewOrigin < -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V && LimitVerticalOrigin_Bottom)
                    {
                        NewOrigin = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V;
                    }
                    else if (NewOrigin > NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V && LimitVerticalOrigin_Top)
                    {
                        NewOrigin = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V;
                    }

                    if (NewOrigin != _VerticalPin0MarkerShift_V)
                    {
                        _VerticalPin0MarkerShift_V = NewOrigin;
                        VerticalReferenceShiftedEventArgs e2 = new VerticalReferenceShiftedEventArgs();
                        e2.NewShift_A = _VerticalOriginMarkerShift_A;
                        if (onVerticalOrigShifted != null)
                        {
                            onVerticalOrigShifted(this, e2);
                        }
                        _ListResetRequired = true;
                        Invalidate();
                    }
                }
                else if (_MovingChannel == 2)
                {
                    // Pin 1 counterpart, writing _VerticalPin1MarkerShift_V.
                    double NewOrigin = _VerticalOriginMarkerStart - ((_VerticalOriginMarkerMovingStart - e.Y) * (NumVerticalGrids * _VerticalUnitPerDiv_Pinx_V) / ActualGraphArea.Height);
                    NewOrigin = NewOrigin * 10.0f / _VerticalUnitPerDiv_Pinx_V;
                    NewOrigin = Math.Round(NewOrigin, 0) / 10.0f * _VerticalUnitPerDiv_Pinx_V; //This will avoid too many decimals

                    if (NewOrigin < -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V && LimitVerticalOrigin_Bottom)
                    {
                        NewOrigin = -NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V;
                    }
                    else if (NewOrigin > NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V && LimitVerticalOrigin_Top)
                    {
                        NewOrigin = NumVerticalGrids / 2.0f * _VerticalUnitPerDiv_Pinx_V;
                    }

                    if (NewOrigin != _VerticalPin1MarkerShift_V)
                    {
                        _VerticalPin1MarkerShift_V = NewOrigin;
                        VerticalReferenceShiftedEventArgs e2 = new VerticalReferenceShiftedEventArgs();
                        e2.NewShift_A = _VerticalOriginMarkerShift_A;
                        if (onVerticalOrigShifted != null)
                        {
                            onVerticalOrigShifted(this, e2);
                        }
                        _ListResetRequired = true;
                        Invalidate();
                    }
                }
            }
            else if (_VerticalRefMarkerMoving)
            {
                // Dragging up raises the level. It is rounded to tenths of a division at the
                // current scale, for example 0.1 mA steps at 1 mA/div, and is not clamped.
                double NewRef = _VerticalRefMarkerStart + ((_VerticalRefMarkerMovingStart - e.Y) * (NumVerticalGrids * _VerticalUnitPerDiv_A) / ActualGraphArea.Height);
                NewRef = NewRef * 10.0f / _VerticalUnitPerDiv_A;
                NewRef = Math.Round(NewRef, 0) / 10.0f * _VerticalUnitPerDiv_A; //This will avoid too many decimals

                if (NewRef != _VerticalRefMarker_A)
                {
                    _VerticalRefMarker_A = NewRef;
                    VerticalReferenceShiftedEventArgs e3 = new VerticalReferenceShiftedEventArgs();
                    e3.NewShift_A = _VerticalRefMarker_A;
                    if (onVerticalRefShifted != null)
                    {
                        onVerticalRefShifted(this, e3);
                    }
                    // The reset flag is set here too, so the next data call clears the lists.
                    _ListResetRequired = true;
                    Invalidate();
                }
            }
            else
            {
                //Check if mouse position is high over the markers, if so, draw another cursor
                bool IsHighOverMarker = false;
                // Hover checks use the same hit boxes and priority as OnMouseDown. The order is:
                // time marker or the area below the graph; the selected channel's triangle or the
                // left margin; other visible channels; the trigger marker or the right margin; and
                // finally the checkboxes.
                float ActualMarkerAxisCenter = GetHorizontalOriginMarkerCenter(ActualGraphArea);
                if (e.X >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.X <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.Y >= ActualGraphArea.Y && e.Y <= ActualGraphArea.Y + OriginMarkerHeight)
                {
                    Cursor = Cursors.SizeWE;
                    IsHighOverMarker = true;
                }
                else if (e.Y > ActualGraphArea.Y + ActualGraphArea.Height)
                {
                    Cursor = Cursors.SizeWE;
                    IsHighOverMarker = true;
                }
                if (_SelectedChannel == 0 && _PlotCurrent)
                {
                    ActualMarkerAxisCenter = GetVerticalOriginMarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                }
                else if (_SelectedChannel == 1 && _PlotPin0)
                {
                    ActualMarkerAxisCenter = GetVerticalPin0MarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                }
                else if (_SelectedChannel == 2 && _PlotPin1)
                {
                    ActualMarkerAxisCenter = GetVerticalPin1MarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        Cursor = Cursors.SizeNS;
                        IsHighOverMarker = true;
                    }
                }
                // Other channels' triangles are checked only if nothing matched yet.
                if(!IsHighOverMarker)
                {
                    if (_PlotCurrent)
                    {
                        ActualMarkerAxisCenter = GetVerticalOriginMarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                    }
                    if (_PlotPin0)
                    {
                        ActualMarkerAxisCenter = GetVerticalPin0MarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                    }
                    if (_PlotPin1)
                    {
                        ActualMarkerAxisCenter = GetVerticalPin1MarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            Cursor = Cursors.SizeNS;
                            IsHighOverMarker = true;
                        }
                    }
                }

                ActualMarkerAxisCenter = GetVerticalRefMarkerCenter(ActualGraphArea);
                if (e.Y >= ActualMarkerAxisCenter - RefMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + RefMarkerWidth / 2.0f && e.X <= ActualGraphArea.X + ActualGraphArea.Width && e.X >= ActualGraphArea.X + ActualGraphArea.Width - RefMarkerHeight && !IsHighOverMarker)
                {
                    Cursor = Cursors.SizeNS;
                    IsHighOverMarker = true;
                }
                else if (e.X > ActualGraphArea.X + ActualGraphArea.Width && !IsHighOverMarker)
                {
                    Cursor = Cursors.SizeNS;
                    IsHighOverMarker = true;
                }


                // A temporary Graphics only measures the caption widths needed to rebuild the
                // checkbox boxes, and is disposed right after.
                Graphics g = this.CreateGraphics();


                RectangleF CheckCurrentRect = new RectangleF(ActualGraphArea.X, ActualGraphArea.Y - TopMargin / 2f + 2, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizeCurrent = g.MeasureString(CheckboxCurrentStringText, this.Font);
                RectangleF CheckPin0Rect = new RectangleF(CheckCurrentRect.X + CheckCurrentRect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin0 = g.MeasureString(CheckboxPin0StringText, this.Font);
                RectangleF CheckPin1Rect = new RectangleF(CheckPin0Rect.X + CheckPin0Rect.Width + 2 + CheckStringSizePin0.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin1 = g.MeasureString(CheckboxPin1StringText, this.Font);
                g.Dispose();

                // Checkbox hits are tested without the IsHighOverMarker guard, so the hand cursor
                // overrides any earlier match.
                if (e.Y >= CheckCurrentRect.Y && e.Y <= CheckCurrentRect.Y + CheckCurrentRect.Height && e.X >= CheckCurrentRect.X && e.X <= CheckCurrentRect.X + CheckCurrentRect.Width + CheckStringSizeCurrent.Width)
                {
                    Cursor = Cursors.Hand;
                    IsHighOverMarker = true;
                }
                else if (_Pin0ValuesReceived && e.Y >= CheckPin0Rect.Y && e.Y <= CheckPin0Rect.Y + CheckPin0Rect.Height && e.X >= CheckPin0Rect.X && e.X <= CheckPin0Rect.X + CheckPin0Rect.Width + CheckStringSizePin0.Width)
                {
                    Cursor = Cursors.Hand;
                    IsHighOverMarker = true;
                }
                else if (_Pin1ValuesReceived && e.Y >= CheckPin1Rect.Y && e.Y <= CheckPin1Rect.Y + CheckPin1Rect.Height && e.X >= CheckPin1Rect.X && e.X <= CheckPin1Rect.X + CheckPin1Rect.Width + CheckStringSizePin1.Width)
                {
                    Cursor = Cursors.Hand;
                    IsHighOverMarker = true;
                }


                // Shows the default arrow when nothing interactive lies under the pointer.
                if (!IsHighOverMarker)
                {
                    Cursor = Cursors.Default;
                }
            }

            base.OnMouseMove(e);
        }

        /// <summary>
        /// A left press chooses what the following drag moves, with the same priority as the hover
        /// cursor in OnMouseMove. Pressing another visible channel's triangle or the left margin
        /// also selects that channel. Any other press within the graph's width starts a horizontal
        /// drag, which OnMouseUp cancels if the mouse did not move.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Rectangle FullGraphArea = this.ClientRectangle;
                int FullGraphWidth = this.ClientRectangle.Width;
                int FullGraphHeight = this.ClientRectangle.Height;

                Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);

                bool IsHighOverMarker = false;
                double ActualMarkerAxisCenter = GetHorizontalOriginMarkerCenter(ActualGraphArea);
                if (e.X >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.X <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.Y >= ActualGraphArea.Y && e.Y <= ActualGraphArea.Y + OriginMarkerHeight && !IsHighOverMarker)
                {
                    IsHighOverMarker = true;
                    _HorizontalOriginMarkerMoving = true;
                    _HorizontalOriginMarkerMovingStart = e.X;
                    _HorizontalOriginMarkerStart = _HorizontalOriginMarkerShift_S;
                }
                else if (e.Y > ActualGraphArea.Y + ActualGraphArea.Height && !IsHighOverMarker)
                {
                    IsHighOverMarker = true;
                    _HorizontalOriginMarkerMoving = true;
                    _HorizontalOriginMarkerMovingStart = e.X;
                    _HorizontalOriginMarkerStart = _HorizontalOriginMarkerShift_S;
                }

                if (_SelectedChannel == 0 && _PlotCurrent)
                {
                    ActualMarkerAxisCenter = GetVerticalOriginMarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalOriginMarkerShift_A;
                        _MovingChannel = 0;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalOriginMarkerShift_A;
                        _MovingChannel = 0;
                    }
                }
                else if (_SelectedChannel == 1 && _PlotPin0)
                {
                    ActualMarkerAxisCenter = GetVerticalPin0MarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalPin0MarkerShift_V;
                        _MovingChannel = 1;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalPin0MarkerShift_V;
                        _MovingChannel = 1;
                    }
                }
                else if (_SelectedChannel == 2 && _PlotPin1)
                {
                    ActualMarkerAxisCenter = GetVerticalPin1MarkerCenter(ActualGraphArea);
                    if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalPin1MarkerShift_V;
                        _MovingChannel = 2;
                    }
                    else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                    {
                        IsHighOverMarker = true;
                        _VerticalOriginMarkerMoving = true;
                        _VerticalOriginMarkerMovingStart = e.Y;
                        _VerticalOriginMarkerStart = _VerticalPin1MarkerShift_V;
                        _MovingChannel = 2;
                    }
                }
                // Fallback when the selected channel did not match: the first visible channel, in
                // the order current, pin 0, pin 1, whose triangle or the left margin is hit
                // becomes selected and is dragged. Pin channels must have received levels.
                if (!IsHighOverMarker)
                {
                    if (_PlotCurrent)
                    {
                        ActualMarkerAxisCenter = GetVerticalOriginMarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalOriginMarkerShift_A;
                            _MovingChannel = 0;
                            _SelectedChannel = 0;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalOriginMarkerShift_A;
                            _MovingChannel = 0;
                            _SelectedChannel = 0;
                        }
                    }
                    if(_PlotPin0 && _Pin0ValuesReceived)
                    {
                        ActualMarkerAxisCenter = GetVerticalPin0MarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalPin0MarkerShift_V;
                            _MovingChannel = 1;
                            _SelectedChannel = 1;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalPin0MarkerShift_V;
                            _MovingChannel = 1;
                            _SelectedChannel = 1;
                        }
                    }
                    if (_PlotPin1 && _Pin1ValuesReceived)
                    {
                        ActualMarkerAxisCenter = GetVerticalPin1MarkerCenter(ActualGraphArea);
                        if (e.Y >= ActualMarkerAxisCenter - OriginMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + OriginMarkerWidth / 2.0f && e.X >= ActualGraphArea.X && e.X <= ActualGraphArea.X + OriginMarkerHeight && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalPin1MarkerShift_V;
                            _MovingChannel = 2;
                            _SelectedChannel = 2;
                        }
                        else if (e.X < ActualGraphArea.X && !IsHighOverMarker)
                        {
                            IsHighOverMarker = true;
                            _VerticalOriginMarkerMoving = true;
                            _VerticalOriginMarkerMovingStart = e.Y;
                            _VerticalOriginMarkerStart = _VerticalPin1MarkerShift_V;
                            _MovingChannel = 2;
                            _SelectedChannel = 2;
                        }
                    }
                }

                // Pressing the trigger marker, or anywhere right of the graph, starts a
                // trigger-level drag.
                ActualMarkerAxisCenter = GetVerticalRefMarkerCenter(ActualGraphArea);
                if (e.Y >= ActualMarkerAxisCenter - RefMarkerWidth / 2.0f && e.Y <= ActualMarkerAxisCenter + RefMarkerWidth / 2.0f && e.X <= ActualGraphArea.X + ActualGraphArea.Width && e.X >= ActualGraphArea.X + ActualGraphArea.Width - RefMarkerHeight && !IsHighOverMarker)
                {
                    IsHighOverMarker = true;
                    _VerticalRefMarkerMoving = true;
                    _VerticalRefMarkerMovingStart = e.Y;
                    _VerticalRefMarkerStart = _VerticalRefMarker_A;
                }
                else if (e.X > ActualGraphArea.X + ActualGraphArea.Width && !IsHighOverMarker)
                {
                    IsHighOverMarker = true;
                    _VerticalRefMarkerMoving = true;
                    _VerticalRefMarkerMovingStart = e.Y;
                    _VerticalRefMarkerStart = _VerticalRefMarker_A;
                }



                // Here the checkbox areas only block the horizontal drag; toggling happens on
                // mouse up.
                Graphics g = this.CreateGraphics();


                RectangleF CheckCurrentRect = new RectangleF(ActualGraphArea.X, ActualGraphArea.Y - TopMargin / 2f + 2, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizeCurrent = g.MeasureString(CheckboxCurrentStringText, this.Font);
                RectangleF CheckPin0Rect = new RectangleF(CheckCurrentRect.X + CheckCurrentRect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin0 = g.MeasureString(CheckboxPin0StringText, this.Font);
                RectangleF CheckPin1Rect = new RectangleF(CheckPin0Rect.X + CheckPin0Rect.Width + 2 + CheckStringSizePin0.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin1 = g.MeasureString(CheckboxPin1StringText, this.Font);
                g.Dispose();

                if (e.Y >= CheckCurrentRect.Y && e.Y <= CheckCurrentRect.Y + CheckCurrentRect.Height && e.X >= CheckCurrentRect.X && e.X <= CheckCurrentRect.X + CheckCurrentRect.Width + CheckStringSizeCurrent.Width)
                {
                    IsHighOverMarker = true;
                }
                else if (_Pin0ValuesReceived && e.Y >= CheckPin0Rect.Y && e.Y <= CheckPin0Rect.Y + CheckPin0Rect.Height && e.X >= CheckPin0Rect.X && e.X <= CheckPin0Rect.X + CheckPin0Rect.Width + CheckStringSizePin0.Width)
                {
                    IsHighOverMarker = true;
                }
                else if (_Pin1ValuesReceived && e.Y >= CheckPin1Rect.Y && e.Y <= CheckPin1Rect.Y + CheckPin1Rect.Height && e.X >= CheckPin1Rect.X && e.X <= CheckPin1Rect.X + CheckPin1Rect.Width + CheckStringSizePin1.Width)
                {
                    IsHighOverMarker = true;
                }


                // A press within the graph's horizontal extent, including the header area above
                // it, starts a horizontal drag.
                if (e.X > ActualGraphArea.X && e.X < ActualGraphArea.X + ActualGraphArea.Width && !IsHighOverMarker)
                {
                    IsHighOverMarker = true;
                    _HorizontalOriginMarkerMoving = true;
                    _HorizontalOriginMarkerMovingStart = e.X;
                    _HorizontalOriginMarkerStart = _HorizontalOriginMarkerShift_S;
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// A left release ends any drag and handles clicks: checkbox toggling and selection, and
        /// placing or clearing the measurement cursors.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Rectangle FullGraphArea = this.ClientRectangle;
                int FullGraphWidth = this.ClientRectangle.Width;
                int FullGraphHeight = this.ClientRectangle.Height;
                // A horizontal drag with no horizontal movement counts as a click, so its flag is
                // cleared before the cursor logic checks the drag flags.
                if (_HorizontalOriginMarkerMoving && e.X == _HorizontalOriginMarkerMovingStart)
                {
                    _HorizontalOriginMarkerMoving = false;
                }

                Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);


                Graphics g = this.CreateGraphics();



                RectangleF CheckCurrentRect = new RectangleF(ActualGraphArea.X, ActualGraphArea.Y - TopMargin / 2f + 2, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizeCurrent = g.MeasureString(CheckboxCurrentStringText, this.Font);
                RectangleF CheckPin0Rect = new RectangleF(CheckCurrentRect.X + CheckCurrentRect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin0 = g.MeasureString(CheckboxPin0StringText, this.Font);
                RectangleF CheckPin1Rect = new RectangleF(CheckPin0Rect.X + CheckPin0Rect.Width + 2 + CheckStringSizePin0.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin1 = g.MeasureString(CheckboxPin1StringText, this.Font);
                g.Dispose();

                // Clicking the box toggles visibility and selects the channel. Clicking the
                // caption selects the channel, or toggles it when it is already selected.
                if (e.Y >= CheckCurrentRect.Y && e.Y <= CheckCurrentRect.Y + CheckCurrentRect.Height && e.X >= CheckCurrentRect.X && e.X <= CheckCurrentRect.X + CheckCurrentRect.Width + CheckStringSizeCurrent.Width)
                {
                    if(e.X <= CheckCurrentRect.X +CheckCurrentRect.Width)
                    {
                        _PlotCurrent = !_PlotCurrent;
                        _SelectedChannel = 0;
                    }
                    else
                    {
                        if(_SelectedChannel == 0)
                        {
                            _PlotCurrent = !_PlotCurrent;
                        }
                        else
                        {
                            _SelectedChannel = 0;
                        }
                    }
                    Invalidate();
                }
                else if (_Pin0ValuesReceived && e.Y >= CheckPin0Rect.Y && e.Y <= CheckPin0Rect.Y + CheckPin0Rect.Height && e.X >= CheckPin0Rect.X && e.X <= CheckPin0Rect.X + CheckPin0Rect.Width + CheckStringSizePin0.Width)
                {
                    if (e.X <= CheckPin0Rect.X + CheckPin0Rect.Width)
                    {
                        _PlotPin0 = !_PlotPin0;
                        _SelectedChannel = 1;
                    }
                    else
                    {
                        if (_SelectedChannel == 1)
                        {
                            _PlotPin0 = !_PlotPin0;
                        }
                        else
                        {
                            _SelectedChannel = 1;
                        }
                    }
                    Invalidate();
                }
                else if (_Pin1ValuesReceived && e.Y >= CheckPin1Rect.Y && e.Y <= CheckPin1Rect.Y + CheckPin1Rect.Height && e.X >= CheckPin1Rect.X && e.X <= CheckPin1Rect.X + CheckPin1Rect.Width + CheckStringSizePin1.Width)
                {
                    if (e.X <= CheckPin1Rect.X + CheckPin1Rect.Width)
                    {
                        _PlotPin1 = !_PlotPin1;
                        _SelectedChannel = 2;
                    }
                    else
                    {
                        if (_SelectedChannel == 2)
                        {
                            _PlotPin1 = !_PlotPin1;
                        }
                        else
                        {
                            _SelectedChannel = 2;
                        }
                    }
                    Invalidate();
                }
                else if (_MarkerActive && !_HorizontalOriginMarkerMoving && !_VerticalOriginMarkerMoving && !_VerticalRefMarkerMoving)
                {
                    // Only a click without a drag reaches here. The first mouse-up after
                    // activation is ignored, the next two fix the cursor points with X clamped to
                    // the graph, and a further one clears both.
                    if (_MarkerNewlyActivated)
                    {
                        _MarkerNewlyActivated = false;
                    }
                    else if (!_MarkerPoint0Done)
                    {
                        _MarkerPoint0Done = true;
                        _MarkerPoint0 = new PointF(e.X, e.Y);
                        if (_MarkerPoint0.X < ActualGraphArea.X)
                        {
                            _MarkerPoint0.X = ActualGraphArea.X;
                        }
                        else if (_MarkerPoint0.X > ActualGraphArea.X + ActualGraphArea.Width)
                        {
                            _MarkerPoint0.X = ActualGraphArea.X + ActualGraphArea.Width;
                        }
                    }
                    else if (!_MarkerPoint1Done)
                    {
                        _MarkerPoint1Done = true;
                        _MarkerPoint1 = new PointF(e.X, e.Y);
                        if (_MarkerPoint1.X < ActualGraphArea.X)
                        {
                            _MarkerPoint1.X = ActualGraphArea.X;
                        }
                        else if (_MarkerPoint1.X > ActualGraphArea.X + ActualGraphArea.Width)
                        {
                            _MarkerPoint1.X = ActualGraphArea.X + ActualGraphArea.Width;
                        }
                    }
                    else
                    {
                        _MarkerPoint0Done = false;
                        _MarkerPoint1Done = false;
                        // Clearing both points returns to the single cursor that follows the
                        // mouse.
                        Invalidate();
                    }
                }
                
                

                // Every left release ends all drags.
                _HorizontalOriginMarkerMoving = false;
                _VerticalOriginMarkerMoving = false;
                _VerticalRefMarkerMoving = false;
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// The wheel action depends on the pointer position: inside the graph it zooms the timebase
        /// around the pointer; below it, it steps the time shift; left of it, the selected
        /// channel's offset; right of it, the trigger level. Each step is one tenth of the leading
        /// decade of the current value.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Rectangle FullGraphArea = this.ClientRectangle;
            int FullGraphWidth = this.ClientRectangle.Width;
            int FullGraphHeight = this.ClientRectangle.Height;

            Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);


            if (e.X >= ActualGraphArea.X && e.Y >= ActualGraphArea.Y && e.X <= ActualGraphArea.X + ActualGraphArea.Width && e.Y <= ActualGraphArea.Y + ActualGraphArea.Height)
            {
                // Finds the power of ten that brings the timebase to a value rounding to 1 or
                // more; the step is a tenth of that decade. Examples: 0.2 s gives steps of 0.01 s,
                // 0.04 s gives steps of 0.001 s, and 1 s or more gives steps of 0.1 s. Adding 1e-8
                // before rounding makes a value of exactly one half round up.
                double TimebaseFactor = 1;
                double Timebase = _HorizontalUnitPerDiv_S;
                for (; Math.Round(Timebase + 0.00000001, 0) < 1; Timebase *= 10)
                {
                    TimebaseFactor *= 10;
                }

                double Increment = 1 / TimebaseFactor / 10; //If current timebase is below 1

                double OldTimebase = _HorizontalUnitPerDiv_S;
                // A negative delta, from rotating the wheel toward the user, enlarges the timebase
                // and so zooms out; RevertZoomingDirection swaps this.
                if (e.Delta * (RevertZoomingDirection ? -1 : 1) < 0)
                {
                    TimebaseChange(_HorizontalUnitPerDiv_S + Increment);
                }
                else
                {
                    TimebaseChange(_HorizontalUnitPerDiv_S - Increment);
                }
                // Moves the window so the time under the pointer stays there. The time at d pixels
                // right of centre is shift + timebase * grids * d / width. Example: at 500 px,
                // with the pointer 100 px right of centre, going from 0.2 to 0.21 s/div changes
                // the shift by -0.02 s, keeping that pixel at shift + 0.4 s.
                _HorizontalOriginMarkerShift_S += (OldTimebase - _HorizontalUnitPerDiv_S) * (e.X - (ActualGraphArea.X) - ActualGraphArea.Width / 2f) / (ActualGraphArea.Width) * NumHorizontalGrids;
                // Clamps again, because the shift moved after TimebaseChange applied its own
                // clamp.
                if (_HorizontalOriginMarkerShift_S < -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Right)
                {
                    _HorizontalOriginMarkerShift_S = -NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S;
                }
                else if (_HorizontalOriginMarkerShift_S > NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S && LimitHorizontalOrigin_Left)
                {
                    _HorizontalOriginMarkerShift_S = NumHorizontalGrids / 2.0f * _HorizontalUnitPerDiv_S;
                }

            }
            else if (e.Y > ActualGraphArea.Y + ActualGraphArea.Height)
            {
                // Time shift step: a tenth of the shift's leading decade, with a floor of 1 µs
                // that also applies when the shift is 0. Example: a 0.35 s shift steps by 0.01 s.
                double HorizontalShiftFactor = 1;
                double HorizontalShift = _HorizontalOriginMarkerShift_S;
                for (; Math.Abs(Math.Round(HorizontalShift + 0.00000001, 0)) < 1 && HorizontalShift != 0; HorizontalShift *= 10)
                {
                    HorizontalShiftFactor *= 10;
                }

                double HorizontalIncrement = 1 / HorizontalShiftFactor / 10; //If current shift is below 1
                if (HorizontalShift == 0 || HorizontalIncrement < 1e-6)
                {
                    HorizontalIncrement = 1e-6;
                }
                if (e.Delta * (RevertZoomingDirection ? -1 : 1) < 0)
                {
                    _HorizontalOriginMarkerShift_S += HorizontalIncrement;
                }
                else
                {
                    _HorizontalOriginMarkerShift_S -= HorizontalIncrement;
                }
                HorizontalReferenceShiftedEventArgs e1 = new HorizontalReferenceShiftedEventArgs();
                e1.NewShift_s = _HorizontalOriginMarkerShift_S;
                if (onHorizontalOrigShifted != null)
                {
                    onHorizontalOrigShifted(this, e1);
                }
                _ListResetRequired = true;
                Invalidate();
            }
            else if (e.X < ActualGraphArea.X)
            {
                // Offset of the selected channel. A negative delta raises the shift, which moves
                // the trace down; current steps have a floor of 100 nA.
                if (_SelectedChannel == 0)
                {
                    double ShiftFactor = 1;
                    double Shift = _VerticalOriginMarkerShift_A;
                    for (; Math.Round(Math.Abs(Shift) + 0.00000001, 0) < 1 && Shift != 0; Shift *= 10)
                    {
                        ShiftFactor *= 10;
                    }

                    double ShiftIncrement = 1 / ShiftFactor / 10; //If current Shift is below 1
                    if (Shift == 0 || ShiftIncrement < 100e-9)
                    {
                        ShiftIncrement = 100e-9;
                    }
                    if (e.Delta * (RevertZoomingDirection ? -1 : 1) < 0)
                    {
                        _VerticalOriginMarkerShift_A += ShiftIncrement;
                    }
                    else
                    {
                        _VerticalOriginMarkerShift_A -= ShiftIncrement;
                    }
                    VerticalReferenceShiftedEventArgs e1 = new VerticalReferenceShiftedEventArgs();
                    e1.NewShift_A = _VerticalOriginMarkerShift_A;
                    if (onVerticalOrigShifted != null)
                    {
                        onVerticalOrigShifted(this, e1);
                    }
                    _ListResetRequired = true;
                }
                else if (_SelectedChannel == 1)
                {
                    double ShiftFactor = 1;
                    double Shift = _VerticalPin0MarkerShift_V;
                    for (; Math.Round(Math.Abs(Shift) + 0.00000001, 0) < 1 && Shift != 0; Shift *= 10)
                    {
                        ShiftFactor *= 10;
                    }

                    double ShiftIncrement = 1 / ShiftFactor / 10; //If current Shift is below 1
                    // Pin offsets step by at least 0.001 in level units.
                    if (Shift == 0 || ShiftIncrement < 1e-3)
                    {
                        ShiftIncrement = 1e-3;
                    }
                    if (e.Delta * (RevertZoomingDirection ? -1 : 1) < 0)
                    {
                        _VerticalPin0MarkerShift_V += ShiftIncrement;
                    }
                    else
                    {
                        _VerticalPin0MarkerShift_V -= ShiftIncrement;
                    }
                    VerticalReferenceShiftedEventArgs e1 = new VerticalReferenceShiftedEventArgs();
                    e1.NewShift_A = _VerticalOriginMarkerShift_A;
                    if (onVerticalOrigShifted != null)
                    {
                        onVerticalOrigShifted(this, e1);
                    }
                    _ListResetRequired = true;
                }
                else if (_SelectedChannel == 2)
                {
                    double ShiftFactor = 1;
                    double Shift = _VerticalPin1MarkerShift_V;
                    for (; Math.Round(Math.Abs(Shift) + 0.00000001, 0) < 1 && Shift != 0; Shift *= 10)
                    {
                        ShiftFactor *= 10;
                    }

                    double ShiftIncrement = 1 / ShiftFactor / 10; //If current Shift is below 1
                    if (Shift == 0 || ShiftIncrement < 1e-3)
                    {
                        ShiftIncrement = 1e-3;
                    }
                    if (e.Delta * (RevertZoomingDirection ? -1 : 1) < 0)
                    {
                        _VerticalPin1MarkerShift_V += ShiftIncrement;
                    }
                    else
                    {
                        _VerticalPin1MarkerShift_V -= ShiftIncrement;
                    }
                    VerticalReferenceShiftedEventArgs e1 = new VerticalReferenceShiftedEventArgs();
                    e1.NewShift_A = _VerticalOriginMarkerShift_A;
                    if (onVerticalOrigShifted != null)
                    {
                        onVerticalOrigShifted(this, e1);
                    }
                    _ListResetRequired = true;
                }
                // One repaint for whichever channel changed; the reset flag set above makes the
                // next data call rebuild the lists.
                Invalidate();
            }
            else if (e.X > ActualGraphArea.X + ActualGraphArea.Width)
            {
                // Trigger level step: a tenth of its leading decade, with a floor of 100 nA. The
                // sign test is reversed here, so a positive delta, from rotating the wheel away
                // from the user, raises the level.
                double VerticalRefFactor = 1;
                double VerticalRef = _VerticalRefMarker_A;
                for (; Math.Abs(Math.Round(VerticalRef + 0.00000001, 0)) < 1 && VerticalRef != 0; VerticalRef *= 10)
                {
                    VerticalRefFactor *= 10;
                }

                double VerticalRefIncrement = 1 / VerticalRefFactor / 10; //If current level is below 1

                if (VerticalRef == 0 || VerticalRefIncrement < 100e-9)
                {
                    VerticalRefIncrement = 100e-9;
                }

                if (e.Delta * (RevertZoomingDirection ? 1 : -1) < 0)
                {
                    _VerticalRefMarker_A += VerticalRefIncrement;
                }
                else
                {
                    _VerticalRefMarker_A -= VerticalRefIncrement;
                }
                VerticalReferenceShiftedEventArgs e1 = new VerticalReferenceShiftedEventArgs();
                e1.NewShift_A = _VerticalRefMarker_A;
                if (onVerticalRefShifted != null)
                {
                    onVerticalRefShifted(this, e1);
                }
                _ListResetRequired = true;
                Invalidate();
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// A left double-click on the graph toggles measurement mode. Double-clicks on the
        /// checkboxes are left to the mouse-up handling.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            Rectangle FullGraphArea = this.ClientRectangle;
            int FullGraphWidth = this.ClientRectangle.Width;
            int FullGraphHeight = this.ClientRectangle.Height;

            Rectangle ActualGraphArea = new Rectangle(FullGraphArea.X + LeftMargin, FullGraphArea.Y + TopMargin, FullGraphWidth - LeftMargin - RightMargin, FullGraphHeight - TopMargin - BottomMargin);

            if (e.Button == MouseButtons.Left)
            {
                Graphics g = this.CreateGraphics();

                RectangleF CheckCurrentRect = new RectangleF(ActualGraphArea.X, ActualGraphArea.Y - TopMargin / 2f + 2, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizeCurrent = g.MeasureString(CheckboxCurrentStringText, this.Font);
                RectangleF CheckPin0Rect = new RectangleF(CheckCurrentRect.X + CheckCurrentRect.Width + 2 + CheckStringSizeCurrent.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin0 = g.MeasureString(CheckboxPin0StringText, this.Font);
                RectangleF CheckPin1Rect = new RectangleF(CheckPin0Rect.X + CheckPin0Rect.Width + 2 + CheckStringSizePin0.Width + 5, ActualGraphArea.Y - TopMargin / 2f, TopMargin / 2f - 4, TopMargin / 2f - 4);
                SizeF CheckStringSizePin1 = g.MeasureString(CheckboxPin1StringText, this.Font);
                g.Dispose();

                if (e.Y >= CheckCurrentRect.Y && e.Y <= CheckCurrentRect.Y + CheckCurrentRect.Height && e.X >= CheckCurrentRect.X && e.X <= CheckCurrentRect.X + CheckCurrentRect.Width + CheckStringSizeCurrent.Width)
                {
                    
                }
                else if (_Pin0ValuesReceived && e.Y >= CheckPin0Rect.Y && e.Y <= CheckPin0Rect.Y + CheckPin0Rect.Height && e.X >= CheckPin0Rect.X && e.X <= CheckPin0Rect.X + CheckPin0Rect.Width + CheckStringSizePin0.Width)
                {
                    
                }
                else if (_Pin1ValuesReceived && e.Y >= CheckPin1Rect.Y && e.Y <= CheckPin1Rect.Y + CheckPin1Rect.Height && e.X >= CheckPin1Rect.X && e.X <= CheckPin1Rect.X + CheckPin1Rect.Width + CheckStringSizePin1.Width)
                {
                    
                }
                else
                {
                    if (!_MarkerActive)
                    {
                        // Activation clears any old cursor points and flags the next mouse-up to
                        // be ignored, since in WinForms that mouse-up still belongs to this
                        // double-click.
                        _MarkerActive = true;
                        _MarkerNewlyActivated = true;

                        _MarkerPoint0Done = false;
                        _MarkerPoint1Done = false;
                    }
                    else
                    {
                        // Deactivation repaints to remove the cursor lines and readouts.
                        _MarkerActive = false;
                        Invalidate();
                    }
                }
                
            }
            

            base.OnMouseDoubleClick(e);
        }
    }
}
