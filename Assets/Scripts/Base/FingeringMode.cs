/// <summary>
/// Fingering patterns; the number is the fingering id (PlayerPrefs "Fingering") and the index of
/// ScreenPiano.ModeSequences, whose sequence the name spells. 16 is a random pattern.
/// </summary>
public enum FingeringMode
{
    /// <summary>
    /// The ids start at 1 and are kept in PlayerPrefs, so renumbering changes the pattern of a kept
    /// setting.
    /// </summary>
    Mode1234 = 1,
    Mode4321 = 2,
    Mode1324 = 3,
    Mode1342 = 4,
    Mode1423 = 5,
    Mode1243 = 6,
    Mode12344321 = 7,
    Mode12324232 = 8,
    Mode13242341 = 9,
    Mode11132224 = 10,
    Mode11332244 = 11,
    Mode14231432 = 12,
    Mode11234432 = 13,
    Mode12234332 = 14,
    Mode12331244 = 15,
    Random = 16
}
