/*
 * Plays short synthesised sounds through one AudioSource: four fixed effect tones chosen by index,
 * any clip passed in, and piano keys whose tones are built on first use and kept per key.
 * Initialize finds or adds the AudioSource and builds the effect tones once; AudioSource,
 * PlaySound and PlayPianoKeyOfIndex call it when needed, so callers need not call it first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OmniPianoLogic
{
    /// <summary>
    /// Short sounds: the game's effect sounds by index, one-shot clips and piano keys.
    /// The sound clips are synthesised once (sine tones).
    /// </summary>
    public class AudioController : MonoBehaviour
    {
        private const int SampleRate = 22050;
        private AudioSource source;
        private AudioClip[] sounds;
        /// <summary>
        /// Piano key clips by key index, filled on first play so each key's tone is synthesised
        /// only once.
        /// </summary>
        private readonly Dictionary<int, AudioClip> pianoKeys = new Dictionary<int, AudioClip>();

        public void Initialize()
        {
            // An AudioSource already on the object is used before a new one is added.
            if (source == null)
                source = GetComponent<AudioSource>();
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();
            if (sounds == null)
            {
                // 0 click, 1 score tick, 2 success, 3 failure
                sounds = new AudioClip[] {
                    MakeTone("Sound0", 1000f, 0.05f),
                    MakeTone("Sound1", 1318.5f, 0.12f),
                    MakeTone("Sound2", 1568f, 0.3f),
                    MakeTone("Sound3", 220f, 0.4f)
                };
            }
        }

        public AudioSource AudioSource
        {
            get
            {
                if (source == null)
                    Initialize();
                return source;
            }
        }

        public void PlaySound(int index)
        {
            if (sounds == null)
                Initialize();
            // An index outside 0..3 plays nothing.
            if (index < 0 || index >= sounds.Length)
                return;
            AudioSource.PlayOneShot(sounds[index]);
        }

        public void PlayOneShotThisSound(AudioClip clip)
        {
            if (clip == null)
                return;
            AudioSource.PlayOneShot(clip);
        }

        public void StopPlayingSound()
        {
            AudioSource.Stop();
        }

        /// <summary>Plays key keyIndex (0-based) of an 88-key piano; key 48 is A4 = 440 Hz.</summary>
        public void PlayPianoKeyOfIndex(int keyIndex)
        {
            if (keyIndex < 0 || keyIndex > 87)
                return;
            AudioClip clip;
            if (!pianoKeys.TryGetValue(keyIndex, out clip))
            {
                // Equal temperament from A4: key 60 gives 440 × 2^(12/12) = 880 Hz, and key 39
                // gives 440 × 2^(-9/12) ≈ 261.6 Hz.
                float freq = 440f * (float)Math.Pow(2.0, (keyIndex - 48) / 12.0);
                clip = MakeTone("PianoKey" + keyIndex, freq, 0.6f);
                pianoKeys[keyIndex] = clip;
            }
            AudioSource.PlayOneShot(clip);
        }

        /// <summary>A sine tone of freq Hz that fades out over seconds.</summary>
        public static AudioClip MakeTone(string name, float freq, float seconds)
        {
            // 0.6 seconds at 22050 Hz gives 13230 samples on one mono channel.
            int count = (int)(SampleRate * seconds);
            float[] data = new float[count];
            for (int i = 0; i < count; i++)
            {
                // At half amplitude, the volume falls in a straight line from full at the first
                // sample to near zero at the last, so the tone dies away.
                float fade = 1f - (float)i / count;
                data[i] = 0.5f * fade * (float)Math.Sin(2 * Math.PI * freq * i / SampleRate);
            }
            AudioClip clip = AudioClip.Create(name, count, 1, SampleRate, false);
            clip.SetData(data, 0);
            return clip;
        }
    }
}
