/*
 * Lets an ItemsControl act as a drag source, a drop target, or both, through attached properties.
 * Setting IsDragSource hooks mouse-down and mouse-move. The press records which item was hit and
 * where. A move past the system drag distance wraps that item and its source collection in a
 * DragInfo and starts a modal WPF drag under a private data format. Setting IsDropTarget hooks
 * drag-enter, drag-over and drop; these rebuild a DropInfo from that format and the mouse position
 * and pass it to the element's DropHandler. The pending item and start point are static, so all
 * drag sources share them.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CMDragDrop.Wpf
{
    /// <summary>
    /// Attached properties that drag items out of an ItemsControl (IsDragSource) and hand drags
    /// over and drops on an ItemsControl (IsDropTarget) to its DropHandler as an IDropInfo.
    /// </summary>
    public static class DragDrop
    {
        /// <summary>
        /// Private data format key. A drop whose data lacks it gets no effect, so drags from other
        /// applications or other controls are ignored.
        /// </summary>
        const string DragInfoFormat = "CMDragDrop.Wpf.DragInfo";

        /// <summary>
        /// Shared by every drag source: set on a left-button press and read on mouse move, in the
        /// ItemsControl's coordinates.
        /// </summary>
        static Point DragStart;
        /// <summary>
        /// Null means no drag may start, either because the press missed every item container or
        /// because the drag has already begun.
        /// </summary>
        static object DragItem;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource",
            typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached("IsDropTarget",
            typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached("DropHandler",
            typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }

        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }

        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }

        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        /// <summary>
        /// Unhooks before hooking so the handlers are attached at most once, and setting false
        /// leaves none. The element must be an ItemsControl, since the handlers cast the sender to
        /// one.
        /// </summary>
        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        /// <summary>
        /// AllowDrop follows the property so WPF raises drag events here. Drag-enter shares the
        /// drag-over handler so the effect is set as soon as the mouse enters, not only on its
        /// first move.
        /// </summary>
        static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        /// <summary>
        /// Finds the item container holding the clicked element. A click on empty space yields no
        /// container and clears DragItem, so no drag starts from it.
        /// </summary>
        static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            DependencyObject container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource);
            DragItem = container != null ? itemsControl.ItemContainerGenerator.ItemFromContainer(container) : null;
            DragStart = e.GetPosition(itemsControl);
        }

        /// <summary>
        /// Starts the drag once the pressed mouse has moved the system's drag distance.
        /// </summary>
        static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            ItemsControl itemsControl = (ItemsControl)sender;
            // Only a move with the left button still held, after a press on an item, can start a
            // drag.
            if (DragItem == null || e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector moved = e.GetPosition(itemsControl) - DragStart;
            // The drag waits only while both axes stay under their thresholds; crossing either one
            // starts it. Example: if both minimums were 4 pixels, a move of (5, 1) starts the drag
            // and (3, 3) does not.
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            DragInfo dragInfo = new DragInfo(DragItem, Collection(itemsControl));
            // Cleared before DoDragDrop, which blocks until the drop ends, so later moves cannot
            // start a second drag without a fresh press.
            DragItem = null;
            // Offers both Copy and Move; the target's handler picks between them through the
            // effects it sets.
            System.Windows.DragDrop.DoDragDrop(itemsControl, new DataObject(DragInfoFormat, dragInfo), DragDropEffects.Copy | DragDropEffects.Move);
        }

        static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the event handled keeps the bubbling DragOver from reaching other handlers
            // that could override the effect set here.
            DropInfo dropInfo = MakeDropInfo((ItemsControl)sender, e);
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (dropInfo != null && handler != null)
                handler.DragOver(dropInfo);
            // The handler reports its choice through dropInfo.Effects; without a handler the new
            // DropInfo's own value is used, and foreign data gets None.
            e.Effects = dropInfo != null ? dropInfo.Effects : DragDropEffects.None;
            e.Handled = true;
        }

        static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            // Without a DropHandler the drop is still marked handled, but nothing changes.
            DropInfo dropInfo = MakeDropInfo((ItemsControl)sender, e);
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (dropInfo != null && handler != null)
                handler.Drop(dropInfo);
            e.Handled = true;
        }

        /// <summary>
        /// The insert position is before the item under the mouse, or after it when the mouse is
        /// in its lower half; below the last item it is the end of the list.
        /// </summary>
        static DropInfo MakeDropInfo(ItemsControl itemsControl, DragEventArgs e)
        {
            // Returns null for data not started by this class, which both callers treat as no
            // drop.
            IDragInfo dragInfo = e.Data.GetData(DragInfoFormat) as IDragInfo;
            if (dragInfo == null)
                return null;

            // Default when the mouse is over no item: append after the last one.
            int insertIndex = itemsControl.Items.Count;
            FrameworkElement container = itemsControl.ContainerFromElement((DependencyObject)e.OriginalSource) as FrameworkElement;
            if (container != null)
            {
                insertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                // Example: over the item at index 1, 40 pixels tall, a mouse at Y = 25 is past the
                // midpoint 20, so the index becomes 2; at Y = 10 it stays 1.
                if (e.GetPosition(container).Y > container.ActualHeight / 2)
                    insertIndex++;
            }
            return new DropInfo(dragInfo, Collection(itemsControl), insertIndex);
        }

        static IEnumerable Collection(ItemsControl itemsControl)
        {
            // A bound ItemsSource is the list a handler must change; Items is used only when
            // nothing is bound.
            return itemsControl.ItemsSource ?? itemsControl.Items;
        }
    }
}
