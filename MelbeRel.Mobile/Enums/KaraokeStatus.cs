/*
 * Karaoke states fall in two groups, 0 to 2 and 10 to 12, with All set apart at 99.
 */
namespace MelbeRel.Mobile.Enums {

    public enum KaraokeStatus {
        Unpublished         = 0,
        Published           = 1,
        BackingTrack        = 2,
        Recorded            = 10,
        Uploaded            = 11,
        UploadedFailed      = 12,
        All                 = 99
    }
}
