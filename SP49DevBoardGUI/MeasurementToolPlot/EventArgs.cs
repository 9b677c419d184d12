using System;

namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Carries the new horizontal reference shift, in seconds as the suffix says.
    /// </summary>
    class HorizontalReferenceShiftedEventArgs : EventArgs
    {
        public double NewShift_s;
        
    }

    class VerticalReferenceShiftedEventArgs : EventArgs
    {
        /// <summary>
        /// The new shift in amperes, as the suffix says.
        /// </summary>
        public double NewShift_A;
    }
    class TimebaseChangedEventArgs : EventArgs
    {
        public double NewTimebase_s;
    }
}
