/*
 * Line styles for controls; only solid is defined.
 */
namespace CMControlLibrary
{
    public enum CMLineStyle
    {
        kLineStyleSolid
    }
}
