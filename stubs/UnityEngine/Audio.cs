// Stand-in for the Unity engine: audio clips, audio sources (nothing is heard) and the microphone fed by MIC_WAV.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>Samples kept as floats, channels interleaved; reads and writes past the end wrap around.</summary>
    public sealed class AudioClip : Object
    {
        float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels]
            };
        }

        public bool GetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0, start = offsetSamples * channels; i < buffer.Length && data.Length > 0; i++)
            {
                buffer[i] = data[Wrap(start + i)];
            }
            return data.Length > 0;
        }

        public bool SetData(float[] buffer, int offsetSamples)
        {
            for (int i = 0, start = offsetSamples * channels; i < buffer.Length && data.Length > 0; i++)
            {
                data[Wrap(start + i)] = buffer[i];
            }
            return data.Length > 0;
        }

        int Wrap(int i) => (i % data.Length + data.Length) % data.Length;
    }

    public sealed class AudioSource : Behaviour
    {
        [NonSerialized]
        bool playing;
        [NonSerialized]
        double startTime;

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;

        /// <summary>The last clip given to PlayOneShot (stand-in only, so the tests can read it).</summary>
        public AudioClip lastOneShot { get; private set; }

        /// <summary>True after Play while looping, or for the clip's length in game time.</summary>
        public bool isPlaying => playing && clip && (loop || Runtime.now - startTime < clip.length);

        public void Play()
        {
            playing = true;
            startTime = Runtime.now;
        }

        public void Stop() => playing = false;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        /// <summary>
        /// Only stores the clip in lastOneShot and ignores volumeScale; Unity's PlayOneShot plays
        /// the clip once at the source's volume scaled by volumeScale.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => lastOneShot = clip;

        void OnEnable()
        {
            if (playOnAwake && clip)
            {
                Play();
            }
        }

        void OnDisable() => Stop();
    }

    /// <summary>One device; a recording loops MIC_WAV (or silence) and its position follows real time.</summary>
    public static class Microphone
    {
        static readonly Dictionary<string, (AudioClip clip, Stopwatch watch, bool loop)> recordings =
            new Dictionary<string, (AudioClip, Stopwatch, bool)>();

        /// <summary>
        /// A single fixed device name is reported, whatever hardware exists; Unity lists the
        /// recording devices it finds.
        /// </summary>
        public static string[] devices => new[] { "Microphone" };

        static string Key(string device) => string.IsNullOrEmpty(device) ? devices[0] : device;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            // The whole clip is filled at once from MIC_WAV before any time passes, whereas in
            // Unity samples reach the clip only as recording goes on.
            AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            float[] wav = ReadWav(Environment.GetEnvironmentVariable("MIC_WAV"), frequency);
            if (wav != null && wav.Length > 0)
            {
                var fill = new float[clip.samples];
                for (int i = 0; i < fill.Length; i++)
                {
                    fill[i] = wav[i % wav.Length];
                }
                clip.SetData(fill, 0);
            }
            recordings[Key(deviceName)] = (clip, Stopwatch.StartNew(), loop);
            return clip;
        }

        /// <summary>Samples recorded since Start (elapsed seconds times frequency), modulo the clip when looping.</summary>
        public static int GetPosition(string deviceName)
        {
            if (!recordings.TryGetValue(Key(deviceName), out var r))
            {
                return 0;
            }
            long s = (long)(r.watch.Elapsed.TotalSeconds * r.clip.frequency);
            return (int)(r.loop ? s % r.clip.samples : Math.Min(s, r.clip.samples));
        }

        static float[] ReadWav(string path, int frequency)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return null;
            }
            byte[] b = File.ReadAllBytes(path);
            int channels = 1, rate = frequency, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                pos += 8;
                if (id == "fmt ")
                {
                    channels = Math.Max(1, (int)BitConverter.ToInt16(b, pos + 2));
                    rate = BitConverter.ToInt32(b, pos + 4);
                }
                else if (id == "data")
                {
                    int count = Math.Min(size, b.Length - pos) / (2 * channels);
                    var src = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        src[i] = BitConverter.ToInt16(b, pos + i * 2 * channels) / 32768f;
                    }
                    var dst = new float[(int)((long)count * frequency / rate)];
                    for (int i = 0; i < dst.Length; i++)
                    {
                        double s = (double)i * rate / frequency;
                        int k = (int)s;
                        float f = (float)(s - k);
                        dst[i] = src[k] * (1 - f) + src[Math.Min(k + 1, count - 1)] * f;
                    }
                    return dst;
                }
                pos += size + (size & 1);
            }
            return null;
        }
    }
}
