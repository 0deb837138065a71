using System;
using System.IO;
using UnityEngine;
using Melberel.Mobile.Util;

namespace MelbeRel.Mobile.Utilities
{
    /// <summary>
    /// 16-bit PCM WAV files: whole clips, or streamed chunk by chunk from the microphone with the silence
    /// before the first and after the last sound cut off (SaveAfterTrimSilenceBegin / Append / End).
    /// </summary>
    public static class WaveHelper
    {
        private const int HeaderSize = 44;
        /// <summary>Samples quieter than this (of full scale 1.0) count as silence.</summary>
        public const float SilenceThreshold = 0.02f;

        /// <summary>
        /// volatile lets a reader on another thread see the latest value written.
        /// </summary>
        private static volatile float convertedPercent;
        // streamed recording state (one recording at a time)
        private static bool soundFound;
        private static long dataBytes;
        private static long lastSoundEnd;

        /// <summary>Share (0..1) of the current conversion done.</summary>
        public static float ConvertedPercent
        {
            get { return convertedPercent; }
            set { convertedPercent = value; }
        }

        /// <summary>Writes the whole clip to path as a WAV file.</summary>
        public static void Save(string path, AudioClip clip)
        {
            FileHelper.SaveFileBinary(GetWaveFileBytes(clip), path);
        }

        /// <summary>The whole clip as the bytes of a WAV file.</summary>
        public static byte[] GetWaveFileBytes(AudioClip clip)
        {
            // Channels are interleaved, so a stereo clip of 1000 frames gives 2000 floats.
            float[] samples = new float[clip.samples * clip.channels];
            clip.GetData(samples, 0);
            using (MemoryStream ms = new MemoryStream(HeaderSize + samples.Length * 2))
            {
                // 44 zero bytes hold the header's place until the data length is known.
                ms.Write(new byte[HeaderSize], 0, HeaderSize);
                byte[] pcm = new byte[2];
                for (int i = 0; i < samples.Length; i++)
                {
                    WriteSample(pcm, 0, samples[i]);
                    ms.Write(pcm, 0, 2);
                    // Progress is updated once every 65536 samples, starting with 0 at the first
                    // sample.
                    if ((i & 0xFFFF) == 0)
                        ConvertedPercent = (float)i / samples.Length;
                }
                WriteHeader(ms, clip.frequency, clip.channels, samples.Length * 2);
                ConvertedPercent = 1f;
                return ms.ToArray();
            }
        }

        /// <summary>Starts a streamed WAV at path with the first chunk (leading silence dropped).</summary>
        public static FileStream SaveAfterTrimSilenceBegin(string path, float[] buf)
        {
            // The old file is deleted first, so a failed recording cannot leave the previous one
            // behind.
            FileHelper.Delete(path);
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            FileStream stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            stream.Write(new byte[HeaderSize], 0, HeaderSize);
            soundFound = false;
            dataBytes = 0;
            lastSoundEnd = 0;
            SaveAfterTrimSilenceAppend(stream, buf);
            return stream;
        }

        /// <summary>Adds a chunk to a streamed WAV; nothing is written until the first sound.</summary>
        public static void SaveAfterTrimSilenceAppend(FileStream stream, float[] buf)
        {
            if (stream == null || buf == null)
                return;
            byte[] pcm = new byte[buf.Length * 2];
            int n = 0;
            for (int i = 0; i < buf.Length; i++)
            {
                // A sample of exactly the threshold counts as sound.
                bool loud = Math.Abs(buf[i]) >= SilenceThreshold;
                // Only silence before the first sound is dropped. Quiet samples after it are
                // written, and End trims the trailing part.
                if (!soundFound && !loud)
                    continue;
                soundFound = true;
                WriteSample(pcm, n, buf[i]);
                n += 2;
                if (loud)
                    lastSoundEnd = dataBytes + n;
            }
            stream.Write(pcm, 0, n);
            dataBytes += n;
        }

