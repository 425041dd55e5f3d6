namespace CMControlLibrary
{
    /// <summary>
    /// Marker drawn at each data point, MarkerSize across.
    /// </summary>
    public enum CMMarkerStyle
    {
        kMarkerStyleNone,
        kMarkerStyleCircle
    }
}
