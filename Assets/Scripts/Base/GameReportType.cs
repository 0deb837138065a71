/// <summary>
/// The statistics of ScreenGameReport, 1..8 in the order of ScreenGameReport.GetReportsTypes();
/// SingleGameDone is the report of the game just finished (ScreenPiano passes CommandInt=10).
/// </summary>
public enum GameReportType
{
    Times = 1,
    Fingering = 2,
    Failed = 3,
    OverSpeed = 4,
    TapCount = 5,
    HighScoreClassical = 6,
    HighScoreArcade = 7,
    HighScoreArcadePlus = 8,
    /// <summary>
    /// 10, not 9, so it stays apart from the 1..8 run of statistics.
    /// </summary>
    SingleGameDone = 10
}
