/*
 * Runs queued work one job after another by chaining each new task onto the previous one, so jobs
 * finish in the order they were queued, never on the caller's thread.
 */
using System;
using System.Threading.Tasks;

namespace LormeDor.Front.Plugins.SoltConnect.Cache
{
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
                Task pendingTask = null;
                Task<T> task = null;

                // The previous task is held only weakly, and if it is no longer alive the new job
                // starts at once with Task.Run. ContinueWith runs the next job even when the
                // previous one faulted.
                if (_lastTask != null && _lastTask.TryGetTarget(out pendingTask))
                {
                    task = pendingTask.ContinueWith((Task _) => function());
                }
                else
                {
                    task = Task.Run(function);
                }

                _lastTask = new WeakReference<Task>(task);
                return task;
            }
        }
    }
}
