namespace Melberel.Mobile.Interfaces
{
    /// <summary>What SystemManager offers to code that only knows the interface (UnitySystemUtil.HostSystemManager).</summary>
    public interface ISystemManager
    {
        /// <summary>
        /// Both IDs are read-write, so any holder of the interface can change the selection.
        /// </summary>
        int SelectedBookID { get; set; }
        int SelectedUnitID { get; set; }
        void Initialize();
        void SendTestInternetConnectionRequest();
    }
}
