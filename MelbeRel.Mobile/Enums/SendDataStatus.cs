namespace MelbeRel.Mobile.Enums {

    /// <summary>
    /// Initial is zero, so a default value has not been sent yet.
    /// </summary>
    public enum SendDataStatus {
        /// <summary>
        /// 初始化
        /// </summary>
        Initial = 0,
        /// <summary>
        /// 正常
        /// </summary>
        Normal = 1,
        /// <summary>
        /// 发送失败
        /// </summary>
        SentFailed = 2

    }
}
