namespace CMControlLibrary
{
    /// <summary>
    /// Marks the entries of a toolbar's menus: options, item toggles and separators.
    /// </summary>
    public interface CMIToolbarMenuItem
    {
    }
}
