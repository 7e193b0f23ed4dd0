/*
 * Runs work off the calling thread: on a new background thread, or as a long-running background
 * task whose Task is returned.
 */
using System;
using System.Threading.Tasks;

namespace Utilities
{
    public static class Run
    {
        public static Task OnBackgroundTask(Action action)
        {
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
        }
    }
}
