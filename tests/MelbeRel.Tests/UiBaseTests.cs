// The UI base types (Scripts/Base): conversions, string helpers, the main-thread queue, log formatting and the
// numbers other code relies on (GameReport.PlayMode, GameReportType rows, fingering ids).
using System;
using System.Threading;
using Melberel.Mobile.Util;
using Xunit;

namespace MelbeRel.Tests
{
    public class UiBaseTests
    {
        [Fact]
        public void SafeConvert_MissingOrBadValuesGiveZeroAndFalse()
        {
            Assert.Equal(12, SafeConvert.ToInt32("12"));
            Assert.Equal(0, SafeConvert.ToInt32(null));
            Assert.Equal(0, SafeConvert.ToInt32("x"));
            Assert.True(SafeConvert.ToBoolean("1"));
            Assert.True(SafeConvert.ToBoolean("true"));
            Assert.False(SafeConvert.ToBoolean(null));
            Assert.False(SafeConvert.ToBoolean("0"));
        }

        [Fact]
        public void StringExts_CutSplitAndClean()
        {
            Assert.Equal("abc", "abcdef".EnsureLessThan(3));
            Assert.Equal("ab", StringExts.EnsureLessThan("ab", 30));
            Assert.Null(StringExts.EnsureLessThan(null, 3));
            Assert.Equal(new[] { 1, 2, 3, 4, 4, 3, 2, 1 }, "1;2;3;4;4;3;2;1".SplitToIntArray(";"));
            Assert.Empty(StringExts.SplitToIntArray("", ";"));
            Assert.Equal("<p>a b</p>", "<p>a&nbsp;b\u0001</p>".ReplacePowerUIUnrecognizeText());
        }

        [Fact]
        public void LogUtil_FormatIsSafe()
        {
            Assert.Equal("null", LogUtil.Format(null, null));
            Assert.Equal("a {0}", LogUtil.Format("a {0}", new object[0]));
            Assert.Equal("a 1", LogUtil.Format("a {0}", new object[] { 1 }));
            Assert.StartsWith("a {x}", LogUtil.Format("a {x}", new object[] { 1 }));
            LogUtil.D("T", null);
            LogUtil.W("T", "{0}", (object)null);
            LogUtil.E("T", "bad {", 1);
        }

        [Fact]
        public void Loom_RunsActionsFromOtherThreadsOnDrainInOrder()
        {
            Loom.Clear();
            string log = "";
            Thread t = new Thread(() => { Loom.QueueOnMainThread(() => log += "a"); Loom.QueueOnMainThread(() => log += "b"); });
            t.Start();
            t.Join();
            Assert.Equal("", log);
            Loom.QueueOnMainThread(() => { log += "c"; Loom.QueueOnMainThread(() => log += "d"); });
            Loom.QueueOnMainThread(() => { throw new InvalidOperationException("ignored"); });
            Loom.DrainQueue();
            Assert.Equal("abc", log);
            Loom.DrainQueue();
            Assert.Equal("abcd", log);
        }

        [Fact]
        public void Enums_HaveTheNumbersTheCodeStores()
        {
            Assert.Equal(5, (int)ScreenCommand.StartPianoClassical);
            Assert.Equal(6, (int)ScreenCommand.StartPianoArcade);
            Assert.Equal(8, (int)ScreenCommand.StartPianoArcadePlus);
            Assert.Equal(1, (int)GameReportType.Times);
            Assert.Equal(8, (int)GameReportType.HighScoreArcadePlus);
            Assert.Equal(10, (int)GameReportType.SingleGameDone);
            Assert.Equal(ScreenPage.Progress, ScreenPage.UploadProgress);
            for (FingeringMode m = FingeringMode.Mode1234; m < FingeringMode.Random; m++)
                Assert.Equal(m.ToString().Replace("Mode", ""), ScreenPiano.ModeSequences[(int)m].Replace(";", ""));
            Assert.Equal(16, (int)FingeringMode.Random);
        }
    }
}
