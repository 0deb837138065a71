using System;
using System.Collections.Generic;

namespace Melberel.Mobile.Util
{
    /// <summary>
    /// Runs actions on the main thread: any thread queues them, ToolbarRoot.Update runs them once a frame.
    /// </summary>
    public static class Loom
    {
        private const string TAG = "Loom";
        private static readonly object locker = new object();
        private static List<Action> queued = new List<Action>();
        private static List<Action> running = new List<Action>();

        public static void QueueOnMainThread(Action action)
        {
            if (action == null)
                return;
            // The lock is needed because any thread may add while the main thread swaps.
            lock (locker) {
                queued.Add(action);
            }
        }

        /// <summary>
        /// Runs the actions queued so far (those they queue run at the next call). Called on the main thread each frame.
        /// </summary>
        public static void DrainQueue()
        {
            lock (locker) {
                if (queued.Count == 0)
                    return;
                // The lists are swapped under the lock and run outside it, so an action can queue
                // another without blocking; that one lands in the new queued list and runs next
                // frame.
                List<Action> swap = running;
                running = queued;
                queued = swap;
            }
            for (int i = 0; i < running.Count; i++) {
                try {
                    running[i]();
                } catch (Exception e) {
                    LogUtil.E(TAG, "DrainQueue() action threw {0}: {1}\n{2}", e.GetType().Name, e.Message, e.StackTrace);
                }
            }
            // Only the main thread touches running, so it is cleared outside the lock.
            running.Clear();
        }

        /// <summary>Forgets every queued action (a new start of the game).</summary>
        public static void Clear()
        {
            lock (locker) {
                queued.Clear();
            }
        }
    }
}
