/*
 * Runs work off the calling thread: on a new background thread, as a long-running background task
 * whose Task is returned, or on the UI thread through the SynchronizationContext that the UI's
 * start sets (inline when there is none). A UI action that fails is logged with its owner.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Utilities
{
    public static class Run
    {
        private static readonly ILog Logger = LogManager.GetLogger("Run");

        public static SynchronizationContext UiContext { get; set; }

        public static void OnBackgroundThread(Action action)
        {
            new Thread(() => action()) { IsBackground = true }.Start();
        }

        public static Task OnBackgroundTask(Action action)
        {
            return Task.Factory.StartNew(action, TaskCreationOptions.LongRunning);
        }

        public static void OnUiThread(object owner, Action action)
        {
            void Guarded(object state)
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Logger.Error($"{owner}: {ex.Message}", ex);
                }
            }

            if (UiContext == null)
                Guarded(null);
            else
                UiContext.Post(Guarded, null);
        }
    }
}
