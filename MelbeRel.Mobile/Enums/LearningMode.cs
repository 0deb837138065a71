/*
 * Learning modes are numbered 1 to 3, with Unknown at 0 as the default value.
 */
namespace MelbeRel.Mobile.Enums {

    /// <summary>
    /// MelbeRelMobile.LearningMode
    /// </summary>
    public enum LearningMode {
        Unknown                 = 0,
        ReciteBook              = 1,
        WordPictureDictionary   = 2,
        OralEnglish             = 3
    }
}
