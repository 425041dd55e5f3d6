using System.Collections;
using System.Windows;

namespace CMDragDrop.Wpf
{
    /// <summary>
    /// Where a drag started: the dragged data and the collection it came from.
    /// </summary>
    public interface IDragInfo
    {
        object Data { get; }

        IEnumerable SourceCollection { get; }
    }

    /// <summary>
    /// A drag over, or a drop on, a target collection: the data, where it would go, and the effect
    /// the handler allows.
    /// </summary>
    public interface IDropInfo
    {
        object Data { get; }

        IDragInfo DragInfo { get; }

        IEnumerable TargetCollection { get; }

        /// <summary>
        /// Index in TargetCollection before which the data is inserted.
        /// </summary>
        int InsertIndex { get; }

        DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// Handles drags over and drops on a target.
    /// </summary>
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public class DragInfo : IDragInfo
    {
        public DragInfo(object data, IEnumerable sourceCollection)
        {
            Data = data;
            SourceCollection = sourceCollection;
        }

        public object Data { get; private set; }

        public IEnumerable SourceCollection { get; private set; }
    }

    public class DropInfo : IDropInfo
    {
        public DropInfo(IDragInfo dragInfo, IEnumerable targetCollection, int insertIndex)
        {
            DragInfo = dragInfo;
            Data = dragInfo.Data;
            TargetCollection = targetCollection;
            InsertIndex = insertIndex;
            Effects = DragDropEffects.None;
        }

        public object Data { get; private set; }

        public IDragInfo DragInfo { get; private set; }

        public IEnumerable TargetCollection { get; private set; }

        public int InsertIndex { get; private set; }

        public DragDropEffects Effects { get; set; }
    }
}
