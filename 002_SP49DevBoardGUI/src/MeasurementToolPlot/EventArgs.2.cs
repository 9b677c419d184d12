using System;

namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Carries the new horizontal reference shift, in seconds as the suffix says.
    /// </summary>
    public class HorizontalReferenceShiftedEventArgs : EventArgs
    {
        public double NewShift_s;
    }

    public class VerticalReferenceShiftedEventArgs : EventArgs
    {
        public double NewShift_s;
    }

    public class TimebaseChangedEventArgs : EventArgs
    {
        public double NewTimebase_s;
    }
}
