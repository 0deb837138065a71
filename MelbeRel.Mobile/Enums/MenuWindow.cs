/*
 * Window codes run from ActivityZero at 0 to ActivityEnd at 11, with the screens in between;
 * Recognize stands apart at 1001.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 菜单列表窗口
    /// </summary>
    public enum MenuWindow {
        ActivityZero = 0,
        Main = 1,
        Logon = 2,
        Register = 3,
        BooktypeList = 4,
        BookList = 5,
        BookSummary = 6,
        Progress = 7,
        ContactToCSR = 8,
        AddWeibo = 9,
        Settings = 10,
        ActivityEnd = 11,
        Recognize = 1001
    }
}
