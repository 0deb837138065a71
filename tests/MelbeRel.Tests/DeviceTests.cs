// Tests of the device layer (DEVICE): song audio timing, recording to a silence-trimmed WAV and an MP3,
// the audio asset bundle, and the song's note streams as clip keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MelbeRel.Common;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Utilities;
using Melberel.Mobile.Util;
using OmniPianoLogic;
using UnityEngine;
using Xunit;

namespace MelbeRel.Tests
{
    [Collection("EngineHost")]
    public class DeviceTests
    {
        private static void RunFrames(double seconds)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            do { EngineHost.Frame(); Thread.Sleep(5); } while (DateTime.UtcNow < end);
        }

        private static AudioClip Tone(float seconds)
        {
            return AudioController.MakeTone("song", 440f, seconds);
        }

        [Fact]
        public void MusicController_PlaysPausesSeeksAndPlaysParts()
        {
            EngineHost.Reset();
            MusicController music = SystemManager.MusicInstance;
            music.SetCachedSound(Tone(5f));
            Assert.Equal(5f, music.TotalSeconds, 2);

            music.PlayCachedSound();
            RunFrames(0.3);
            float t = music.GetAudioTime();
            Assert.InRange(t, 0.2f, 0.6f);

            music.PauseMusicDirectly();
            Assert.True(music.IsMusicPaused);
            float paused = music.GetAudioTime();
            RunFrames(0.2);
            Assert.Equal(paused, music.GetAudioTime(), 3);

            music.UnpauseMusicMusicDirectly(false, false, 0f);   // karaoke: go on where it stopped
            Assert.False(music.IsMusicPaused);
            RunFrames(0.2);
            Assert.True(music.GetAudioTime() > paused + 0.1f);

            music.UnpauseMusicMusicDirectly(true, false, 3f);    // arcade: go on from the given time
            Assert.InRange(music.GetAudioTime(), 3f, 3.2f);

            // a tap in classical mode plays one note's part and stops at its end
            music.PlayStaticSoundWithOffset(1f, 0.2f, 4, true, false);
            Assert.Equal(4, music.CurClipIndex);
            RunFrames(0.5);
            Assert.InRange(music.GetAudioTime(), 1.15f, 1.3f);

            music.StopCachedSound();
            Assert.Equal(0f, music.GetAudioTime());
        }

