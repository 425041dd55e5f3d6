namespace CMControlLibrary
{
    /// <summary>
    /// What a toolbar shows. The zero value shows icon and text.
    /// </summary>
    public enum ToolbarVisibility
    {
        IconText = 0,
        IconOnly,
        TextOnly,
        Hidden
    }
}
