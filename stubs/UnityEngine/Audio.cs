// Stand-in for the Unity engine: sound clips, sources, the listener and the project's resources.
// There is no sound device: each sound that starts or stops is reported to the host instead. It is
// not Unity's code.
using System;
using System.IO;
using NAudio.Wave;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        /// <summary>
        /// Samples are interleaved by channel; the offset counts frames.
        /// </summary>
        public void SetData(float[] data, int offsetSamples) =>
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));

        public void GetData(float[] data, int offsetSamples) =>
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
    }

    public sealed class AudioListener : Component
    {
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Host.SoundStarted?.Invoke(clip, volume * AudioListener.volume, loop);
        }

        public void Stop()
        {
            if (!isPlaying) return;
            isPlaying = false;
            Host.SoundStopped?.Invoke(clip);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale) =>
            Host.SoundStarted?.Invoke(clip, volumeScale * volume * AudioListener.volume, false);
    }

    public static class Resources
    {
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };

        /// <summary>
        /// The project's resources are WAV recordings (16-bit PCM) in Resources/ under the current
        /// folder: path + ".wav" becomes a clip named after the file, or null when there is none.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine("Resources", path + ".wav");
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file)) return null;
            using var reader = new WaveFileReader(file);
            WaveFormat format = reader.WaveFormat;
            var samples = new float[reader.SampleCount * format.Channels];
            ISampleProvider provider = reader.ToSampleProvider();
            for (int read = 0, count = 1; read < samples.Length && count > 0; read += count) count = provider.Read(samples.AsSpan(read));
            var clip = AudioClip.Create(Path.GetFileNameWithoutExtension(file), (int)reader.SampleCount, format.Channels, format.SampleRate, false);
            clip.SetData(samples, 0);
            return clip as T;
        }
    }
}
