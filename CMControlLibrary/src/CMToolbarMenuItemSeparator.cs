/*
 * Memberless menu entry whose type selects the MenuOptionSeparator template.
 */
namespace CMControlLibrary
{
    public class CMToolbarMenuItemSeparator : CMIToolbarMenuItem
    {
        public CMToolbarMenuItemSeparator()
        {
        }
    }
}
