/*
 * A FIFO queue that discards its oldest items whenever an enqueue pushes the count past Size.
 */
using System.Collections.Concurrent;

namespace CymeTec
{
    public class ConcurrentQueueMaxSize<T> : ConcurrentQueue<T>
    {
        public int Size { get; private set; }
        
        private readonly object syncObject = new object();

        public ConcurrentQueueMaxSize(int size)
        {
            Size = size;
        }

        /// <summary>
        /// This hides the base method rather than overriding it, so items enqueued through a
        /// ConcurrentQueue&lt;T&gt; reference are never trimmed.
        /// </summary>
        public new void Enqueue(T obj)
        {
            base.Enqueue(obj);
            lock (syncObject)
            {
                while (Count > Size)
                {
                    T outObj;
                    TryDequeue(out outObj);
                }
            }
        }
    }
}
