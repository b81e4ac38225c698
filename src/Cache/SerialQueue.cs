using System;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.AllaNor.Cache
{
    /// <summary>
    /// Runs queued work one item at a time, in the order it was enqueued.
    /// </summary>
    public class SerialQueue
    {
        private readonly object _locker = new object();
        private WeakReference<Task> _lastTask;

        public Task Enqueue(Action action)
        {
            return Enqueue<object>(() =>
            {
                action();
                return null;
            });
        }

        public Task<T> Enqueue<T>(Func<T> function)
        {
            lock (_locker)
            {
                Task lastTask;
                Task<T> task;

                // Once the last task is collected, the new one starts at once; a collected task is
                // no longer referenced by any pending continuation.
                if (_lastTask != null && _lastTask.TryGetTarget(out lastTask))
                {
                    // the new one will run as soon as the last one finishes or gets cancelled
                    task = lastTask.ContinueWith(_ => function());
                }
                else
                {
                    // previous task doesn't exist any more - run immediately
                    task = Task.Run(function);
                }
                _lastTask = new WeakReference<Task>(task);
                return task;
            }
        }
    }
}
