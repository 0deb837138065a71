namespace Melberel.Mobile.Concurrent
{
    /// <summary>Download limit SystemManager tunes by network type (SystemManager.TestInternetConnection).</summary>
    public class ServerWordsThread
    {
        /// <summary>
        /// Static, and 0 until something assigns it.
        /// </summary>
        public static int MaxCountToDownloadInitialMedia;
    }

    /// <summary>Download limit SystemManager tunes by network type (SystemManager.TestInternetConnection).</summary>
    public class MediaDataScanThread
    {
        /// <summary>
        /// Also 0 until assigned.
        /// </summary>
        public static int MaxCountToDownloadOnce;
    }
}
