/*
 * Shows a rotary knob on the left 37% of the control's width and, to its right, a caption above a
 * seven-segment readout. The only value state is _KnobPercentValue (0 to 100). CurValue maps it
 * linearly onto MinValue..MaxValue, and OnPaint maps it onto an angle between StartAngleDeg and
 * EndAngleDeg. Mouse drags (OnMouseDown starts, OnMouseMove updates, OnMouseUp ends) and wheel
 * steps over the knob change the percent, raise KnobPercentValueChanged and invalidate. OnPaint,
 * GetRotaryKnobRect and every mouse handler each recompute the same knob layout from
 * ClientRectangle, so a change to that layout must be made in all of them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.Linq;

namespace SP49DevBoardGUI.CustomControls
{
    /// <summary>
    /// Draws itself entirely in OnPaint and reads input through the overridden mouse handlers; no
    /// child controls are used.
    /// </summary>
    class VoltageControl : Control
    {
        private double _KnobPercentValue = 0.0; // values between 0 and 100
        private double _MinValue = 0.0;
        /// <summary>
        /// Drag state: true only between a press inside the knob square and the next mouse-up.
        /// </summary>
        private bool _KnobRotating = false;
        /// <summary>
        /// Anchor point of the current drag; OnMouseMove moves it whenever the pointer crosses into
        /// another quadrant of the knob.
        /// </summary>
        private PointF _KnobRotationStartPoint;
        /// <summary>
        /// Percent value at the anchor; drag offsets are added to this value, not to the live
        /// value.
        /// </summary>
        private double _KnobRotationStartPercentValue;
        /// <summary>
        /// Backing delegate for the custom event accessors; it is null while nobody is subscribed,
        /// which is why every raise site checks it first.
        /// </summary>
        private EventHandler<KnobPercentValueChangedEventArgs> onKnobPercentValueChanged;

        #region public parameters


        /// <summary>
        /// The control owns this pen; the setter below disposes the old one before creating the
        /// replacement.
        /// </summary>
        Pen _BorderPen = new Pen(Color.DarkSlateGray);
        public Color BorderPenColor
        {
            get { return _BorderPen.Color; }
            set { _BorderPen.Dispose(); _BorderPen = new Pen(value); Invalidate(); }
        }

        /// <summary>
        /// Diameter in pixels of each rounded border corner; the setter does not invalidate, so a
        /// change shows only at the next repaint.
        /// </summary>
        private int _CurveNumPixels = 10;
        public int CurveNumPixels
        {
            get { return _CurveNumPixels; }
            set { _CurveNumPixels = value; }
        }
        
        
        public Brush TitleBrush = Brushes.Black;
        public Brush SevenSegmentBackBrush = Brushes.Black;
        public Brush ActiveDigitSegmentBrush = Brushes.Red;
        /// <summary>
        /// Alpha 50 of 255 gives a faint red, so unlit segments and an unlit decimal point stay
        /// slightly visible.
        /// </summary>
        public Brush InactiveDigitSegmentBrush = new SolidBrush(Color.FromArgb(50, 255, 0, 0));

        public double KnobPercentValue 
        { 
            get 
            { 
                return _KnobPercentValue; 
            } 
            set 
            { 
                // Stored as given and no event is raised; only the CurValue setter and the mouse
                // handlers clamp to 0..100.
                _KnobPercentValue = value; 
                Invalidate();
            } 
        }

        /// <summary>
        /// Knob bitmap angle in degrees at 0 percent; with the defaults the sweep is 340 - 20 = 320
        /// degrees.
        /// </summary>
        private double _StartAngleDeg = 20;
        public double StartAngleDeg 
        { 
            get 
            { 
                return _StartAngleDeg; 
            } 
            set
            {
                _StartAngleDeg = value;
            }
        }

        private double _EndAngleDeg = 340;
        public double EndAngleDeg 
        { 
            get 
            {
                return _EndAngleDeg;
            } 
            set
            {
                _EndAngleDeg = value;
            }
        }

        public double MinValue
        {
            get
            {
                return _MinValue;
            }
            set
            {
                _MinValue = value;
                Invalidate();
            }
        }

        private double _MaxValue = 5.0;
        public double MaxValue
        {
            get
            {
                return _MaxValue;
            }
            set
            {
                _MaxValue = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Count of fractional digits shown; the readout draws NumDigits + 1 cells, and the first
        /// cell holds the units digit with the decimal point.
        /// </summary>
        private int _NumDigits = 3;
        public int NumDigits 
        { 
            get 
            { 
                return _NumDigits; 
            } 
            set 
            { 
                _NumDigits = value; 
                Invalidate();
            } 
        }
        public double CurValue
        {
            get 
            {
                // Example: MinValue 0, MaxValue 5 and 40 percent give 0 + 5 * 0.40 = 2.0.
                return (_MinValue + (_MaxValue - _MinValue) * (_KnobPercentValue / 100.0));
            }
            set 
            {
                // Inverse mapping, clamped to 0..100: with the range 0..5, setting 6 gives 120,
                // which is stored as 100.
                double NewValue = (value - _MinValue) / (_MaxValue - _MinValue) * 100.0;
                if (NewValue < 0.0)
                {
                    NewValue = 0.0;
                }
                else if (NewValue > 100.0)
                {
                    NewValue = 100.0;
                }
                // Repaints only on a real change, so the wheel handler can assign freely without
                // extra repaints.
                if (NewValue != _KnobPercentValue)
                {
                    _KnobPercentValue = NewValue;
                    Invalidate();
                }
                
            }
        }

        /// <summary>
        /// Wheel step in value units (not percent) used when Ctrl is not held.
        /// </summary>
        private double _BigChange = 0.05;
        public double BigChange
        {
            get
            {
                return _BigChange;
            }
            set
            {
                _BigChange = value;
            }
        }

        /// <summary>
        /// Wheel step in value units used when exactly Ctrl is held.
        /// </summary>
        private double _SmallChange = 0.005;
        public double SmallChange
        {
            get
            {
                return _SmallChange;
            }
            set
            {
                _SmallChange = value;
            }
        }
        #endregion

        #region constructor

        public VoltageControl()
        {
            // Every paint redraws the border, the knob and all digits, so double buffering keeps
            // the redraw from flickering.
            DoubleBuffered = true;
        }
        #endregion

        #region public events
        /// <summary>
        /// Raised only by mouse drags and wheel steps; assigning KnobPercentValue or CurValue in
        /// code never raises it.
        /// </summary>
        public event EventHandler<KnobPercentValueChangedEventArgs> KnobPercentValueChanged
        {
            add { onKnobPercentValueChanged += value; }
            remove { onKnobPercentValueChanged -= value; }
        }
        #endregion

        #region category: override rendering

        /// <summary>
        /// Overriden OnPaint handler to draw the border, the rotary knob and the seven segment readout.
        /// </summary>
        /// <param name="e">System.Windows.Forms.PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle TotalArea = this.ClientRectangle;
            Graphics g = e.Graphics;

            // Same split as in the mouse handlers: with a width of 200 the knob gets Round(74.0) =
            // 74 px and the readout the remaining 126 px.
            Rectangle KnobArea = new Rectangle(TotalArea.X, TotalArea.Y, (int)Math.Round(TotalArea.Width * 0.37), TotalArea.Height);
            Rectangle ReadoutArea = new Rectangle(TotalArea.X + KnobArea.Width, TotalArea.Y, TotalArea.Width - KnobArea.Width, TotalArea.Height);

            // Insets every border line by one pixel so the outline stays inside the client
            // rectangle.
            int LineWidth = 1;

            // Rounded corners only when each side is at least three corner diameters long, e.g. at
            // least 30 x 30 px for the default of 10; smaller controls get a plain rectangle.
            if ((TotalArea.Width >= 3 * CurveNumPixels) && (TotalArea.Height >= 3 * CurveNumPixels))
            {
                Rectangle ArcPartArea = new Rectangle();
                ArcPartArea.X = TotalArea.X + LineWidth;
                ArcPartArea.Y = TotalArea.Y + LineWidth;
                ArcPartArea.Width = CurveNumPixels;
                ArcPartArea.Height = CurveNumPixels;
                // GDI+ arc angles run clockwise from the positive x-axis, so 180 to 270 is the
                // top-left corner; the edge lines start CurveNumPixels / 2 (integer division) in
                // from each corner to meet the arcs.
                g.DrawArc(_BorderPen, ArcPartArea, 180, 90);

                ArcPartArea.X = TotalArea.X + TotalArea.Width - CurveNumPixels - LineWidth;
                ArcPartArea.Y = TotalArea.Y + LineWidth;
                ArcPartArea.Width = CurveNumPixels;
                ArcPartArea.Height = CurveNumPixels;
                // 270 to 360: top-right corner.
                g.DrawArc(_BorderPen, ArcPartArea, 270, 90);

                g.DrawLine(_BorderPen,
                    TotalArea.X + CurveNumPixels / 2 + LineWidth,
                    TotalArea.Y + LineWidth,
                    TotalArea.X + TotalArea.Width - CurveNumPixels / 2 - LineWidth,
                    TotalArea.Y + LineWidth);

                ArcPartArea.X = TotalArea.X + LineWidth;
                ArcPartArea.Y = TotalArea.Y + TotalArea.Height - CurveNumPixels - LineWidth;
                ArcPartArea.Width = CurveNumPixels;
                ArcPartArea.Height = CurveNumPixels;
                // 90 to 180: bottom-left corner, followed by the left edge between the two left
                // arcs.
                g.DrawArc(_BorderPen, ArcPartArea, 90, 90);
                g.DrawLine(_BorderPen,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + LineWidth + CurveNumPixels / 2,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth - CurveNumPixels / 2);

                ArcPartArea.X = TotalArea.X + TotalArea.Width - CurveNumPixels - LineWidth;
                ArcPartArea.Y = TotalArea.Y + TotalArea.Height - CurveNumPixels - LineWidth;
                ArcPartArea.Width = CurveNumPixels;
                ArcPartArea.Height = CurveNumPixels;
                // 0 to 90: bottom-right corner, followed by the bottom edge and then the right
                // edge.
                g.DrawArc(_BorderPen, ArcPartArea, 0, 90);
                g.DrawLine(_BorderPen,
                    TotalArea.X + CurveNumPixels / 2 + LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth,
                    TotalArea.X + TotalArea.Width - LineWidth - CurveNumPixels / 2,
                    TotalArea.Y + TotalArea.Height - LineWidth);

                g.DrawLine(_BorderPen,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + LineWidth + CurveNumPixels / 2,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth - CurveNumPixels / 2);
            }
            else
            {
                g.DrawLine(_BorderPen,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + LineWidth,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + LineWidth);

                g.DrawLine(_BorderPen,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + LineWidth,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth);

                g.DrawLine(_BorderPen,
                    TotalArea.X + LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth);

                g.DrawLine(_BorderPen,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + LineWidth,
                    TotalArea.X + TotalArea.Width - LineWidth,
                    TotalArea.Y + TotalArea.Height - LineWidth);
            }

            RectangleF RotaryKnobRect = GetRotaryKnobRect(KnobArea);
            // Example with the default angles: 50 percent gives 20 + 320 * 50 / 100 = 180 degrees.
            double AngleDeg = StartAngleDeg + (EndAngleDeg - StartAngleDeg) * KnobPercentValue / 100.0;

            // A rotated copy of the knob bitmap is made on every paint; clipping is allowed, so
            // the image keeps its size. The resource gives a new bitmap on each read, so both are
            // disposed once drawn.
            using (Bitmap KnobImage = CustomControls.ControlResources.RotaryKnob)
            using (Bitmap RotatedKnobImage = RotateImage(KnobImage, (float)AngleDeg, false, true, Color.Transparent))
            {
                g.DrawImage(RotatedKnobImage, RotaryKnobRect);
            }


            float ReadoutCaptionLeftOffset = 5;
            float ReadoutCaptionTopOffset = 5;
            PointF SevenSegmentDigitsLocation = new PointF();
            SevenSegmentDigitsLocation.X = ReadoutArea.X + ReadoutCaptionLeftOffset;
            SevenSegmentDigitsLocation.Y = ReadoutArea.Y + ReadoutCaptionTopOffset;
            // The caption is measured so the digit block can start 1.2 caption heights below the
            // caption's top.
            SizeF CaptionSizeF = g.MeasureString(this.Text, this.Font);
            g.DrawString(this.Text, this.Font, TitleBrush, SevenSegmentDigitsLocation);
            
            float SevenSegTopOffset = 5;

            RectangleF SevenSegBackgroundRect = new RectangleF();
            SevenSegBackgroundRect.X = ReadoutArea.X;
            SevenSegBackgroundRect.Y = SevenSegmentDigitsLocation.Y + (float)(CaptionSizeF.Height * 1.2);
            // The same 5 px margin trims the block's width on the right and its height at the
            // bottom.
            SevenSegBackgroundRect.Width = ReadoutArea.Width - SevenSegTopOffset;
            SevenSegBackgroundRect.Height = ReadoutArea.Height - SevenSegBackgroundRect.Y - SevenSegTopOffset;

            g.FillRectangle(SevenSegmentBackBrush, SevenSegBackgroundRect);

            // Each cell is as wide as the block height / 1.5 unless NumDigits + 1 cells would
            // overflow. Example: a 100 x 60 block with 3 digits tries 40, and 4 * 40 = 160 > 100,
            // so each cell is 25 wide. In a 200-wide block the cells stay 40 and are centred with
            // (200 - 160) / 2 = 20 px on each side.
            float SegmentLength = (float)(SevenSegBackgroundRect.Height / 1.5);
            if ((SegmentLength * (NumDigits + 1)) > SevenSegBackgroundRect.Width)
            {
                SegmentLength = SevenSegBackgroundRect.Width / (NumDigits + 1);
            }
            float SevenSegLeftOffset = (float)((SevenSegBackgroundRect.Width - (NumDigits + 1) * SegmentLength) / 2.0);

            // Rounded to the displayed precision first, so the digits below match the value that
            // the wheel handler compares against.
            double Value = Math.Round(MinValue + (MaxValue - MinValue) * KnobPercentValue / 100.0, NumDigits);

            for (int i = 0; i <= NumDigits; i++)
            {
                RectangleF DestRect = new RectangleF();

                DestRect.X = SevenSegBackgroundRect.X + SevenSegLeftOffset + i * SegmentLength;
                DestRect.Y = SevenSegBackgroundRect.Y;
                DestRect.Width = SegmentLength;
                DestRect.Height = SevenSegBackgroundRect.Height;
                if (i == 0)
                {
                    // Only the ones digit of the integer part is shown; 12.345 shows 2 here.
                    int DigitToDraw = (int)Value % 10;
                    DrawSevSegDigit(g, DestRect, DigitToDraw, true);
                }
                else
                {
                    // Fractional digit i is the integer part of Value * 10^i, modulo 10. The tiny
                    // addend lifts products such as 22.9999999 up to 23 before truncation.
                    // Example: 2.345 with i = 2 gives 234.5, then 234, then 4.
                    int DigitToDraw = (int)(Value * Math.Pow(10, i) + 0.000000001) % 10;
                    DrawSevSegDigit(g, DestRect, DigitToDraw, false);
                }

                
            }


            return;
        }


        /// <summary>
        /// Draws one digit cell: seven hexagonal segments, each filled with the active or inactive
        /// brush, then the decimal point. Every size scales with the cell height; a height of 60
        /// gives a 3 px margin (LeftOffset) and 6 px segment thickness (SegmentSize). A digit
        /// outside 0..9 lights no segment, and the decimal point lights only when DrawDecimalPoint
        /// is set.
        /// </summary>
        private void DrawSevSegDigit(Graphics g, RectangleF DestRectangle, int DigitToDraw, bool DrawDecimalPoint)
        {
            
            float LeftOffset = DestRectangle.Height * 0.05f;
            float SegmentSize = DestRectangle.Height * 0.1f;

            // Segment ends are moved by SlantLen / 2 / sqrt(2), about 0.71 px, in each axis so
            // neighbouring segments leave a small gap at the corners.
            float SlantLen = 2f; // XDiff of each segment end  
            //            \    (X,Y)
            //             \----
            float SpaceToDecPoint = 5f;

            // One six-point array is reused for every segment. For the horizontal segments, points
            // 0 and 3 are the pointed ends on the centre line, 1 and 2 lie on the upper edge and 4
            // and 5 on the lower edge. SpaceToDecPoint keeps 5 px free on the right of each cell
            // for the decimal point.
            PointF[] Shape = new PointF[6];

            #region 1 - Top horizontal
            Shape[0].X = DestRectangle.X + LeftOffset + SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[0].Y = DestRectangle.Y + LeftOffset + SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y - SegmentSize / 2;

            Shape[2].X = DestRectangle.X + DestRectangle.Width - LeftOffset - SpaceToDecPoint - SegmentSize / 2 - SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[2].Y = Shape[1].Y;

            Shape[3].X = Shape[2].X + SegmentSize / 2;
            Shape[3].Y = Shape[0].Y;

            Shape[4].X = Shape[2].X;
            Shape[4].Y = Shape[3].Y + SegmentSize / 2;

            Shape[5].X = Shape[1].X;
            Shape[5].Y = Shape[4].Y;


            // The digit lists follow the usual seven-segment pattern; for example 1 lights only
            // the two right-hand verticals and 8 lights all seven.
            if ((DigitToDraw == 0) || (DigitToDraw == 2) || (DigitToDraw == 3) || (DigitToDraw == 5) || (DigitToDraw == 6) || (DigitToDraw == 7) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region 2 - Middle horizontal
            Shape[0].X = DestRectangle.X + LeftOffset + SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));
            // The middle segment's centre line lies exactly at half the cell height.
            Shape[0].Y = DestRectangle.Y + DestRectangle.Height / 2;

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y - SegmentSize / 2;

            Shape[2].X = DestRectangle.X + DestRectangle.Width - LeftOffset - SpaceToDecPoint - SegmentSize / 2 - SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[2].Y = Shape[1].Y;

            Shape[3].X = Shape[2].X + SegmentSize / 2;
            Shape[3].Y = Shape[0].Y;

            Shape[4].X = Shape[2].X;
            Shape[4].Y = Shape[3].Y + SegmentSize / 2;

            Shape[5].X = Shape[1].X;
            Shape[5].Y = Shape[4].Y;

            if ((DigitToDraw == 2) || (DigitToDraw == 3) || (DigitToDraw == 4) || (DigitToDraw == 5) || (DigitToDraw == 6) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region 3 - Bottom horizontal
            Shape[0].X = DestRectangle.X + LeftOffset + SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));
            // The bottom centre line sits half a thickness above the bottom margin, nudged down by
            // the same gap offset.
            Shape[0].Y = DestRectangle.Y + DestRectangle.Height - LeftOffset - SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y - SegmentSize / 2;

            Shape[2].X = DestRectangle.X + DestRectangle.Width - LeftOffset - SpaceToDecPoint - SegmentSize / 2 - SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[2].Y = Shape[1].Y;

            Shape[3].X = Shape[2].X + SegmentSize / 2;
            Shape[3].Y = Shape[0].Y;

            Shape[4].X = Shape[2].X;
            Shape[4].Y = Shape[3].Y + SegmentSize / 2;

            Shape[5].X = Shape[1].X;
            Shape[5].Y = Shape[4].Y;

            if ((DigitToDraw == 0) || (DigitToDraw == 2) || (DigitToDraw == 3) || (DigitToDraw == 5) || (DigitToDraw == 6) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }

            #endregion

            #region 4 - Top Left Vertical
            // Vertical segments are the same hexagon stood upright. Point 0 is the upper tip,
            // point 3 the lower tip, and the segment is SegmentSize wide around the tips' x.
            Shape[0].X = DestRectangle.X + LeftOffset + SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[0].Y = DestRectangle.Y + LeftOffset + SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y + SegmentSize / 2;

            Shape[2].X = Shape[1].X;
            Shape[2].Y = DestRectangle.Y + DestRectangle.Height / 2 - SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[3].X = Shape[2].X - SegmentSize / 2;
            Shape[3].Y = Shape[2].Y + SegmentSize / 2;

            Shape[4].X = Shape[3].X - SegmentSize / 2;
            Shape[4].Y = Shape[3].Y;

            Shape[5].X = Shape[4].X;
            Shape[5].Y = Shape[1].Y;

            if ((DigitToDraw == 0) || (DigitToDraw == 4) || (DigitToDraw == 5) || (DigitToDraw == 6) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region 5 - Top Right vertical
            // The right verticals are measured from the cell's right edge minus SpaceToDecPoint,
            // so the decimal point fits to their right.
            Shape[0].X = DestRectangle.X + DestRectangle.Width - LeftOffset - SpaceToDecPoint - SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[0].Y = DestRectangle.Y + LeftOffset + SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X - SegmentSize / 2;
            Shape[1].Y = Shape[0].Y + SegmentSize / 2;

            Shape[2].X = Shape[1].X;
            Shape[2].Y = DestRectangle.Y + DestRectangle.Height / 2 - SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[3].X = Shape[2].X + SegmentSize / 2;
            Shape[3].Y = Shape[2].Y + SegmentSize / 2;

            Shape[4].X = Shape[3].X + SegmentSize / 2;
            Shape[4].Y = Shape[3].Y;

            Shape[5].X = Shape[4].X;
            Shape[5].Y = Shape[1].Y;

            if ((DigitToDraw == 0) || (DigitToDraw == 1) || (DigitToDraw == 2) || (DigitToDraw == 3) || (DigitToDraw == 4) || (DigitToDraw == 7) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region 6 - bottom left vertical
            Shape[0].X = DestRectangle.X + LeftOffset + SegmentSize / 2 - (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[0].Y = DestRectangle.Y + DestRectangle.Height / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y + SegmentSize / 2;

            Shape[2].X = Shape[1].X;
            // The lower end stops a full thickness above the bottom margin, which puts the tip at
            // point 3 just above the bottom segment's centre line, leaving the corner gap.
            Shape[2].Y = DestRectangle.Y + DestRectangle.Height - LeftOffset - SegmentSize - (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[3].X = Shape[2].X - SegmentSize / 2;
            Shape[3].Y = Shape[2].Y + SegmentSize / 2;

            Shape[4].X = Shape[3].X - SegmentSize / 2;
            Shape[4].Y = Shape[3].Y - SegmentSize / 2;

            Shape[5].X = Shape[4].X;
            Shape[5].Y = Shape[0].Y;

            if ((DigitToDraw == 0) || (DigitToDraw == 2) || (DigitToDraw == 6) || (DigitToDraw == 8))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region 7 - Bottom Right vertical
            Shape[0].X = DestRectangle.X + DestRectangle.Width - LeftOffset - SpaceToDecPoint - SegmentSize / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));
            Shape[0].Y = DestRectangle.Y + DestRectangle.Height / 2 + (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[1].X = Shape[0].X + SegmentSize / 2;
            Shape[1].Y = Shape[0].Y + 0;

            Shape[2].X = Shape[1].X;
            Shape[2].Y = DestRectangle.Y + DestRectangle.Height - LeftOffset - SegmentSize - (float)(SlantLen / 2 / Math.Sqrt(2));

            Shape[3].X = Shape[2].X - SegmentSize / 2;
            Shape[3].Y = Shape[2].Y + SegmentSize / 2;

            Shape[4].X = Shape[3].X - SegmentSize / 2;
            Shape[4].Y = Shape[3].Y - SegmentSize / 2;

            Shape[5].X = Shape[4].X;
            Shape[5].Y = Shape[0].Y + SegmentSize / 2;

            if ((DigitToDraw == 0) || (DigitToDraw == 1) || (DigitToDraw == 3) || (DigitToDraw == 4) || (DigitToDraw == 5) || (DigitToDraw == 6) || (DigitToDraw == 7) || (DigitToDraw == 8) || (DigitToDraw == 9))
            {
                g.FillPolygon(ActiveDigitSegmentBrush, Shape);
            }
            else
            {
                g.FillPolygon(InactiveDigitSegmentBrush, Shape);
            }
            #endregion

            #region Dot
            // The dot is placed from the bottom-right vertical's points that are still in Shape.
            // The segment regions must therefore stay in this order, with that segment drawn last.
            RectangleF DotRect = new RectangleF();
            DotRect.X = Shape[1].X;
            DotRect.Y = Shape[2].Y;
            DotRect.Width = SegmentSize;
            DotRect.Height = SegmentSize;
            // OnPaint sets this only for the first cell, so the point always follows the units
            // digit.
            if (DrawDecimalPoint)
            {
                g.FillEllipse(ActiveDigitSegmentBrush, DotRect);
            }
            else
            {
                g.FillEllipse(InactiveDigitSegmentBrush, DotRect);
            }

            #endregion

            return;
        }

        #endregion

        #region category: form interaction

        /// <summary>
        /// Function to calculate Rectangle of the rotary knob. If the inputted Rectangle is not a square, it basically calculate the largest square that fits in the inputted Rectangle.
        /// </summary>
        /// <param name="KnobArea"></param>
        /// <returns></returns>
        private RectangleF GetRotaryKnobRect(Rectangle KnobArea)
        {
            // Returns a square at an inset of (10, 5) from the knob area's corner. Its side is the
            // smallest of 50, the width minus 15 and the height minus 10. Example: a 74 x 40 area
            // gives min(50, 59, 30) = 30, so the square is 30 x 30 at (10, 5).
            float OffsetLeft = 10;
            float OffsetTop = 5;
            float OffsetRight = 5;
            float MaxDiameter = 50;
            RectangleF Result = new RectangleF();
            Result.X = (KnobArea.X + OffsetLeft);
            Result.Y = (KnobArea.Y + OffsetTop);
            float Diameter = (KnobArea.Width - OffsetLeft - OffsetRight > MaxDiameter) ? MaxDiameter : KnobArea.Width - OffsetLeft - OffsetRight;
            if (Diameter > (KnobArea.Height - 2 * OffsetTop))
            {
                Diameter = KnobArea.Height - 2 * OffsetTop;
            }
            Result.Width = Diameter;
            Result.Height = Diameter;
            return Result;
        }

        /// <summary>
        /// While dragging, turns pointer motion into a percent change whose signs depend on which
        /// quadrant of the knob square holds the drag anchor; otherwise it only sets the hover
        /// cursor.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            Rectangle TotalArea = this.ClientRectangle;
            Rectangle KnobArea = new Rectangle(TotalArea.X, TotalArea.Y, (int)Math.Round(TotalArea.Width * 0.37), TotalArea.Height);

            if (_KnobRotating)
            {
                // Offsets are measured from the anchor, not from the previous move, so each move
                // recomputes the value from _KnobRotationStartPercentValue.
                float OffsetX = e.X - _KnobRotationStartPoint.X;
                float OffsetY = e.Y - _KnobRotationStartPoint.Y;

                RectangleF RotaryKnobRect = GetRotaryKnobRect(KnobArea);

                bool ValueChanged = false;
                // Top-left quadrant: screen Y grows downward, so moving right or up raises the
                // value. Each knob width of horizontal travel and each knob height of vertical
                // travel is worth 50 points. With a 30 px knob, 6 px right and 3 px up give +10 +
                // 5 = +15.
                if (_KnobRotationStartPoint.X <= RotaryKnobRect.X + RotaryKnobRect.Width / 2 && _KnobRotationStartPoint.Y <= RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                {
                    // first quadrant
                    _KnobPercentValue = _KnobRotationStartPercentValue + (OffsetX / RotaryKnobRect.Width) * 50;
                    _KnobPercentValue += (-OffsetY / RotaryKnobRect.Height) * 50;
                    ValueChanged = true;
                    // Once the pointer leaves the anchor's quadrant, the current point and value
                    // become the new anchor, so the next move uses the signs of the new quadrant.
                    if (e.X > RotaryKnobRect.X + RotaryKnobRect.Width / 2 || e.Y > RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                    {
                        _KnobRotationStartPercentValue = _KnobPercentValue;
                        _KnobRotationStartPoint.X = e.X;
                        _KnobRotationStartPoint.Y = e.Y;
                    }
                }
                else if (_KnobRotationStartPoint.X > RotaryKnobRect.X + RotaryKnobRect.Width / 2 && _KnobRotationStartPoint.Y <= RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                {
                    // second quadrant
                    _KnobPercentValue = _KnobRotationStartPercentValue + (OffsetX / RotaryKnobRect.Width) * 50;
                    // Top-right quadrant: moving right or down raises the value; across the four
                    // quadrants, clockwise motion around the knob always raises it.
                    _KnobPercentValue += (+OffsetY / RotaryKnobRect.Height) * 50;
                    ValueChanged = true;
                    if (e.X <= RotaryKnobRect.X + RotaryKnobRect.Width / 2 || e.Y > RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                    {
                        _KnobRotationStartPercentValue = _KnobPercentValue;
                        _KnobRotationStartPoint.X = e.X;
                        _KnobRotationStartPoint.Y = e.Y;
                    }
                }
                else if (_KnobRotationStartPoint.X <= RotaryKnobRect.X + RotaryKnobRect.Width / 2 && _KnobRotationStartPoint.Y > RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                {
                    // third quadrant
                    _KnobPercentValue = _KnobRotationStartPercentValue - (OffsetX / RotaryKnobRect.Width) * 50;
                    // Bottom-left quadrant: moving left or up raises the value.
                    _KnobPercentValue += (-OffsetY / RotaryKnobRect.Height) * 50;
                    ValueChanged = true;
                    if (e.X > RotaryKnobRect.X + RotaryKnobRect.Width / 2 || e.Y <= RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                    {
                        _KnobRotationStartPercentValue = _KnobPercentValue;
                        _KnobRotationStartPoint.X = e.X;
                        _KnobRotationStartPoint.Y = e.Y;
                    }
                }
                else if (_KnobRotationStartPoint.X > RotaryKnobRect.X + RotaryKnobRect.Width / 2 && _KnobRotationStartPoint.Y > RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                {
                    // fourth quadrant
                    _KnobPercentValue = _KnobRotationStartPercentValue - (OffsetX / RotaryKnobRect.Width) * 50;
                    // Bottom-right quadrant: moving left or down raises the value.
                    _KnobPercentValue += (OffsetY / RotaryKnobRect.Height) * 50;
                    ValueChanged = true;
                    if (e.X <= RotaryKnobRect.X + RotaryKnobRect.Width / 2 || e.Y <= RotaryKnobRect.Y + RotaryKnobRect.Height / 2)
                    {
                        _KnobRotationStartPercentValue = _KnobPercentValue;
                        _KnobRotationStartPoint.X = e.X;
                        _KnobRotationStartPoint.Y = e.Y;
                    }
                }

                // Clamped after any re-anchoring, so a re-anchor can store a start value outside
                // 0..100.
                if (_KnobPercentValue < 0)
                {
                    _KnobPercentValue = 0;
                }
                else if (_KnobPercentValue > 100)
                {
                    _KnobPercentValue = 100;
                }

                // The four quadrant tests cover every anchor position and each sets ValueChanged.
                // The event therefore fires on every move while dragging, even when the clamped
                // value stays the same.
                if (ValueChanged && onKnobPercentValueChanged != null)
                {
                    KnobPercentValueChangedEventArgs MyEvent = new KnobPercentValueChangedEventArgs();
                    MyEvent.NewKnobPercentValue = _KnobPercentValue;
                    onKnobPercentValueChanged(this, MyEvent);
                }

                // The field was written directly, bypassing the property setter, so the repaint is
                // requested here.
                Invalidate();

                return;
            }

            // The hand cursor shows only strictly inside the knob square; the edges and everything
            // else get the default cursor.
            bool SetDefaultCursor = true;

            RectangleF RotaryKnobRect2 = GetRotaryKnobRect(KnobArea);
            if (e.X > RotaryKnobRect2.X && e.X < RotaryKnobRect2.X + RotaryKnobRect2.Width)
            {
                if (e.Y > RotaryKnobRect2.Y && e.Y < RotaryKnobRect2.Y + RotaryKnobRect2.Height)
                {
                    this.Cursor = Cursors.Hand;
                    SetDefaultCursor = false;
                }
            }
            if (SetDefaultCursor)
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Starts a drag for any mouse button, but only when the press lands strictly inside the
        /// knob square, and records the anchor and the starting percent.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Rectangle TotalArea = this.ClientRectangle;
            Rectangle KnobArea = new Rectangle(TotalArea.X, TotalArea.Y, (int)Math.Round(TotalArea.Width * 0.37), TotalArea.Height);

            RectangleF RotaryKnobRect = GetRotaryKnobRect(KnobArea);
            if (e.X > RotaryKnobRect.X && e.X < RotaryKnobRect.X + RotaryKnobRect.Width)
            {
                if (e.Y > RotaryKnobRect.Y && e.Y < RotaryKnobRect.Y + RotaryKnobRect.Height)
                {
                    _KnobRotating = true;
                    _KnobRotationStartPoint = new PointF(e.X, e.Y);
                    _KnobRotationStartPercentValue = _KnobPercentValue;
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Any button release ends the drag, even one outside the knob.
            _KnobRotating = false;
        }

        /// <summary>
        /// Only wheel events over the knob square count, and only the sign of Delta is used.
        /// ModifierKeys must equal exactly Keys.Control to choose SmallChange; Ctrl with Shift
        /// falls through to BigChange.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Rectangle TotalArea = this.ClientRectangle;
            Rectangle KnobArea = new Rectangle(TotalArea.X, TotalArea.Y, (int)Math.Round(TotalArea.Width * 0.37), TotalArea.Height);

            RectangleF RotaryKnobRect = GetRotaryKnobRect(KnobArea);
            if (e.X > RotaryKnobRect.X && e.X < RotaryKnobRect.X + RotaryKnobRect.Width)
            {
                if (e.Y > RotaryKnobRect.Y && e.Y < RotaryKnobRect.Y + RotaryKnobRect.Height)
                {
                    if (ModifierKeys == Keys.Control)
                    {
                        // Rotating
                        double CurValueTemp = 0;
                        if (e.Delta < 0)
                        {
                            // Rounding first keeps float noise such as 2.3999999 from snapping to
                            // the wrong grid line; the value then snaps down to a multiple of the
                            // step.
                            CurValueTemp = Math.Round(CurValue, NumDigits);
                            CurValueTemp = Math.Floor(CurValueTemp / SmallChange) * SmallChange;
                        }
                        else
                        {
                            CurValueTemp = Math.Round(CurValue, NumDigits);
                            // Snaps up to the next multiple. Example with BigChange 0.05: 2.37
                            // becomes about 2.40.
                            CurValueTemp = Math.Ceiling(CurValueTemp / SmallChange) * SmallChange;
                        }
                        // If the snap did not move the value at the displayed precision, the value
                        // was already on the grid, so a full step is taken instead. Example: from
                        // 2.40, wheel up snaps to about 2.40, which compares equal, so the result
                        // is 2.45.
                        if (Math.Round(CurValue,NumDigits) == Math.Round(CurValueTemp,NumDigits))
                        {
                            if (e.Delta < 0)
                            {
                                CurValueTemp -= SmallChange;
                            }
                            else
                            {
                                CurValueTemp += SmallChange;
                            }
                        }

                        // Kept within MinValue..MaxValue in value units before being turned back
                        // into a percent.
                        if (CurValueTemp > MaxValue)
                        {
                            CurValueTemp = MaxValue;
                        }
                        else if (CurValueTemp < MinValue)
                        {
                            CurValueTemp = MinValue;
                        }
                        if (CurValueTemp != CurValue)
                        {
                            // The CurValue setter converts back to percent, clamps to 0..100 and
                            // repaints.
                            CurValue = CurValueTemp;

                            if (onKnobPercentValueChanged != null)
                            {
                                KnobPercentValueChangedEventArgs MyEvent = new KnobPercentValueChangedEventArgs();
                                // The event carries the new percent, not the value in
                                // MinValue..MaxValue units.
                                MyEvent.NewKnobPercentValue = _KnobPercentValue;
                                onKnobPercentValueChanged(this, MyEvent);
                            }
                        }
                    }
                    else
                    {
                        double CurValueTemp = 0;
                        if (e.Delta < 0)
                        {
                            CurValueTemp = Math.Round(CurValue, NumDigits);
                            CurValueTemp = Math.Floor(CurValueTemp / BigChange) * BigChange;
                        }
                        else
                        {
                            CurValueTemp = Math.Round(CurValue, NumDigits);
                            CurValueTemp = Math.Ceiling(CurValueTemp / BigChange) * BigChange;
                        }
                        if (Math.Round(CurValue, NumDigits) == Math.Round(CurValueTemp, NumDigits))
                        {
                            if (e.Delta < 0)
                            {
                                CurValueTemp -= BigChange;
                            }
                            else
                            {
                                CurValueTemp += BigChange;
                            }
                        }

                        if (CurValueTemp > MaxValue)
                        {
                            CurValueTemp = MaxValue;
                        }
                        else if (CurValueTemp < MinValue)
                        {
                            CurValueTemp = MinValue;
                        }
                        if (CurValueTemp != CurValue)
                        {
                            CurValue = CurValueTemp;

                            if (onKnobPercentValueChanged != null)
                            {
                                KnobPercentValueChangedEventArgs MyEvent = new KnobPercentValueChangedEventArgs();
                                MyEvent.NewKnobPercentValue = _KnobPercentValue;
                                onKnobPercentValueChanged(this, MyEvent);
                            }
                        }
                    }
                }
            }
        }

        #endregion
        #region category: helper functions

        /// <summary>
        /// Function to create a new image that is a rotated version of existing one, without clipping
        /// </summary>
        /// <param name="InputImage"></param>
        /// <param name="AngleDegrees"></param>
        /// <returns></returns>
        private Bitmap RotateImage(Image InputImage, float AngleDegrees, bool UpsizeOk, bool ClipOk, Color BackgroundColor)
        {
            // https://stackoverflow.com/questions/2163829/how-do-i-rotate-a-picture-in-winforms
            // https://stackoverflow.com/questions/17571006/rotate-image-in-c-without-cropping-sides
            if (AngleDegrees == 0)
                return (Bitmap)InputImage.Clone();

            // Returns a new bitmap that the caller must dispose; an angle of 0 returns a clone.
            // The rotated bounding box is w * |cos| + h * |sin| by w * |sin| + h * |cos|; 100 x
            // 100 at 45 degrees gives about 141 x 141. UpsizeOk grows the canvas to that box.
            // ClipOk with no upsizing, as OnPaint uses it, keeps the original size and cuts off
            // the rotated corners.
            int OldImageWidth = InputImage.Width;
            int OldImageHeight = InputImage.Height;
            int ImageWidth = OldImageWidth;
            int ImageHeight = OldImageHeight;
            float RescaleFactor = 1;

            if (UpsizeOk || !ClipOk)
            {
                double Theta = AngleDegrees * Math.PI / 180.0;
                double CosTheta = Math.Abs(Math.Cos(Theta));
                double SinTheta = Math.Abs(Math.Sin(Theta));
                ImageWidth = (int)Math.Round(OldImageWidth * CosTheta + OldImageHeight * SinTheta);
                ImageHeight = (int)Math.Round(OldImageWidth * SinTheta + OldImageHeight * CosTheta);
            }

            // Neither upsizing nor clipping allowed: the canvas keeps the old size and the drawing
            // is scaled by the smaller ratio, e.g. 100 / 141, about 0.71.
            if (!UpsizeOk && !ClipOk)
            {
                // this means we want the new image to be completely inside the old image, so we need to shrink it
                RescaleFactor = Math.Min(OldImageWidth / (float)ImageWidth, OldImageHeight / (float)ImageHeight);
                ImageWidth = OldImageWidth;
                ImageHeight = OldImageHeight;
            }

            // A transparent background gets premultiplied ARGB. A new bitmap starts fully
            // transparent, so only opaque backgrounds need the Clear below.
            PixelFormat PF = 0;
            if (BackgroundColor == Color.Transparent)
            {
                PF = PixelFormat.Format32bppPArgb;
            }
            else
            {
                PF = PixelFormat.Format32bppArgb;
            }
            Bitmap ReturnBitmap = new Bitmap(ImageWidth, ImageHeight, PF);
            // The source resolution is copied so that DrawImage(InputImage, 0, 0), which scales by
            // DPI, draws the source at one-to-one pixel size.
            ReturnBitmap.SetResolution(InputImage.HorizontalResolution, InputImage.VerticalResolution);

            using (Graphics GFX = Graphics.FromImage(ReturnBitmap))
            {
                GFX.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                GFX.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                GFX.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                if (BackgroundColor != Color.Transparent)
                {
                    GFX.Clear(BackgroundColor);
                }
                // GDI+ prepends each transform, so drawn points go through them in reverse order:
                // the source centre is moved to the origin, rotated, optionally scaled, and then
                // moved to the canvas centre.
                GFX.TranslateTransform(ImageWidth / 2.0f, ImageHeight / 2.0f);
                if (RescaleFactor != 1)
                {
                    GFX.ScaleTransform(RescaleFactor, RescaleFactor);
                }
                GFX.RotateTransform(AngleDegrees);
                GFX.TranslateTransform(-OldImageWidth / 2.0f, -OldImageHeight / 2.0f);
                GFX.DrawImage(InputImage, 0, 0);
            }

            return ReturnBitmap;
        }

        #endregion
    }

    /// <summary>
    /// Carries the clamped knob percent (0 to 100) after a drag or wheel step.
    /// </summary>
    public class KnobPercentValueChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The percent value, not the value in MinValue..MaxValue units.
        /// </summary>
        public double NewKnobPercentValue;
    }
}
