/*
 * Keeps the user's latest microphone recording of a song as a local recording. On a background
 * thread it copies the WAV, encodes it to MP3, and writes both files under LocalFileDir/Karaoke.
 * It then inserts a Karaoke row with both relative paths and answers ScreenProgress on the main
 * thread. Server requests come from the inherited BaseLogonedActivityLogic.
 */
using System;
using System.IO;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using MelbeRel.Mobile.Utilities;
using Melberel.Mobile.Util;

namespace Melberel.Mobile.Logic
{
    /// <summary>The logic ToolbarRoot.MainActivityLogic holds: the server requests, and keeping the user's recordings.</summary>
    public class MainActivityLogic : BaseLogonedActivityLogic
    {
        private const string TAG = "MainActivityLogic";

        /// <summary>Folder of the recordings, relative to UnitySystemUtil.LocalFileDir.</summary>
        public const string KaraokeFolder = "Karaoke";

        /// <summary>
        /// Keeps the last recording (UnitySystemUtil.LocalRecordWavFile) of a song: encodes it to MP3 (progress in
        /// Mp3StreamHelper.ConvertedPercent), copies both files under LocalFileDir/Karaoke and stores a Karaoke row
        /// (Show for singing, Practise for tapping) with status Recorded; answers ScreenProgress.Instance.OnSaveKaraokeResponse(result, local id).
        /// </summary>
        public void SaveKaraokeToDB(KaraokeType type, Song song, int timeUsed)
        {
            // The source path is read on the calling thread, before the background work begins.
            string wav = UnitySystemUtil.LocalRecordWavFile;
            RunInBackground("SaveKaraokeToDB", () =>
            {
                if (song == null || string.IsNullOrEmpty(wav) || !File.Exists(wav))
                {
                    AnswerSaveKaraoke(ConstantData.ACTION_RESULT_NO, 0);
                    return;
                }
                string dir = Path.Combine(UnitySystemUtil.LocalFileDir, KaraokeFolder);
                Directory.CreateDirectory(dir);
                // For karaoke id 42 this names the files Karaoke/ followed by a 17-digit UTC time,
                // "_42", and then .wav or .mp3. The millisecond time keeps repeated saves of one
                // song apart.
                string stamp = DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "_" + song.KaraokeID;
                // The paths are stored relative to LocalFileDir, so the rows stay valid if that
                // root moves.
                string wavRel = Path.Combine(KaraokeFolder, stamp + ".wav");
                string mp3Rel = Path.Combine(KaraokeFolder, stamp + ".mp3");

                File.Copy(wav, Path.Combine(UnitySystemUtil.LocalFileDir, wavRel), true);
                // The MP3 is encoded from the original recording, not the copy. An empty or null
                // result answers "NO" and no row is stored.
                byte[] mp3 = Mp3StreamHelper.EncodeWavFileToMP3Bytes(wav, 16);
                if (mp3 == null || mp3.Length == 0)
                {
                    AnswerSaveKaraoke(ConstantData.ACTION_RESULT_NO, 0);
                    return;
                }
                File.WriteAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, mp3Rel), mp3);

                Karaoke k = new Karaoke
                {
                    KaraokeID = song.KaraokeID,
                    SongID = song.SongID,
                    SongName = song.Name,
                    SongNameEn = song.NameEn,
                    Type = (int)type,
                    Status = (int)KaraokeStatus.Recorded,
                    AudioPath = mp3Rel,
                    WavPath = wavRel,
                    TimeUsed = timeUsed,
                    EnterTime = DateTime.UtcNow
                };
                using (SongDatabase db = new SongDatabase())
                {
                    // After KaraokeCreate, k.ID is read and sent to the screen as the recording's
                    // local id.
                    db.KaraokeCreate(k);
                }
                // The percentage is set to 1 only after the row is stored, so a full bar means the
                // recording is kept.
                Mp3StreamHelper.ConvertedPercent = 1;
                LogUtil.D(TAG, "SaveKaraokeToDB() kept recording {0} of {1} as {2}.", k.ID, song.Name, mp3Rel);
                AnswerSaveKaraoke(ConstantData.ACTION_RESULT_OK, k.ID);
            }, ex => AnswerSaveKaraoke(ConstantData.ACTION_RESULT_NO, 0));
        }

        private static void AnswerSaveKaraoke(string result, int code)
        {
            Loom.QueueOnMainThread(() => ScreenProgress.Instance.OnSaveKaraokeResponse(result, code));
        }
    }
}
