/*
 * Read flag for talks, where Read is 0 and the default, and Unread is 1.
 */
namespace TelneNex
{
    public enum UserReadTalkStatus
    {
        Read=0,
        Unread=1
    }
}
