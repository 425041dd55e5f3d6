namespace CMControlLibrary
{
    /// <summary>
    /// Where a plot label's box is drawn relative to its anchor.
    /// </summary>
    public enum CMLabelAlignment
    {
        Top
    }
}
