using UnityEngine;

namespace OmniPianoLogic
{
    /// <summary>
    /// Plays the cached song clip: whole (autoplay modes) or part by part (a tap plays the part of one note).
    /// Time is the AudioSource's time.
    /// </summary>
    public class MusicController : MonoBehaviour
    {
        private AudioSource source;
        private bool isMusicPaused;
        private int curClipIndex;
        // end of the part started by PlayStaticSoundWithOffset; below 0 when the whole clip plays
        private float staticEndTime = -1f;

        public void Initialize()
        {
            if (source == null)
                source = GetComponent<AudioSource>();
            if (source == null)
                source = gameObject.AddComponent<AudioSource>();
            // Looping is off so that both whole and part plays stop at the clip end instead of
            // wrapping.
            source.loop = false;
        }

        private AudioSource Source
        {
            get
            {
                if (source == null)
                    Initialize();
                return source;
            }
        }

        public bool IsMusicPaused
        {
            get { return isMusicPaused; }
            set { isMusicPaused = value; }
        }

        public int CurClipIndex
        {
            get { return curClipIndex; }
            set { curClipIndex = value; }
        }

        /// <summary>Length of the cached clip in seconds, 0 when none.</summary>
        public float TotalSeconds
        {
            get { return Source.clip == null ? 0f : Source.clip.length; }
        }

        public void SetCachedSound(AudioClip clip)
        {
            Source.Stop();
            Source.clip = clip;
            // A new clip cancels any pending part end and resets the clip index.
            staticEndTime = -1f;
            curClipIndex = 0;
        }

        /// <summary>Plays the cached clip from its start.</summary>
        public void PlayCachedSound()
        {
            staticEndTime = -1f;
            isMusicPaused = false;
            if (Source.clip == null)
                return;
            Source.Stop();
            // The time is set explicitly so that a paused position is never resumed here.
            Source.time = 0f;
            Source.Play();
        }

        public void StopCachedSound()
        {
            staticEndTime = -1f;
            isMusicPaused = false;
            Source.Stop();
        }

        public void PauseMusicDirectly()
        {
            isMusicPaused = true;
            if (Source.isPlaying)
                Source.Pause();
        }

        /// <summary>
        /// Ends a pause. seekToStart: go on from startTime, else from where it stopped.
        /// isClassical: the taps play the music part by part, so only the pause flag is cleared.
        /// </summary>
        public void UnpauseMusicDirectly(bool seekToStart, bool isClassical, float startTime)
        {
            isMusicPaused = false;
            // In classical mode a paused source stays paused until the next tap plays its part.
            if (isClassical || Source.clip == null)
                return;
            // Any part end is cleared, so the music now plays on to the clip end.
            staticEndTime = -1f;
            if (seekToStart)
                Source.time = Mathf.Clamp(startTime, 0f, Source.clip.length);
            if (!Source.isPlaying)
                Source.Play();
        }

        /// <summary>
        /// Plays the part [startTime, startTime + duration) of the cached clip. The first note of a section
        /// starts at its own time; later notes (and taps that come too fast) go on from where the music is.
        /// </summary>
        public void PlayStaticSoundWithOffset(float startTime, float duration, int clipIndex, bool isFirstInSection, bool isPressTooFast)
        {
            curClipIndex = clipIndex;
            if (Source.clip == null || duration <= 0f)
                return;
            float now = Source.time;
            // The music is already in or before this note's part. Playing on without a seek avoids
            // an audible jump between notes in sequence.
            bool continues = Source.isPlaying && !isFirstInSection && now <= startTime + duration;
            if (isPressTooFast || continues)
            {
                // Max means a tap never shortens a running part: taps for 1.0 to 1.5 and then 1.5
                // to 2.0 play on to 2.0.
                staticEndTime = Mathf.Max(staticEndTime, startTime + duration);
            }
            else
            {
                // A seek happens for the first note of a section, for a stopped or paused source,
                // or when the music is already past this part.
                Source.Stop();
                Source.time = Mathf.Clamp(startTime, 0f, Source.clip.length);
                staticEndTime = startTime + duration;
            }
            // This also resumes a source paused by Update or PauseMusicDirectly.
            if (!Source.isPlaying)
                Source.Play();
        }

        /// <summary>Current time in the song clip (seconds).</summary>
        public float GetAudioTime()
        {
            return Source.time;
        }

        void Update()
        {
            // This reads the field rather than Source, so Update never adds an AudioSource. It is
            // checked once per frame, so the stop can pass the end by up to a frame.
            if (staticEndTime >= 0f && source != null && source.isPlaying && source.time >= staticEndTime)
            {
                // Pause, not Stop, so the time stays where it is and the next continuing note
                // plays on from here.
                source.Pause();
                staticEndTime = -1f;
            }
        }
    }
}
