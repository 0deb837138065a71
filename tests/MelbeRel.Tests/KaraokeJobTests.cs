// Jobs 17 and 18 from the Player: Play (the music plays and the lyrics are highlighted in time with it) and
// SingInShow (the voice is recorded while the backing track plays; the end keeps a WAV and an MP3 as a Karaoke row).
using System;
using System.Collections.Generic;
using System.IO;
using MelbeRel.Common;
using MelbeRel.Mobile.DB;
using Melberel.Mobile.Util;
using PowerUI;
using Xunit;

namespace MelbeRel.Tests
{
    public class KaraokeJobTests
    {
        private const int SongId = 1001;

        /// <summary>A new start with the first server song downloaded (and so selected), back on the root menu.</summary>
        private static PlayerHost StartWithDownloadedSong()
        {
            PlayerHost player = Game.StartWithDownloadedSong();
            Assert.Contains("== screen RootMenu ==", player.Screen());
            return player;
        }

        private static int CountHighlighted()
        {
            string html = UI.document.getElementById("KOLyricsLayer1").innerHTML + UI.document.getElementById("KOLyricsLayer2").innerHTML;
            int n = 0;
            for (int i = html.IndexOf("ui-lyrics-word-on"); i >= 0; i = html.IndexOf("ui-lyrics-word-on", i + 1)) n++;
            return n;
        }

        [Fact]
        public void Play_HighlightsTheLyricsInTimeWithTheMusic()
        {
            PlayerHost player = StartWithDownloadedSong();
            string screen = player.Run("click #ModePlay", "wait 3");
            Assert.Contains("== screen Karaoke ==", screen);
            Assert.Contains("一 1 闪", screen);                     // lyrics with their notes
            Assert.Equal(0, CountHighlighted());

            List<AudioClipKey> keys;
            using (SongDatabase db = new SongDatabase())
                keys = AudioClipKey.FromSections(db.SongSectionGetByKaraokeId(SongId));

            player.Run("click #UsageHelpDlg", "wait 2.5");
            float t1 = SystemManager.MusicInstance.GetAudioTime();
            int h1 = CountHighlighted();
            player.Wait(2);
            float t2 = SystemManager.MusicInstance.GetAudioTime();
            int h2 = CountHighlighted();

            Assert.True(t2 - t1 > 1.5f && t2 - t1 < 2.6f, "audio time " + t1 + " then " + t2 + ", highlighted " + h1 + " then " + h2);   // the song's time follows the clock
            Assert.True(h2 > h1 && h1 > 0, "highlighted words " + h1 + " then " + h2);
            Assert.InRange(h1, keys.FindAll(k => k.StartTime <= t1).Count - 2, keys.FindAll(k => k.StartTime <= t1).Count + 1);
            Assert.InRange(h2, keys.FindAll(k => k.StartTime <= t2).Count - 2, keys.FindAll(k => k.StartTime <= t2).Count + 1);

            // a tap on the lyrics pauses the music, the next one goes on
            player.Run("click #KOLyricsLayer1", "wait 0.3");
            Assert.True(SystemManager.MusicInstance.IsMusicPaused);
            float t3 = SystemManager.MusicInstance.GetAudioTime();
            player.Wait(1);
            Assert.Equal(t3, SystemManager.MusicInstance.GetAudioTime(), 3);
            Assert.Equal(h2, CountHighlighted());
            player.Run("click #KOLyricsLayer1", "wait 1");
            Assert.False(SystemManager.MusicInstance.IsMusicPaused);
            Assert.True(SystemManager.MusicInstance.GetAudioTime() > t3 + 0.5f);
        }

        [Fact]
        public void SingInShow_KeepsTheRecordingAsWavAndMp3()
        {
            PlayerHost player = StartWithDownloadedSong();
            player.Run("click #ModeSingInShow", "wait 3", "click #UsageHelpDlg", "wait 1");
            Assert.True(SystemManager.MicrophoneInstance.IsRecording);
            float total = SystemManager.MusicInstance.TotalSeconds;
            Assert.True(total > 3f);

            DateTime end = DateTime.UtcNow.AddSeconds(30);
            Karaoke kept = null;
            while (kept == null && DateTime.UtcNow < end)
            {
                player.Wait(1);
                using (SongDatabase db = new SongDatabase())
                    kept = db.KaraokeGetByKaraokeId(1, false);
            }
            Assert.NotNull(kept);
            Assert.Equal(SongId, kept.KaraokeID);
            Assert.False(SystemManager.MicrophoneInstance.IsRecording);

            byte[] wav = File.ReadAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, kept.WavPath));
            int rate = BitConverter.ToInt32(wav, 24);
            float seconds = BitConverter.ToInt32(wav, 40) / 2f / rate;
            Assert.InRange(seconds, 3f, total + 1f);                 // the voice from the music's start to the song's end
            byte[] mp3 = File.ReadAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, kept.AudioPath));
            Assert.Equal(0xFF, mp3[0]);
            Assert.Equal(0xE0, mp3[1] & 0xE0);
            Assert.InRange(mp3.Length, (int)(seconds * 16000 / 8 * 0.8), (int)(seconds * 16000 / 8 * 1.3));   // 16 kbps
        }
    }
}
