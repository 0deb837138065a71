/*
 * Talk states, where Deleted is 0 and so is also the default value.
 */
namespace MelbeRel.Mobile.Enums {
    public enum TalkStatus {
        Deleted             = 0,
        Initial             =1,
        Replied             = 2       
    }
}
