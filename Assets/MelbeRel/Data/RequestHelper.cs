namespace MelbeRel.Mobile.Utilities
{
    /// <summary>Progress (0..1) of the HTTP call in flight: download of an answer, upload of a request.</summary>
    public static class RequestHelper
    {
        /// <summary>
        /// Marked volatile so a value written on one thread is seen by readers on other threads
        /// without locks. Float reads and writes are atomic.
        /// </summary>
        private static volatile float responseProgress;
        private static volatile float requestProgress;

        public static float ResponseProgress { get { return responseProgress; } set { responseProgress = value; } }

        public static float RequestProgress { get { return requestProgress; } set { requestProgress = value; } }
    }
}
