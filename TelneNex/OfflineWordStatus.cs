/*
 * Offline word states run 0 to 2, and All is -1, below every state.
 */
namespace TelneNex
{
    public enum OfflineWordStatus
    {
        All = -1,
        Initial = 0,
        Modified = 1,
        Submitted = 2
    }
}
