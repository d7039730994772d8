/*
 * Turns a callback-style operation into a Task. Each overload calls func at once with its
 * arguments and a completion callback, then returns a task that waits for that callback; the
 * overloads differ only in how many arguments they forward, from one to four. The callback stores
 * its result or AdyenException and then sets an event. The task, running on a thread-pool thread,
 * waits for that event and then either returns the result or throws the exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EFTServer.Comm.Adyen
{
    public static class Taskhelper
    {
        public static Task<T> CallbackToTask<T, T1>(Action<T1, Action<T, AdyenException>> func, T1 arg1)
        {
            T taskRes = default(T);
            Exception taskEx = null;
            // A ManualResetEvent stays set once signalled, so a callback that fires before the
            // task starts waiting, for example when func fails at once, is not lost.
            var finished = new ManualResetEvent(false);
            // func runs on the caller's thread, so the request starts before this method returns,
            // not when the task is awaited.
            func(arg1, (T result, AdyenException ex) =>
            {
                taskRes = result;
                taskEx = ex;
                finished.Set();
            });
            return Task.Run(() =>
            {
                // Blocks a pool thread until the callback runs; if the callback never runs, the
                // task never completes.
                finished.WaitOne();
                if (taskEx != null)
                {
                    // An AggregateException is flattened before it is rethrown, and any other
                    // exception is rethrown as it is; awaiting the task surfaces that exception
                    // directly, while Result or Wait wraps it in an AggregateException.
                    if (taskEx is AggregateException) { throw (taskEx as AggregateException).Flatten(); }
                    else { throw taskEx; }
                }
                return taskRes;
            });

        }
        public static Task<T> CallbackToTask<T, T1, T2>(Action<T1, T2, Action<T, AdyenException>> func, T1 arg1, T2 arg2)
        {
            T taskRes = default(T);
            Exception taskEx = null;
            var finished = new ManualResetEvent(false);
            func(arg1, arg2, (T result, AdyenException ex) =>
            {
                taskRes = result;
                taskEx = ex;
                finished.Set();
            });
            return Task.Run(() =>
            {
                finished.WaitOne();
                if (taskEx != null)
                {
                    if (taskEx is AggregateException) { throw (taskEx as AggregateException).Flatten(); }
                    else { throw taskEx; }
                }
                return taskRes;
            });
        }

        public static Task<T> CallbackToTask<T, T1, T2, T3>(Action<T1, T2, T3, Action<T, AdyenException>> func, T1 arg1, T2 arg2, T3 arg3)
        {
            T taskRes = default(T);
            Exception taskEx = null;
            var finished = new ManualResetEvent(false);
            func(arg1, arg2, arg3, (T result, AdyenException ex) =>
            {
                taskRes = result;
                taskEx = ex;
                finished.Set();
            });
            return Task.Run(() =>
            {
                finished.WaitOne();
                if (taskEx != null)
                {
                    if (taskEx is AggregateException) { throw (taskEx as AggregateException).Flatten(); }
                    else { throw taskEx; }
                }
                return taskRes;
            });
        }
        public static Task<T> CallbackToTask<T, T1, T2, T3, T4>(Action<T1, T2, T3, T4, Action<T, AdyenException>> func, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            T taskRes = default(T);
            Exception taskEx = null;
            var finished = new ManualResetEvent(false);
            func(arg1, arg2, arg3, arg4, (T result, AdyenException ex) =>
            {
                taskRes = result;
                taskEx = ex;
                finished.Set();
            });
            return Task.Run(() =>
            {
                finished.WaitOne();
                if (taskEx != null)
                {
                    if (taskEx is AggregateException) { throw (taskEx as AggregateException).Flatten(); }
                    else { throw taskEx; }
                }
                return taskRes;
            });
        }
    }
}
