/*
 * Book data request kinds are numbered 1 to 4, and no member is 0.
 */
namespace TelneNex
{
    public enum GetBookDataType
    {
        InitiateBook = 1,
        GetSummary = 2,
        SwitchBook = 3,
        AutoLogon = 4
    }
}
