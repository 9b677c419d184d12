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
        /// Holds amperes for current and trigger shifts despite the "_s" suffix.
        /// </summary>
        public double NewShift_s;
    }
    class TimebaseChangedEventArgs : EventArgs
    {
        public double NewTimebase_s;
    }
}
