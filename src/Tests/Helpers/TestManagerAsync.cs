/*
 * Runs async delegates to completion from synchronous code. Each delegate is started on the
 * default thread-pool scheduler, its inner task is unwrapped, and the caller blocks for the
 * result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GALMEZA.TestExecutive.Tests.Helpers
{
    public class TestManagerAsync
    {
        private static readonly TaskFactory _taskFactory = new(
            CancellationToken.None,
            TaskCreationOptions.None,
            TaskContinuationOptions.None,
            TaskScheduler.Default
        );

        public static void RunSync(Func<Task> func)
        {
            // The delegate starts on the thread pool, so its awaits do not resume on the caller's
            // synchronization context while this thread blocks. GetResult rethrows the original
            // exception instead of an AggregateException.
            _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }

        public static T RunSync<T>(Func<Task<T>> func)
        {
            return _taskFactory.StartNew(func).Unwrap().GetAwaiter().GetResult();
        }
    }
}
