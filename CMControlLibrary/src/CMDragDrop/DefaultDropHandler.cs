using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace CMDragDrop.Wpf
{
    /// <summary>
    /// Moves items within a collection and inserts items dragged from another collection, as a
    /// clone when they are ICloneable. The source of such a copy keeps its items.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// Allows Move within one collection and Copy from another, only for data the target can
        /// take.
        /// </summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            if (CanAcceptData(dropInfo))
                dropInfo.Effects = dropInfo.TargetCollection == dropInfo.DragInfo.SourceCollection ? DragDropEffects.Move : DragDropEffects.Copy;
        }

        public virtual void Drop(IDropInfo dropInfo)
        {
            if (!CanAcceptData(dropInfo))
                return;

            IList target = (IList)dropInfo.TargetCollection;
            bool sameCollection = target == dropInfo.DragInfo.SourceCollection;
            int insertIndex = dropInfo.InsertIndex;

            foreach (object o in ExtractData(dropInfo.Data).Cast<object>().ToList())
            {
                object item = o;
                if (sameCollection)
                {
                    int index = target.IndexOf(o);
                    if (index != -1)
                    {
                        target.RemoveAt(index);
                        if (index < insertIndex)
                            insertIndex--;
                    }
                }
                else if (o is ICloneable)
                {
                    item = ((ICloneable)o).Clone();
                }
                insertIndex = Math.Max(0, Math.Min(insertIndex, target.Count));
                target.Insert(insertIndex++, item);
            }
        }

        /// <summary>
        /// True when the target is a list that can grow and every dragged item fits its item type.
        /// </summary>
        protected virtual bool CanAcceptData(IDropInfo dropInfo)
        {
            if (dropInfo == null || dropInfo.DragInfo == null || dropInfo.Data == null)
                return false;

            IList target = dropInfo.TargetCollection as IList;
            if (target == null || target.IsReadOnly || target.IsFixedSize)
                return false;

            Type listType = target.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            Type itemType = listType != null ? listType.GetGenericArguments()[0] : typeof(object);
            return ExtractData(dropInfo.Data).Cast<object>().All(o => itemType.IsInstanceOfType(o));
        }

        /// <summary>
        /// The dragged items: the data itself when it is a collection (but not a string), else the
        /// data alone.
        /// </summary>
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable && !(data is string))
                return (IEnumerable)data;
            return new[] { data };
        }
    }
}
