/*
 * Logon kinds, with Unknown at 0 and four ways of logging on numbered 1 to 4.
 */
namespace TelneNex
{
    public enum LogonType
    {
        Unknown = 0,
        CookieLogon = 1,
        ManualLogon = 2,
        TimeoutCookieLogon = 3,
        RegisterLogon = 4
    }
}
