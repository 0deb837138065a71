/*
 * Only Idle is given a value, so the other states follow as 1 to 4.
 */
namespace TelneNex
{
  public enum OperationStatus
    {
      Idle =0,
      SelectAnotherBook ,
      SendRequestToRefreshBookSummary,
      NotUsed,
      LogonManually

    }
}
