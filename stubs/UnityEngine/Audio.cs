// Stand-in for Unity's audio: AudioClip (sample buffer), AudioSource (no sound output; its play position `time`
// follows the real clock while playing; at the clip's end, loop off, it stops and time is 0 again, as in Unity) and Microphone (one stand-in device whose clip
// fills, as real time passes, with generated samples: a low sine tone plus a little noise).
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: lengthSamples, channels and frequency must be above 0");
            AudioClip clip = new AudioClip { samples = lengthSamples, channels = channels, frequency = frequency };
            clip.name = name;
            clip.data = new float[(long)lengthSamples * channels];
            return clip;
        }

        /// <summary>Copies samples from offsetSamples on into buffer (interleaved), wrapping round the clip's end.</summary>
        public bool GetData(float[] buffer, int offsetSamples)
        {
            if (destroyed || buffer == null) return false;
            Microphone.Fill(this);
            int start = (int)(((long)offsetSamples * channels) % data.Length);
            for (int i = 0; i < buffer.Length; i++) buffer[i] = data[(start + i) % data.Length];
            return true;
        }

        /// <summary>Copies buffer (interleaved) into the clip from offsetSamples on, wrapping round the clip's end.</summary>
        public bool SetData(float[] buffer, int offsetSamples)
        {
            if (destroyed || buffer == null) return false;
            int start = (int)(((long)offsetSamples * channels) % data.Length);
            for (int i = 0; i < buffer.Length; i++) data[(start + i) % data.Length] = buffer[i];
            return true;
        }

        internal void Write(long frame, float value)
        {
            long i = (frame % samples) * channels;
            for (int c = 0; c < channels; c++) data[i + c] = value;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private AudioClip audioClip;
        private float volumeValue = 1f;
        private bool playing, paused;
        private float basePosition;   // clip position (seconds) when playing last (re)started
        private float startedAt;      // Time.realtimeSinceStartup then
        private float oneShotEnd = -1f;

        public bool loop { get; set; }
        public float volume { get { return volumeValue; } set { volumeValue = Mathf.Clamp(value, 0f, 1f); } }

        public AudioClip clip
        {
            get { return audioClip; }
            set
            {
                if (ReferenceEquals(value, audioClip)) return;
                Stop();
                audioClip = value;
            }
        }

        private float Elapsed { get { return playing && !paused ? Time.realtimeSinceStartup - startedAt : 0f; } }

        // like Unity: a clip that played to its end (loop off) stops, and time goes back to 0
        private void CheckEnded()
        {
            if (playing && !paused && !loop && audioClip != null && basePosition + Elapsed >= audioClip.length)
            {
                playing = false;
                basePosition = 0f;
            }
        }

        /// <summary>Play position in seconds: advances with the real clock while playing.</summary>
        public float time
        {
            get
            {
                CheckEnded();
                if (audioClip == null) return 0f;
                float pos = basePosition + Elapsed, len = audioClip.length;
                return loop && len > 0 ? pos % len : Math.Min(pos, len);
            }
            set
            {
                CheckEnded();
                float len = audioClip == null ? 0f : audioClip.length;
                basePosition = Mathf.Clamp(value, 0f, len);
                startedAt = Time.realtimeSinceStartup;
            }
        }

        public bool isPlaying
        {
            get
            {
                if (oneShotEnd >= 0 && Time.realtimeSinceStartup < oneShotEnd) return true;
                CheckEnded();
                return audioClip != null && playing && !paused;
            }
        }

        /// <summary>A paused or stopped source plays on from `time`; a playing one starts over.</summary>
        public void Play()
        {
            CheckEnded();
            if (audioClip == null) return;
            float pos = playing && !paused ? 0f : time;
            if (!loop && pos >= audioClip.length) pos = 0f;
            basePosition = pos;
            playing = true;
            paused = false;
            startedAt = Time.realtimeSinceStartup;
        }

        public void Pause()
        {
            if (!playing || paused) return;
            basePosition = time;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Time.realtimeSinceStartup;
        }

        public void Stop()
        {
            playing = paused = false;
            basePosition = 0f;
            oneShotEnd = -1f;
        }

        /// <summary>Plays a clip over the source's own; isPlaying stays true while it sounds.</summary>
        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null) return;
            oneShotEnd = Math.Max(oneShotEnd, Time.realtimeSinceStartup + oneShot.length);
        }
    }

    public static class Microphone
    {
        private const string DeviceName = "Stand-in Microphone";
        private static AudioClip recordingClip;
        private static bool recording, looping;
        private static float startedAt;
        private static long written;
        private static readonly System.Random noise = new System.Random();

        internal static void Reset()
        {
            recording = false;
            recordingClip = null;
        }

        public static string[] devices { get { return new string[] { DeviceName }; } }

        private static void CheckDevice(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName) && deviceName != DeviceName)
                throw new ArgumentException("Microphone: no device named " + deviceName);
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            CheckDevice(deviceName);
            if (frequency <= 0) frequency = 44100;
            recordingClip = AudioClip.Create("Microphone", Math.Max(1, lengthSec) * frequency, 1, frequency, false);
            looping = loop;
            written = 0;
            startedAt = Time.realtimeSinceStartup;
            recording = true;
            return recordingClip;
        }

        public static void End(string deviceName)
        {
            CheckDevice(deviceName);
            if (recordingClip != null) Fill(recordingClip);
            recording = false;
        }

        public static bool IsRecording(string deviceName) { CheckDevice(deviceName); return recording; }

        /// <summary>The write position in the recording clip, in samples; 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            CheckDevice(deviceName);
            if (!recording) return 0;
            Fill(recordingClip);
            return (int)(written % recordingClip.samples);
        }

        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            CheckDevice(deviceName);
            minFreq = 8000;
            maxFreq = 48000;
        }

        /// <summary>Writes the samples the device "heard" since the last fill: a 220 Hz sine at 0.3 plus noise of 0.05.</summary>
        internal static void Fill(AudioClip clip)
        {
            if (!recording || !ReferenceEquals(clip, recordingClip) || clip.destroyed) return;
            int freq = clip.frequency;
            long target = (long)((Time.realtimeSinceStartup - startedAt) * freq);
            if (!looping) target = Math.Min(target, clip.samples);
            if (target - written > clip.samples) written = target - clip.samples;
            for (long n = written; n < target; n++)
            {
                double t = (double)n / freq;
                float v = (float)(0.3 * Math.Sin(2 * Math.PI * 220 * t) + 0.05 * (noise.NextDouble() * 2 - 1));
                clip.Write(n, v);
            }
            written = target;
            if (!looping && written >= clip.samples) recording = false;
        }
    }
}
