/*
 * Turns a 16-bit PCM WAV byte array into MP3 bytes through the native LAME library. ReadWavFormat
 * walks the RIFF chunks to find the channel count, the sample rate and where the samples lie. The
 * encoder is set up from those values, fed the samples in chunks of 8192 frames, flushed, and
 * closed in a finally block once it has been created. ConvertedPercent is reset at the start and
 * raised after each chunk; it is volatile so it can be read from another thread while encoding
 * runs.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace MelbeRel.Mobile.Utilities
{
    /// <summary>Encodes 16-bit PCM WAV to MP3 with LAME (Debian package libmp3lame0, libmp3lame.so.0).</summary>
    public static class Mp3StreamHelper
    {
        private const string Lame = "libmp3lame.so.0";
        /// <summary>
        /// LAME's mode value for mono, set only when the WAV has one channel.
        /// </summary>
        private const int MonoMode = 3;
        private const int FramesPerChunk = 8192;

        [DllImport(Lame)] private static extern IntPtr lame_init();
        [DllImport(Lame)] private static extern int lame_set_in_samplerate(IntPtr gfp, int rate);
        [DllImport(Lame)] private static extern int lame_set_num_channels(IntPtr gfp, int channels);
        [DllImport(Lame)] private static extern int lame_set_brate(IntPtr gfp, int kbps);
        [DllImport(Lame)] private static extern int lame_set_mode(IntPtr gfp, int mode);
        [DllImport(Lame)] private static extern int lame_set_bWriteVbrTag(IntPtr gfp, int write);
        [DllImport(Lame)] private static extern int lame_init_params(IntPtr gfp);
        [DllImport(Lame)] private static extern int lame_encode_buffer(IntPtr gfp, short[] left, short[] right, int nsamples, byte[] mp3buf, int mp3bufSize);
        [DllImport(Lame)] private static extern int lame_encode_buffer_interleaved(IntPtr gfp, short[] pcm, int nsamples, byte[] mp3buf, int mp3bufSize);
        [DllImport(Lame)] private static extern int lame_encode_flush(IntPtr gfp, byte[] mp3buf, int size);
        [DllImport(Lame)] private static extern int lame_close(IntPtr gfp);

        private static volatile float convertedPercent;

        /// <summary>Share (0..1) of the current encoding done.</summary>
        public static float ConvertedPercent
        {
            get { return convertedPercent; }
            set { convertedPercent = value; }
        }

        /// <summary>MP3 bytes of the WAV file at wavPath, at bitRate kbps.</summary>
        public static byte[] EncodeWavFileToMP3Bytes(string wavPath, int bitRate)
        {
            return EncodeWavBytesToMP3Bytes(File.ReadAllBytes(wavPath), bitRate);
        }

        /// <summary>MP3 bytes of a 16-bit PCM WAV (mono or stereo), at bitRate kbps.</summary>
        public static byte[] EncodeWavBytesToMP3Bytes(byte[] wav, int bitRate)
        {
            int channels, rate, dataOffset, dataLength;
            ReadWavFormat(wav, out channels, out rate, out dataOffset, out dataLength);
            // A frame is one sample per channel at two bytes each: 44100 data bytes of stereo give
            // 44100 / 4 = 11025 frames.
            int frames = dataLength / (2 * channels);
            ConvertedPercent = 0f;

            IntPtr gfp = lame_init();
            if (gfp == IntPtr.Zero)
                throw new InvalidOperationException("lame_init failed");
            try
            {
                lame_set_in_samplerate(gfp, rate);
                lame_set_num_channels(gfp, channels);
                lame_set_brate(gfp, bitRate);
                if (channels == 1)
                    lame_set_mode(gfp, MonoMode);
                lame_set_bWriteVbrTag(gfp, 0);
                if (lame_init_params(gfp) < 0)
                    throw new InvalidOperationException("lame_init_params failed");

                short[] pcm = new short[FramesPerChunk * channels];
                // LAME's worst case for n samples is 1.25 n + 7200 bytes, so 8192 frames need
                // 10240 + 7200 = 17440 bytes.
                byte[] mp3buf = new byte[FramesPerChunk * 5 / 4 + 7200];
                using (MemoryStream output = new MemoryStream())
                {
                    for (int done = 0; done < frames; )
                    {
                        int n = Math.Min(FramesPerChunk, frames - done);
                        // Raw bytes are copied straight into the shorts; the chunk for the next
                        // frames starts at dataOffset + done × 2 × channels.
                        Buffer.BlockCopy(wav, dataOffset + done * 2 * channels, pcm, 0, n * 2 * channels);
                        // Mono passes the same buffer as both left and right; stereo samples stay
                        // interleaved as they are in the WAV.
                        int written = channels == 1
                            ? lame_encode_buffer(gfp, pcm, pcm, n, mp3buf, mp3buf.Length)
                            : lame_encode_buffer_interleaved(gfp, pcm, n, mp3buf, mp3buf.Length);
                        if (written < 0)
                            throw new InvalidOperationException("lame_encode_buffer failed: " + written);
                        output.Write(mp3buf, 0, written);
                        done += n;
                        // Capped at 0.99 until the flush below has written the last frames, so 1
                        // shows only once the bytes are complete.
                        ConvertedPercent = 0.99f * done / frames;
                    }
                    // The flush writes out the frames LAME still holds; without it the end of the
                    // audio would be missing.
                    int last = lame_encode_flush(gfp, mp3buf, mp3buf.Length);
                    if (last > 0)
                        output.Write(mp3buf, 0, last);
                    ConvertedPercent = 1f;
                    return output.ToArray();
                }
            }
            finally
            {
                lame_close(gfp);
            }
        }

        private static void ReadWavFormat(byte[] wav, out int channels, out int rate, out int dataOffset, out int dataLength)
        {
            if (wav == null || wav.Length < 12 || wav[0] != 'R' || wav[1] != 'I' || wav[2] != 'F' || wav[3] != 'F'
                || wav[8] != 'W' || wav[9] != 'A' || wav[10] != 'V' || wav[11] != 'E')
                throw new InvalidDataException("not a WAV file");
            channels = 0; rate = 0; dataOffset = -1; dataLength = 0;
            int bits = 0;
            int pos = 12;
            while (pos + 8 <= wav.Length)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, pos, 4);
                int size = BitConverter.ToInt32(wav, pos + 4);
                if (id == "fmt ")
                {
                    // Format tag 1 is plain PCM; the offsets that follow are those of the standard
                    // fmt chunk: channels at +10, sample rate at +12, bits per sample at +22.
                    if (BitConverter.ToInt16(wav, pos + 8) != 1)
                        throw new InvalidDataException("WAV is not PCM");
                    channels = BitConverter.ToInt16(wav, pos + 10);
                    rate = BitConverter.ToInt32(wav, pos + 12);
                    bits = BitConverter.ToInt16(wav, pos + 22);
                }
                else if (id == "data")
                {
                    dataOffset = pos + 8;
                    // Clipped to the bytes present, so a truncated file encodes what it has
                    // instead of reading past the end.
                    dataLength = Math.Min(size, wav.Length - dataOffset);
                    // Chunks after data are not read, so a fmt chunk placed after data leaves
                    // channels at 0 and fails the check below.
                    break;
                }
                // Chunks are padded to an even length: a chunk of size 17 moves pos on by 8 + 17 +
                // 1 = 26.
                pos += 8 + size + (size & 1);
            }
            if (dataOffset < 0 || channels < 1 || channels > 2 || bits != 16 || rate <= 0)
                throw new InvalidDataException("WAV must be 16-bit PCM, mono or stereo");
        }
    }
}
