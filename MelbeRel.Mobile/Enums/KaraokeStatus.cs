namespace MelbeRel.Mobile.Enums {

    public enum KaraokeStatus {
        Unpublished         = 0,
        Published           = 1,
        BackingTrack        = 2,
        Recorded            = 10,
        Uploaded            = 11,
        UploadedFailed      = 12,
        All                 = 99,
        // list scopes of the recordings lists: any status, to upload (recorded), to share (uploaded)
        Unavailable         = All,
        UploadedToServer    = Recorded,
        ShareShowToWeChat   = Uploaded
    }
}
