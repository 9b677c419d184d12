namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Acquisition modes the measurement plot can be in. Stop makes paint treat any window as
    /// long, drawing both buffers and the separator line.
    /// </summary>
    public enum RunMode
    {
        Streaming,
        Triggered,
        Stop,
    }
}
