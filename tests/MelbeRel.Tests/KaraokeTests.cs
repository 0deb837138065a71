// Karaoke from the Player: Play (lyrics highlighted in time with the music, a tap pauses and resumes,
// the end plays the next selected song), SingInShow and SingInTap (the voice recorded while the song plays; the end
// shows the merge progress and keeps a WAV and an MP3 of the microphone's samples as a Karaoke row; a show is listed
// on the Shows tab of Play's song list, where a tap plays it back); then the rules the recordings rest on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelbeRel.Common;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using Melberel.Mobile.Util;
using PowerUI;
using Xunit;

using static MelbeRel.Tests.Game;

namespace MelbeRel.Tests
{
    [Collection("EngineHost")]
    public class KaraokeTests
    {
        static string Root(PlayerHost p) { return Until(p, s => s.StartsWith("== screen RootMenu") && !s.Contains("AlertDlg")); }

        static int CountHighlighted()
        {
            string html = UI.document.getElementById("KOLyricsLayer1").innerHTML + UI.document.getElementById("KOLyricsLayer2").innerHTML;
            // Splitting on the class gives one piece more than it has occurrences.
            return html.Split("ui-lyrics-word-on").Length - 1;
        }

        static Karaoke[] Recordings()
        {
            using (SongDatabase db = new SongDatabase())
                return db.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Show, KaraokeStatus.All)
                    .Concat(db.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Practise, KaraokeStatus.All))
                    .Select(s => db.KaraokeGetByKaraokeId(s.ID, false)).OrderBy(k => k.ID).ToArray();
        }

        /// <summary>The kept WAV: its seconds, after checking it holds the microphone stand-in's 220 Hz voice; and the MP3 beside it.</summary>
        static float CheckFiles(Karaoke k)
        {
            byte[] wav = File.ReadAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, k.WavPath));
            // Standard WAV offsets: the rate at 24, the data size at 40. Halving the size gives
            // the count of 16-bit mono samples.
            int rate = BitConverter.ToInt32(wav, 24), samples = BitConverter.ToInt32(wav, 40) / 2, rises = 0;
            bool low = false;
            // One rise is counted per swing from below -4000 to above 4000. The gap between the
            // two thresholds keeps noise near zero from counting, so rises match the cycles.
            for (int i = 0; i < samples; i++)
            {
                short v = BitConverter.ToInt16(wav, 44 + 2 * i);
                if (v < -4000) low = true;
                else if (v > 4000 && low) { rises++; low = false; }
            }
            float seconds = samples / (float)rate;
            // 220 Hz within 200..240 cycles per second.
            Assert.InRange(rises / seconds, 200f, 240f);
            byte[] mp3 = File.ReadAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, k.AudioPath));
            Assert.Equal(0xFF, mp3[0]);                                                                   // MPEG frame sync
            Assert.Equal(0xE0, mp3[1] & 0xE0);
            // 16 kbps is 2000 bytes/s. For example, 5 s allows 8000..14000 bytes.
            Assert.InRange(mp3.Length, (int)(seconds * 2000 * 0.8), (int)(seconds * 2000 * 1.3) + 1000);  // 16 kbps
            return seconds;
        }

        /// <summary>Root → Play → its song list's Shows tab: the screen listing the shows.</summary>
        static string Shows(PlayerHost p)
        {
            p.Run("click #ModePlay", "wait 0.5");
            return p.Run("click #ButtonShownSongs", "wait 0.3");
        }

        /// <summary>Taps 1..last tiles of song 1001 (default fingering 1234) after the start tile.</summary>
        static string TapTiles(PlayerHost p, int last)
        {
            p.Run("click key=start", "wait 0.3");
            string s = null;
            for (int n = 1; n <= last; n++)
                s = p.Run("click #row" + n + "_" + ((n - 1) % 4 + 1), n < last ? "wait 0.35" : "screen");
            return s;
        }

        [Fact]
        public void Play_HighlightsLyricsInTime_TapPausesAndResumes_EndPlaysNextSelectedSong()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            // Also downloads song 1002, so the two songs play one after the other.
            p.Run("click #ToDownloadedSongs", "wait 0.5", "click #UsageHelpDlg", "click #DownloadedSongsToDownload", "wait 1.5", "click rowid=1002");
            Until(p, s => s.Contains("== screen DownloadedSongs") && s.Contains("rowid=1002"), 8);
            p.Run("back", "wait 0.5");                                  // both songs selected

            string screen = PickSong(p, "ModePlay", "rowid=1002");      // the list: both songs, its Songs and Shows tabs
            Assert.Contains("rowid=1001", screen);
            Assert.Contains("#ButtonShownSongs", screen);
            screen = Opened(p, "Karaoke");                              // the second song, Two Tigers
            Assert.Contains("1 两 2 只", screen);                       // lyrics with their notes
            List<AudioClipKey> keys;
            using (SongDatabase db = new SongDatabase())
                keys = AudioClipKey.FromSections(db.SongSectionGetByKaraokeId(1002));

            p.Wait(2.5);
            float t1 = SystemManager.MusicInstance.GetAudioTime();
            int h1 = CountHighlighted();
            p.Wait(2);
            float t2 = SystemManager.MusicInstance.GetAudioTime();
            int h2 = CountHighlighted();
            // 2 s of clock time should move the song 1.5..2.6 s.
            Assert.True(t2 - t1 > 1.5f && t2 - t1 < 2.6f, "audio time " + t1 + " then " + t2);      // the song's time follows the clock
            Assert.True(h2 > h1 && h1 > 0, "highlighted words " + h1 + " then " + h2);
            // The highlight may lag the words started by t1 by up to 2, or lead them by 1.
            Assert.InRange(h1, keys.Count(k => k.StartTime <= t1) - 2, keys.Count(k => k.StartTime <= t1) + 1);   // the words sung by then
            Assert.InRange(h2, keys.Count(k => k.StartTime <= t2) - 2, keys.Count(k => k.StartTime <= t2) + 1);

            // a tap on the lyrics pauses the music, the highlight and the time stay; the next tap goes on
            Assert.Contains(V("PressLyricsToContinue"), p.Run("click #KOLyricsLayer1", "wait 0.3"));
            Assert.True(SystemManager.MusicInstance.IsMusicPaused);
            float t3 = SystemManager.MusicInstance.GetAudioTime();
            p.Wait(1);
            Assert.Equal(t3, SystemManager.MusicInstance.GetAudioTime(), 3);
            Assert.Equal(h2, CountHighlighted());
            Assert.DoesNotContain(V("PressLyricsToContinue"), p.Run("click #KOLyricsLayer1", "wait 1"));
            Assert.False(SystemManager.MusicInstance.IsMusicPaused);
            Assert.True(SystemManager.MusicInstance.GetAudioTime() > t3 + 0.5f);

            // the end: the last word is highlighted, then the next selected song (1001) loads and plays on the same screen
            int most = 0;
            // The highlight count peaks at the last word and drops when the next song loads, so
            // the maximum is tracked until 1001's lyrics show.
            screen = Until(p, s => { most = Math.Max(most, CountHighlighted()); return s.Contains("1 一 1 闪"); });
            // Only keys with text are words that can be highlighted.
            Assert.Equal(keys.Count(k => k.Text.Length > 0), most);
            Assert.Contains("== screen Karaoke ==", screen);
            p.Wait(2);
            Assert.True(SystemManager.MusicInstance.GetAudioTime() > 1f);
            Assert.True(CountHighlighted() > 0);
        }

        [Fact]
        public void SingInShow_RecordsTheVoice_MergesAndKeepsItOnTheShowsTab_TapPlaysItBack_LongPressDeletes()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Assert.Contains(V("RecordingFlag"), Open(p, "ModeSingInShow", "Karaoke"));
            Assert.True(SystemManager.MicrophoneInstance.IsRecording);
            float total = SystemManager.MusicInstance.TotalSeconds, end;
            using (SongDatabase db = new SongDatabase())
                end = AudioClipKey.FromSections(db.SongSectionGetByKaraokeId(1001)).Max(k => k.Text.Length > 0 ? k.StartTime + k.Duration : 0);

            string screen = Until(p, s => s.Contains("== screen Progress"));
            Assert.Contains(V("MergingNow"), screen);
            Root(p);
            Assert.False(SystemManager.MicrophoneInstance.IsRecording);
            Karaoke kept = Assert.Single(Recordings());
            Assert.Equal(1001, kept.KaraokeID);
            Assert.Equal((int)KaraokeType.Show, kept.Type);
            float seconds = CheckFiles(kept);
            Assert.InRange(seconds, end - 0.2f, total + 0.5f);          // the voice from the music's start to the end of the last word

            screen = Shows(p);
            Assert.Contains("[click rowid=" + kept.ID + "] Twinkle", screen);
            p.Command("click rowid=" + kept.ID);
            Opened(p, "Karaoke");                                       // plays the recording back with the lyrics
            p.Wait(1);
            // Playback runs the recording, so its length is the recording's length, not the
            // song's.
            Assert.Equal(seconds, SystemManager.MusicInstance.TotalSeconds, 2);
            Assert.True(SystemManager.MusicInstance.GetAudioTime() > 0.5f);
            Assert.False(SystemManager.MicrophoneInstance.IsRecording);
            Until(p, s => s.Contains("== screen DownloadedSongs"));    // its end returns to the list, on its Shows tab
            Assert.DoesNotContain("rowid=" + kept.ID, p.Run("hold rowid=" + kept.ID + " 1.5", "wait 0.1", "click #AlertDlgButton0", "wait 0.2"));
            Assert.Empty(Recordings());                                 // a long press deleted it
            ListToRoot(p);
            Open(p, "ModePlay", "Karaoke");                             // Play from the root: the song again, not the recording
            Assert.Equal(total, SystemManager.MusicInstance.TotalSeconds, 2);
        }

        [Fact]
        public void SingInTap_TapsPlayTheTilesWhileRecording_MergesAndKeepsItAsAPractice()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Assert.DoesNotContain("#ButtonShownSongs", PickSong(p, "ModeSingInTap"));   // the list without tabs
            Opened(p, "Piano");
            string screen = TapTiles(p, 14);
            Assert.Equal(14, SystemManager.MusicInstance.CurClipIndex);  // each tap played its part of the song, the last its last note
            Assert.Contains("== screen Progress", screen);              // the last tile ends the game: merge progress
            Assert.Contains(V("MergingNow"), screen);
            Root(p);
            Karaoke kept = Assert.Single(Recordings());
            Assert.Equal((int)KaraokeType.Practise, kept.Type);
            Assert.InRange(CheckFiles(kept), 4f, 8f);                   // from the start tile to the last one

            Assert.DoesNotContain("rowid=" + kept.ID, Shows(p));     // not a show (the game hides the Practised tab)
        }

        [Fact]
        public void Microphone_ASecondRecordingKeepsItsStart_AndOnceStoppedGivesItsMp3()
        {
            PlayerHost p = Game.Start();
            UniversalMicrophone mic = SystemManager.MicrophoneInstance;
            mic.StartRecording();
            p.Wait(0.5);
            mic.StopRecording();                                        // read half-way round the microphone's 1 s clip
            mic.StartRecording();
            mic.IsPaused = true;                                        // as Sing in show does until the music starts
            p.Wait(0.8);
            mic.IsPaused = false;
            p.Wait(0.4);
            mic.StopRecording();
            byte[] wav = File.ReadAllBytes(UnitySystemUtil.LocalRecordWavFile);
            // The second recording lasts 0.8 + 0.4 = 1.2 s. The range excludes the first 0.5 s and
            // includes the paused span.
            Assert.InRange(BitConverter.ToInt32(wav, 40) / 2f / BitConverter.ToInt32(wav, 24), 1.1f, 1.5f);   // from its start
            byte[] mp3 = mic.GetAudioData(false);
            Assert.Equal(0xFF, mp3[0]);                                 // MPEG frame sync
            // 1.2 s at about 2000 bytes/s is around 2400 bytes.
            Assert.InRange(mp3.Length, 1500, 4500);                     // 16 kbps
        }

        [Fact]
        public void Recording_KeptUnderTheModeThatRecorded_NothingKeptWithoutOne()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            // quitting SingInShow while it records keeps what was sung, as a show
            Open(p, "ModeSingInShow", "Karaoke");
            p.Wait(1.5);
            // Going back while recording asks first. Button 1 confirms the quit.
            Assert.Contains("#AlertDlgButton1", p.Run("back", "wait 0.2"));
            p.Run("click #AlertDlgButton1");
            Root(p);
            // What was sung before quitting is kept.
            Assert.Equal(new[] { (int)KaraokeType.Show }, Recordings().Select(k => k.Type).ToArray());

            // quitting SingInTap before the start tile records nothing and keeps nothing (no alert either)
            Open(p, "ModeSingInTap", "Piano");
            p.Run("back", "wait 0.2", "click #AlertDlgButton1", "wait 1");
            Assert.DoesNotContain("AlertDlg", ListToRoot(p));
            // Still only the show from before.
            Assert.Single(Recordings());

            // quitting SingInTap after a few taps keeps a practice, though a show was recorded before
            Open(p, "ModeSingInTap", "Piano");
            TapTiles(p, 3);
            Assert.True(SystemManager.MicrophoneInstance.IsRecording);
            p.Run("wait 0.5", "back", "wait 0.2", "click #AlertDlgButton1");
            Root(p);
            Assert.Equal(new[] { (int)KaraokeType.Show, (int)KaraokeType.Practise }, Recordings().Select(k => k.Type).ToArray());
        }
    }
}
