/*
 * Runs queued work one item after another, since each new item becomes a continuation of the one
 * enqueued before it. The lock keeps that chaining step atomic across threads.
 */
using System;
using System.Threading.Tasks;

namespace CymeTec
{
    public class SerialQueue
    {
        private readonly object _locker = new object();
        private WeakReference<Task> _lastTask;

        public Task Enqueue(Action action)
        {
            lock (_locker)
            {
                return Enqueue<object>(() =>
                {
                    action();
                    return null;
                });
            }
        }

        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock (_locker)
            {
                Task lastTask = null;
                Task<T> t;
                if (_lastTask != null && _lastTask.TryGetTarget(out lastTask))
                {
                    // ContinueWith runs even when the earlier task failed or was canceled, so one
                    // exception does not stop later items.
                    t = lastTask.ContinueWith(_ => function());
                }
                else
                {
                    // With no earlier task, or one no longer reachable through the weak reference,
                    // the item starts on the thread pool right away.
                    t =Task.Run(function);
                }
                this._lastTask = new WeakReference<Task>(t);
                return t;
            }
        }
    }
}
