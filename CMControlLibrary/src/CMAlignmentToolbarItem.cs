/*
 * Memberless toolbar item; its type alone makes CMToolbarItemTemplateSelector return
 * AlignmentItemTemplate.
 */
namespace CMControlLibrary
{
    public class CMAlignmentToolbarItem : CMToolbarItem
    {
        public CMAlignmentToolbarItem()
        {
        }
    }
}