        /// <summary>
        /// Ends a streamed WAV: cuts the silence after the last sound and writes the header. A recording that never
        /// held a sound (or never started) leaves no file, so callers see the recording failed.
        /// </summary>
        public static void SaveAfterTrimSilenceEnd(FileStream stream, float[] lastBuf, int frequency, int channels)
        {
            if (stream == null)
            {
                // With no stream, the default recording path is deleted, not a path given by the
                // caller.
                FileHelper.Delete(UnitySystemUtil.LocalRecordWavFile);
                ConvertedPercent = 1f;
                return;
            }
            // The final chunk is added before trimming; a null lastBuf adds nothing.
            SaveAfterTrimSilenceAppend(stream, lastBuf);
            string path = stream.Name;
            int blockAlign = Math.Max(1, channels) * 2;
            // Rounds up to a whole frame, then caps at the bytes written. For example, stereo has
            // blockAlign 4, so 1010 becomes 1012.
            long length = (lastSoundEnd + blockAlign - 1) / blockAlign * blockAlign;
            length = Math.Min(length, dataBytes);
            // This is 0 when no sample ever reached the threshold.
            if (length <= 0)
            {
                stream.Dispose();
                FileHelper.Delete(path);
                ConvertedPercent = 1f;
                return;
            }
            // Truncating first removes the trailing silence before the header records the data
            // length.
            stream.SetLength(HeaderSize + length);
            WriteHeader(stream, frequency, channels, length);
            stream.Dispose();
            soundFound = false;
            dataBytes = 0;
            lastSoundEnd = 0;
            ConvertedPercent = 1f;
        }

        /// <summary>A WAV file written here (16-bit PCM) as an AudioClip: a kept recording to play back.</summary>
        public static AudioClip Load(string path)
        {
            // Reads the fixed offsets of the 44-byte header that WriteHeader writes: channels at
            // 22, rate at 24 and data size at 40. For example, 88200 data bytes in mono give 44100
            // samples.
            byte[] b = File.ReadAllBytes(path);
            int channels = BitConverter.ToInt16(b, 22);
            float[] samples = new float[BitConverter.ToInt32(b, 40) / 2];
            for (int i = 0; i < samples.Length; i++)
                samples[i] = BitConverter.ToInt16(b, HeaderSize + i * 2) / 32768f;
            AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), samples.Length / channels, channels, BitConverter.ToInt32(b, 24), false);
            clip.SetData(samples, 0);
            return clip;
        }

        private static void WriteSample(byte[] dst, int offset, float sample)
        {
            if (sample > 1f) sample = 1f;
            if (sample < -1f) sample = -1f;
            // Values are clamped to ±1 so that the scaled value fits a short, with ±1 becoming
            // ±32767. The two bytes are stored low byte first.
            short v = (short)Math.Round(sample * 32767f);
            dst[offset] = (byte)(v & 0xFF);
            dst[offset + 1] = (byte)((v >> 8) & 0xFF);
        }

        private static void WriteHeader(Stream stream, int frequency, int channels, long dataLength)
        {
            stream.Seek(0, SeekOrigin.Begin);
            // The writer is not disposed, because disposing it would close the stream the caller
            // still owns.
            BinaryWriter w = new BinaryWriter(stream);
            // These chars are ASCII, so BinaryWriter's default UTF-8 encoding writes one byte per
            // char.
            w.Write(new char[] { 'R', 'I', 'F', 'F' });
            // The RIFF size excludes its own 8 bytes, which gives 36 + dataLength.
            w.Write((int)(HeaderSize - 8 + dataLength));
            w.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
            w.Write(16);
            w.Write((short)1);
            w.Write((short)channels);
            w.Write(frequency);
            // This is the byte rate. For example, 44100 Hz stereo gives 176400.
            w.Write(frequency * channels * 2);
            w.Write((short)(channels * 2));
            w.Write((short)16);
            w.Write(new char[] { 'd', 'a', 't', 'a' });
            w.Write((int)dataLength);
            w.Flush();
        }
    }
}
