using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SP49DevBoardGUI.MeasurementToolPlot;

namespace SP49DevBoardTests
{
    /// <summary>
    /// Reads the current trace off a painted measurement plot, and reaches the protected mouse
    /// handlers of controls that the tests do not create themselves.
    /// </summary>
    static class PlotReading
    {
        static readonly Color TraceRed = Color.FromArgb(255, 255, 0, 0);

        public static Bitmap Paint(Control Target)
        {
            Bitmap Picture = new Bitmap(Target.Width, Target.Height);
            Target.DrawToBitmap(Picture, new Rectangle(Point.Empty, Picture.Size));
            return Picture;
        }

        /// <summary>
        /// The current in amperes at each column of the graph between two fractions of its width,
        /// read as the mean row of the red trace in that column; columns without trace are left
        /// out. The plot is taken at its default vertical origin, 0 A on the bottom edge.
        /// </summary>
        public static List<double> Currents(MeasurementToolPlot Plot, double FromFraction, double ToFraction)
        {
            List<double> Result = new List<double>();
            int Width = Plot.Width - Plot.LeftMargin - Plot.RightMargin;
            int Height = Plot.Height - Plot.TopMargin - Plot.BottomMargin;
            double FullScale_A = Plot.NumVerticalGrids * Plot.VerticalUnitPerDiv_A;
            using (Bitmap Picture = Paint(Plot))
            {
                for (int x = Plot.LeftMargin + (int)(FromFraction * Width); x <= Plot.LeftMargin + (int)(ToFraction * Width); x++)
                {
                    List<int> Rows = Enumerable.Range(Plot.TopMargin, Height + 1).Where(y => Picture.GetPixel(x, y) == TraceRed).ToList();
                    if (Rows.Count > 0)
                    {
                        Result.Add((Plot.TopMargin + Height - Rows.Average()) / Height * FullScale_A);
                    }
                }
            }
            return Result;
        }

        public static double Median(List<double> Values)
        {
            return Values.OrderBy(v => v).ElementAt(Values.Count / 2);
        }

        public static void Mouse(Control Target, string Handler, int X, int Y, int Delta = 0)
        {
            MethodInfo Method = Target.GetType().GetMethod(Handler, BindingFlags.Instance | BindingFlags.NonPublic);
            Method.Invoke(Target, new object[] { new MouseEventArgs(MouseButtons.Left, 1, X, Y, Delta) });
        }
    }
}
