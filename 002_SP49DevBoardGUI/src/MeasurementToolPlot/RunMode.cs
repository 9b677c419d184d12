namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Acquisition modes the measurement plot can be in.
    /// </summary>
    public enum RunMode
    {
        Streaming,
        Triggered,
        Stop,
    }
}
