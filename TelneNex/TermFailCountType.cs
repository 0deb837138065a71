/*
 * Fail counts run 0 to 3, with VIPWord at 99 and EasyWord at 255 set apart.
 */
namespace TelneNex
{
    public enum TermFailCountType
    {
        AlreadyGrasped = 0,
        Wrong1Time = 1,
        Wrong2Times = 2,
        Wrong3AndMoreTimes = 3,
        VIPWord=99,
        EasyWord=255

    }
}
