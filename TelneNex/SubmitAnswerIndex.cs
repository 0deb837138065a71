/*
 * Answer submit positions, where Initial is 1 and the others are 90 to 92.
 */
namespace TelneNex
{
    public enum SubmitAnswerIndex
    {
        Initial = 1,
        InMiddleOf = 90,
        FirstHalf = 91,
        SecondHalf = 92


    }
}
