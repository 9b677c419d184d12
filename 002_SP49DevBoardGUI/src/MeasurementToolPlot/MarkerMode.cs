namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Marker display choice for the measurement plot.
    /// </summary>
    public enum MarkerMode
    {
        XDiff,
        None
    }
}
