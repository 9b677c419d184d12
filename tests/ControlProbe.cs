using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SP49DevBoardGUI.MeasurementToolPlot;
using Xunit;

// Mono's Windows Forms keeps one X11 driver state for the whole process; test classes run one
// after another so that no two windows are driven from two threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SP49DevBoardTests
{
    /// <summary>
    /// Paints controls into bitmaps and reads what they show, and reaches their protected
    /// handlers, which is where Windows Forms delivers mouse and paint events.
    /// </summary>
    static class ControlProbe
    {
        static readonly Color TraceRed = Color.FromArgb(255, 255, 0, 0);

        public static Bitmap Paint(Control Target)
        {
            Bitmap Picture = new Bitmap(Target.Width, Target.Height);
            Target.DrawToBitmap(Picture, new Rectangle(Point.Empty, Picture.Size));
            return Picture;
        }

        /// <summary>
        /// The graph of a plot, inside its margins.
        /// </summary>
        public static Rectangle Graph(MeasurementToolPlot Plot)
        {
            return new Rectangle(Plot.LeftMargin, Plot.TopMargin, Plot.Width - Plot.LeftMargin - Plot.RightMargin, Plot.Height - Plot.TopMargin - Plot.BottomMargin);
        }

        /// <summary>
        /// The pixels of one colour that a control shows within an area.
        /// </summary>
        public static List<Point> Pixels(Control Target, Rectangle Area, Color Wanted)
        {
            using (Bitmap Picture = Paint(Target))
            {
                return Enumerable.Range(Area.X, Area.Width + 1).SelectMany(x => Enumerable.Range(Area.Y, Area.Height + 1).Select(y => new Point(x, y)))
                    .Where(p => Picture.GetPixel(p.X, p.Y).ToArgb() == Wanted.ToArgb()).ToList();
            }
        }

        /// <summary>
        /// The current in amperes at each column of the graph between two fractions of its width,
        /// read as the mean row of the red trace in that column; columns without trace are left
        /// out. The plot is taken to have 0 A on the bottom edge, its default vertical origin.
        /// </summary>
        public static List<double> Currents(MeasurementToolPlot Plot, double FromFraction, double ToFraction)
        {
            Rectangle Area = Graph(Plot);
            double FullScale_A = Plot.NumVerticalGrids * Plot.VerticalUnitPerDiv_A;
            return Pixels(Plot, new Rectangle(Area.X + (int)(FromFraction * Area.Width), Area.Y, (int)((ToFraction - FromFraction) * Area.Width), Area.Height), TraceRed)
                .GroupBy(p => p.X).OrderBy(Column => Column.Key)
                .Select(Column => (Area.Bottom - Column.Average(p => p.Y)) / Area.Height * FullScale_A).ToList();
        }

        public static double Median(List<double> Values)
        {
            return Values.OrderBy(v => v).ElementAt(Values.Count / 2);
        }

        public static void Raise(Control Target, string Handler, EventArgs e)
        {
            MethodInfo Method = Target.GetType().GetMethod(Handler, BindingFlags.Instance | BindingFlags.NonPublic);
            Method.Invoke(Target, new object[] { e });
        }

        public static void Mouse(Control Target, string Handler, int X, int Y, int Delta = 0)
        {
            Raise(Target, Handler, new MouseEventArgs(MouseButtons.Left, 1, X, Y, Delta));
        }

        /// <summary>
        /// A left click: the button goes down and up at one point.
        /// </summary>
        public static void Click(Control Target, int X, int Y)
        {
            Mouse(Target, "OnMouseDown", X, Y);
            Mouse(Target, "OnMouseUp", X, Y);
        }

        /// <summary>
        /// A left drag: the button goes down at one point, moves to another and goes up there.
        /// </summary>
        public static void Drag(Control Target, int FromX, int FromY, int ToX, int ToY)
        {
            Mouse(Target, "OnMouseDown", FromX, FromY);
            Mouse(Target, "OnMouseMove", ToX, ToY);
            Mouse(Target, "OnMouseUp", ToX, ToY);
        }

        /// <summary>
        /// Holds or releases Ctrl where Mono's X11 driver keeps the keyboard state that
        /// Control.ModifierKeys reads; a key event on a window would need the focus.
        /// </summary>
        public static void HoldControlKey(bool Held)
        {
            Type Driver = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            object Keyboard = Driver.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            byte[] KeyStates = (byte[])Keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Keyboard);
            KeyStates[(int)Keys.ControlKey] = (byte)(Held ? 0x80 : 0);
        }
    }
}
