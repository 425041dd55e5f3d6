namespace CMControlLibrary
{
    /// <summary>
    /// How the plots of a view are drawn: as lines, as areas filled down to zero, or as
    /// histogram bars HistogramInterval wide.
    /// </summary>
    public enum CMPlotType
    {
        kPlotTypeLine,
        kPlotTypeArea,
        kPlotTypeHistogram
    }
}
