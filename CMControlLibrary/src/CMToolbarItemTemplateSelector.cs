/*
 * Chooses a toolbar item's DataTemplate by testing its runtime type in a fixed order, with
 * DefaultItemTemplate for any other CMIToolBarItem. Each template is looked up by resource key
 * only while its field is null, then cached in that field for the life of the selector, so the
 * first container's resources decide it for all later containers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CMControlLibrary
{
    public class CMToolbarItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate TwoStateItemTemplate;

        public DataTemplate DoubleItemTemplate;

        public DataTemplate SpaceItemTemplate;

        public DataTemplate AlignmentItemTemplate;

        public DataTemplate ContextualItemTemplate;

        public DataTemplate ContextualListItemTemplate;

        public DataTemplate MultiItemTemplate;

        public DataTemplate DefaultItemTemplate;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement element = container as FrameworkElement;
            // Null items, non-toolbar items, or containers that are not FrameworkElements get
            // null, leaving WPF to its default presentation.
            if (element != null && item != null && item is CMIToolBarItem)
            {
                if (item is CMToolbarTwoStatesItem)
                    return GetTemplate(ref TwoStateItemTemplate, "TwoStateItemTemplate", element);
                if (item is CMToolbarDoubleItem)
                    return GetTemplate(ref DoubleItemTemplate, "DoubleItemTemplate", element);
                if (item is CMSpaceToolbarItem)
                    return GetTemplate(ref SpaceItemTemplate, "SpaceItemTemplate", element);
                if (item is CMAlignmentToolbarItem)
                    return GetTemplate(ref AlignmentItemTemplate, "AlignmentItemTemplate", element);
                if (item is CMToolbarContextualItem)
                    return GetTemplate(ref ContextualItemTemplate, "ContextualItemTemplate", element);
                if (item is CMToolbarContextualListItem)
                    return GetTemplate(ref ContextualListItemTemplate, "ContextualListItemTemplate", element);
                if (item is CMToolbarMultiItem)
                    return GetTemplate(ref MultiItemTemplate, "MultiItemTemplate", element);

                return GetTemplate(ref DefaultItemTemplate, "DefaultItemTemplate", element);
            }

            return null;
        }

        protected DataTemplate GetTemplate(ref DataTemplate dataTemplate, string key, DependencyObject element)
        {
            // ref lets the lookup fill the specific cache field; a failed lookup leaves it null
            // and is retried on the next call.
            if (dataTemplate == null)
                dataTemplate = this.SelectTemplateCore(key, element);

            return dataTemplate;
        }

        protected DataTemplate SelectTemplateCore(string key, DependencyObject container)
        {
            // Walks up the visual tree from the container. The first element whose own Resources
            // contain the key wins, even if its value is not a DataTemplate, in which case the
            // result is null.
            for (FrameworkElement element = container as FrameworkElement; element != null; element = VisualTreeHelper.GetParent(element) as FrameworkElement)
            {
                if (element.Resources.Contains(key))
                    return element.Resources[key] as DataTemplate;
            }

            // The fallback reads only the main window's resources, giving null if the key is
            // absent there.
            return Application.Current.MainWindow.Resources[key] as DataTemplate;
        }
    }
}
