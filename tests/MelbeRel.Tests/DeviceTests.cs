// The recording's WAV: the microphone's chunks are streamed with the silence before the first and after
// the last sound cut off; a recording that never held a sound leaves no file, so the game reports it failed.
using System;
using System.IO;
using MelbeRel.Mobile.Utilities;
using Xunit;

namespace MelbeRel.Tests
{
    public class DeviceTests
    {
        [Fact]
        public void WaveHelper_TrimsSilenceAtBothEnds_SilentRecordingLeavesNoFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "melbe-trim-" + Guid.NewGuid() + ".wav");
            // 512 silent samples, and 256 at 0.5 amplitude.
            float[] silence = new float[512];
            float[] sound = new float[256];
            for (int i = 0; i < sound.Length; i++) sound[i] = 0.5f;
            FileStream s = WaveHelper.SaveAfterTrimSilenceBegin(path, silence);
            WaveHelper.SaveAfterTrimSilenceAppend(s, sound);
            WaveHelper.SaveAfterTrimSilenceAppend(s, silence);
            WaveHelper.SaveAfterTrimSilenceEnd(s, null, 16000, 1);

            byte[] wav = File.ReadAllBytes(path);
            // 44-byte header plus 256 samples × 2 bytes = 556 bytes. Both silent chunks are cut
            // and only the sound is kept.
            Assert.Equal(44 + 256 * 2, wav.Length);
            // Byte 24 of the header holds the sample rate and byte 40 the data size in bytes.
            Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
            Assert.Equal(256 * 2, BitConverter.ToInt32(wav, 40));
            File.Delete(path);

            // all silence: no file, the recording failed
            s = WaveHelper.SaveAfterTrimSilenceBegin(path, silence);
            WaveHelper.SaveAfterTrimSilenceEnd(s, null, 16000, 1);
            Assert.False(File.Exists(path));
        }
    }
}