        [Fact]
        public void WaveHelper_TrimsSilenceAtBothEnds()
        {
            string path = Path.Combine(Path.GetTempPath(), "melbe-trim-" + Guid.NewGuid() + ".wav");
            float[] silence = new float[512];
            float[] sound = new float[256];
            for (int i = 0; i < sound.Length; i++) sound[i] = 0.5f;
            FileStream s = WaveHelper.SaveAfterTrimSilenceBegin(path, silence);
            WaveHelper.SaveAfterTrimSilenceAppend(s, sound);
            WaveHelper.SaveAfterTrimSilenceAppend(s, silence);
            WaveHelper.SaveAfterTrimSilenceEnd(s, null, 16000, 1);

            byte[] wav = File.ReadAllBytes(path);
            Assert.Equal(44 + 256 * 2, wav.Length);
            Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
            Assert.Equal(256 * 2, BitConverter.ToInt32(wav, 40));
            File.Delete(path);

            // all silence: no file, the recording failed
            s = WaveHelper.SaveAfterTrimSilenceBegin(path, silence);
            WaveHelper.SaveAfterTrimSilenceEnd(s, null, 16000, 1);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void Microphone_RecordsWavAndMp3()
        {
            EngineHost.Reset();
            string dir = Path.Combine(Path.GetTempPath(), "melbe-rec-" + Guid.NewGuid());
            UnitySystemUtil.LocalRecordWavFile = Path.Combine(dir, "rec.wav");
            UnitySystemUtil.LocalRecordMp3File = Path.Combine(dir, "rec.mp3");
            try
            {
                UniversalMicrophone mic = SystemManager.MicrophoneInstance;
                bool stopped = false;
                mic.RecordingStoppedCallBack = () => stopped = true;
                mic.StartRecording();
                Assert.True(mic.IsRecording);
                RunFrames(1.5);
                mic.StopRecording();
                Assert.True(stopped);

                byte[] wav = File.ReadAllBytes(UnitySystemUtil.LocalRecordWavFile);
                int rate = BitConverter.ToInt32(wav, 24);
                int dataBytes = BitConverter.ToInt32(wav, 40);
                Assert.Equal(ConstantData.SampleRate, rate);
                Assert.Equal(wav.Length - 44, dataBytes);
                Assert.InRange(dataBytes / 2 / (float)rate, 0.8f, 1.6f);   // about the time recorded

                byte[] mp3 = Mp3StreamHelper.EncodeWavFileToMP3Bytes(UnitySystemUtil.LocalRecordWavFile, 16);
                FileHelper.SaveFileBinary(mp3, UnitySystemUtil.LocalRecordMp3File);
                Assert.Equal(1f, Mp3StreamHelper.ConvertedPercent);
                Assert.True(mp3.Length > 1000);
                Assert.Equal(0xFF, mp3[0]);                  // MPEG frame sync
                Assert.Equal(0xE0, mp3[1] & 0xE0);
                Assert.True(File.Exists(UnitySystemUtil.LocalRecordMp3File));
            }
            finally
            {
                UnitySystemUtil.LocalRecordWavFile = null;
                UnitySystemUtil.LocalRecordMp3File = null;
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void AssetBundleLoader_LoadsTheSongClipFromAZip()
        {
            EngineHost.Reset();
            AudioClip tone = Tone(1.5f);
            byte[] wav = WaveHelper.GetWaveFileBytes(tone);
            MemoryStream zipBytes = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
            using (Stream e = zip.CreateEntry("song1.wav").Open())
                e.Write(wav, 0, wav.Length);
            byte[] body = zipBytes.ToArray();

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener http = new HttpListener();
            http.Prefixes.Add("http://127.0.0.1:" + port + "/");
            http.Start();
            http.BeginGetContext(ar =>
            {
                HttpListenerContext ctx = http.EndGetContext(ar);
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
            }, null);
            try
            {
                AssetBundleLoader loader = new AssetBundleLoader();
                bool loaded = false;
                GameObject host = new GameObject("host");
                MusicController runner = host.AddComponent<MusicController>();
                runner.StartCoroutine(loader.LoadBundle<AudioClip>("http://127.0.0.1:" + port + "/ClientBin/Android/song1.zip",
                    1, "song1", string.Empty, false, () => loaded = true));
                DateTime end = DateTime.UtcNow.AddSeconds(10);
                while (!loaded && DateTime.UtcNow < end) { EngineHost.Frame(); Thread.Sleep(5); }

                Assert.True(loaded);
                AudioClip clip = loader.Obj as AudioClip;
                Assert.NotNull(clip);
                Assert.Equal(1.5f, clip.length, 2);
            }
            finally
            {
                http.Stop();
            }
        }

        [Fact]
        public void AudioClipKey_FromNoteStreams()
        {
            List<SongSection> sections = new List<SongSection> {
                new SongSection { ID = 1, SectionIndex = 0, Streams = "0.5,0.5,5,,0;1,0.5,5,,0" },
                new SongSection { ID = 2, SectionIndex = 1, Streams = "1.5,0.5,6,la,0;2,1,1c,li,2" }
            };
            List<AudioClipKey> keys = AudioClipKey.FromSections(sections);
            Assert.Equal(4, keys.Count);
            Assert.True(keys[0].IsFirstInSongSection);
            Assert.False(keys[1].IsFirstInSongSection);
            Assert.True(keys[2].IsFirstInSongSection);
            Assert.Equal(new[] { 0, 0, 1, 2 }, keys.ConvertAll(k => k.DistinctIndex).ToArray());
            Assert.Equal(2f, keys[3].StartTime);
            Assert.Equal(AudioClipKeyType.Tie, keys[3].KeyType);
            Assert.Equal(2, AudioClipKey.FirstLyricsIndex(keys));
            Assert.Equal(0, AudioClipKey.KeyOffsetOfSongKey("C"));
            Assert.Equal(2, AudioClipKey.KeyOffsetOfSongKey("D"));
            Assert.Equal(SongLanguage.Chinese, 1);
        }
    }
}
