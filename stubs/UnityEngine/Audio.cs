// Stand-in for the Unity engine's audio (UnityEngine.AudioClip, AudioSource), not the real engine: no sound
// is heard; clips keep their samples and a source only keeps time, so isPlaying ends with the clip.
namespace UnityEngine
{
    /// <summary>Keeps its samples, interleaved by channel.</summary>
    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>In seconds.</summary>
        public float length => (float)samples / frequency;

        private AudioClip()
        {
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>offsetSamples counts sample frames (one per channel group).</summary>
        public bool SetData(float[] values, int offsetSamples)
        {
            System.Array.Copy(values, 0, data, offsetSamples * channels, System.Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    /// <summary>
    /// Plays nothing aloud: it keeps the playing time of its clip and of its one-shots, and stops by
    /// itself when they end, unless it loops.
    /// </summary>
    public class AudioSource : Behaviour
    {
        // Sources that had their first frame; a table, not a field, so that a copy of a source starts afresh.
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<AudioSource, object> Awoken = new();

        private bool playing;
        private float oneShotLeft;

        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public float dopplerLevel = 1f;
        /// <summary>Seconds into the clip.</summary>
        public float time;

        /// <summary>The last clip given to PlayOneShot (stand-in only, for tests).</summary>
        public AudioClip LastOneShot { get; private set; }

        public bool isPlaying => playing || oneShotLeft > 0f;

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            time = 0f;
        }

        public void Stop()
        {
            playing = false;
            time = 0f;
            oneShotLeft = 0f;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip == null) return;
            LastOneShot = clip;
            oneShotLeft = Mathf.Max(oneShotLeft, clip.length);
        }

        internal override void EngineTick(float dt)
        {
            // playOnAwake: the first frame stands for the engine's Awake.
            if (Awoken.TryAdd(this, null) && playOnAwake && enabled) Play();
            if (!enabled) return;
            oneShotLeft -= dt;
            if (!playing || clip == null) return;
            time += dt;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public enum AudioRolloffMode
    {
        Logarithmic = 0,
        Linear = 1,
    }
}
