// Stand-in for Unity's audio (AudioSource, AudioClip): no sound, only play state and clip length.
using System;

namespace UnityEngine
{
    public enum FFTWindow { Rectangular = 0, BlackmanHarris = 5 }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        internal AudioClip(string name, float length) { this.name = name; this.length = length; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip(name, (float)lengthSamples / frequency); }

        /// <summary>A clip from a WAV file: its length is data bytes / bytes per second (other formats are not read).</summary>
        internal static AudioClip FromWav(string name, byte[] wav)
        {
            int byteRate = 0, dataSize = 0;
            for (int p = 12; p + 8 <= wav.Length;)
            {
                string id = System.Text.Encoding.ASCII.GetString(wav, p, 4);
                int size = BitConverter.ToInt32(wav, p + 4);
                if (id == "fmt " && p + 16 <= wav.Length) byteRate = BitConverter.ToInt32(wav, p + 16);
                if (id == "data") { dataSize = Math.Min(size, wav.Length - p - 8); break; }
                p += 8 + size + (size & 1);
            }
            return new AudioClip(name, byteRate > 0 ? (float)dataSize / byteRate : 0f);
        }
    }

    /// <summary>Plays nothing: isPlaying is true from Play until clip.length seconds of game time have passed (or forever with loop).</summary>
    public sealed class AudioSource : Behaviour
    {
        AudioClip clipValue;
        bool playing, paused;
        float startTime, pausedPosition;

        public AudioClip clip
        {
            get { return clipValue; }
            set { if (!ReferenceEquals(value, clipValue)) { Stop(); clipValue = value; } }
        }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        float Elapsed { get { return paused ? pausedPosition : Time.time - startTime; } }

        public bool isPlaying
        {
            get { return playing && !paused && clipValue != null && (loop || Elapsed < clipValue.length); }
        }

        /// <summary>Starts the clip; after Pause it goes on from where it was paused, as in Unity.</summary>
        public void Play()
        {
            if (clipValue == null) return;
            startTime = Time.time - (paused ? pausedPosition : 0f);
            playing = true; paused = false;
        }
        public void Stop() { playing = false; paused = false; }
        public void Pause()
        {
            if (!isPlaying) return;
            pausedPosition = Elapsed; paused = true;
        }

        /// <summary>Silence: no samples are played, so the spectrum and output are all zero.</summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window) { Array.Clear(samples, 0, samples.Length); }
        public void GetOutputData(float[] samples, int channel) { Array.Clear(samples, 0, samples.Length); }
    }
}
