/*
 * Submit kinds; the values after Part follow on, so Initiate is 4 and OfflineWordsInitiate 5.
 */
namespace TelneNex
{  public enum SubmitAnswerType
    {
        Unknown = 0,
        Section = 1,
        Part = 2,
        SwitchToAnotherReviewType,
        Initiate,
        OfflineWordsInitiate
    }
}
