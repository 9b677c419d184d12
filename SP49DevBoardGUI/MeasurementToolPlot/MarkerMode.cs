namespace SP49DevBoardGUI.MeasurementToolPlot
{
    /// <summary>
    /// Marker display choice for the measurement plot. Only XDiff has drawing and mouse
    /// behaviour; None draws no marker.
    /// </summary>
    public enum MarkerMode
    {
        XDiff,
        None
    }
}
