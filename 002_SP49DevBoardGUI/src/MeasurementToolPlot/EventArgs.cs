using System;

namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Stop makes paint treat any window as long, drawing both buffers and the separator line.
    /// </summary>
    enum RunMode { Streaming, Triggered, Stop};
    /// <summary>
    /// Only XDiff has drawing and mouse behaviour; Off draws no marker.
    /// </summary>
    enum MarkerMode {XDiff, Off};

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
