// Engine stand-in (see Engine.cs): audio without sound devices. The microphone reads a WAV file
// named by Microphone.InputWavFile (silence without one); an AudioSource keeps every sample it
// plays in Played and can write them to a WAV file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal float[] data;
        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Copies data.Length values from offsetSamples*channels on, wrapping around the clip.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int n = this.data.Length, s = Mod((long)offsetSamples * channels, n);
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(s + i) % n];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int n = this.data.Length, s = Mod((long)offsetSamples * channels, n);
            for (int i = 0; i < data.Length; i++) this.data[(s + i) % n] = data[i];
            return true;
        }

        internal static int Mod(long v, int n) => (int)(((v % n) + n) % n);
    }

    /// <summary>One fake device "FakeMic" that loops the WAV file InputWavFile (first channel, resampled).</summary>
    public static class Microphone
    {
        public const string FakeDevice = "FakeMic";
        /// <summary>16-bit PCM WAV played into the microphone; null or missing gives silence.</summary>
        public static string InputWavFile;

        static AudioClip s_clip;
        static bool s_recording, s_loop;
        static int s_head, s_src;
        static double s_acc;
        static float[] s_input;

        /// <summary>
        /// Always lists just the one fake device, whereas Unity lists the machine's real capture
        /// devices.
        /// </summary>
        public static string[] devices => new[] { FakeDevice };
        static bool Known(string device) => string.IsNullOrEmpty(device) || device == FakeDevice;

        /// <summary>
        /// Both limits are always reported as zero. Unity uses that to mean any frequency is
        /// supported, and it reports a real device's own range when the device has one.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq) { minFreq = 0; maxFreq = 0; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Known(deviceName)) { Debug.LogError("Microphone.Start: no device named " + deviceName); return null; }
            if (lengthSec <= 0 || frequency <= 0) { Debug.LogError("Microphone.Start: bad length or frequency"); return null; }
            s_clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            s_recording = true; s_loop = loop; s_head = 0; s_src = 0; s_acc = 0;
            s_input = LoadInput(frequency);
            return s_clip;
        }

        public static void End(string deviceName) { if (Known(deviceName)) s_recording = false; }
        public static bool IsRecording(string deviceName) => Known(deviceName) && s_recording;
        public static int GetPosition(string deviceName) => Known(deviceName) && s_recording ? s_head : 0;

        static float[] LoadInput(int frequency)
        {
            if (string.IsNullOrEmpty(InputWavFile)) return null;
            if (!File.Exists(InputWavFile)) { Debug.LogWarning("Microphone: no file " + InputWavFile + ", recording silence"); return null; }
            var x = Wav.Resample(Wav.Read(InputWavFile, out int f), f, frequency);
            return x.Length == 0 ? null : x;
        }

        // Writes round(dt*frequency) samples (fraction carried over) at the head, wrapping.
        internal static void Advance(float dt)
        {
            if (!s_recording || s_clip == null) return;
            s_acc += (double)dt * s_clip.frequency;
            int n = Math.Max(0, (int)Math.Round(s_acc));
            s_acc -= n;
            for (int i = 0; i < n; i++)
            {
                s_clip.data[s_head] = s_input == null ? 0f : s_input[s_src];
                if (s_input != null) s_src = (s_src + 1) % s_input.Length;
                if (++s_head == s_clip.samples) { s_head = 0; if (!s_loop) { s_recording = false; break; } }
            }
        }

        internal static void Reset() { s_recording = false; s_clip = null; s_input = null; s_head = 0; s_acc = 0; }
    }

    /// <summary>Plays by simulated time: each frame the samples passed over (first channel, times volume) are appended to Played.</summary>
    public sealed class AudioSource : Behaviour
    {
        /// <summary>Where WriteOutput writes the mix of everything played.</summary>
        public static string OutputWavFile;
        static readonly List<AudioSource> s_heard = new List<AudioSource>();

        int m_pos;
        double m_acc;
        public readonly List<float> Played = new List<float>();
        public int PlayedFrequency { get; private set; }
        /// <summary>Simulated time of the first played sample.</summary>
        public double PlayedStart { get; private set; }

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        /// <summary>
        /// Stored but never read, so sources play at the same level wherever they are. In Unity
        /// this blends between 2D and 3D spatialised playback.
        /// </summary>
        public float spatialBlend { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public int timeSamples
        {
            get => m_pos;
            set => m_pos = clip ? AudioClip.Mod(value, clip.samples) : 0;
        }

        /// <summary>Plays from timeSamples (so Play after Pause resumes).</summary>
        public void Play() { if (clip) isPlaying = true; }
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; m_pos = 0; m_acc = 0; }
        /// <summary>
        /// An empty body: nothing is played or added to Played, whereas Unity plays the clip once
        /// over the source's current sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }

        internal void Advance(float dt)
        {
            if (!isPlaying) return;
            var c = clip;
            if (!c) { isPlaying = false; return; }
            m_acc += (double)dt * c.frequency;
            int n = (int)m_acc;
            m_acc -= n;
            if (n > 0 && Played.Count == 0) { PlayedStart = EngineLoop.clock - dt; if (!s_heard.Contains(this)) s_heard.Add(this); }
            PlayedFrequency = c.frequency;
            for (int i = 0; i < n; i++)
            {
                Played.Add(c.data[m_pos * c.channels] * volume);
                if (++m_pos >= c.samples) { m_pos = 0; if (!loop) { isPlaying = false; m_acc = 0; break; } }
            }
        }

        /// <summary>Writes to OutputWavFile the sum of every source that played, each placed at its start time, at the first one's frequency.</summary>
        public static void WriteOutput()
        {
            if (string.IsNullOrEmpty(OutputWavFile)) return;
            var srcs = s_heard.Where(s => s.Played.Count > 0).ToList();
            if (srcs.Count == 0) { Wav.Write(OutputWavFile, new float[0], 16000); return; }
            int f = srcs[0].PlayedFrequency;
            double t0 = srcs.Min(s => s.PlayedStart);
            var offsets = srcs.Select(s => (int)Math.Round((s.PlayedStart - t0) * f)).ToList();
            var mix = new float[srcs.Select((s, i) => offsets[i] + s.Played.Count).Max()];
            for (int i = 0; i < srcs.Count; i++)
                for (int j = 0; j < srcs[i].Played.Count; j++) mix[offsets[i] + j] += srcs[i].Played[j];
            Wav.Write(OutputWavFile, mix, f);
        }

        internal static void ResetAll() => s_heard.Clear();
    }

    /// <summary>16-bit PCM WAV files (public so hosts and tests can make tone files).</summary>
    public static class Wav
    {
        /// <summary>Reads a 16-bit PCM WAV and returns its first channel in [-1, 1).</summary>
        public static float[] Read(string path, out int frequency)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                if (Tag(r) != "RIFF") throw new InvalidDataException(path + ": not a RIFF file");
                r.ReadInt32();
                if (Tag(r) != "WAVE") throw new InvalidDataException(path + ": not a WAVE file");
                int channels = 0, bits = 0; frequency = 0;
                byte[] data = null;
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    string id = Tag(r);
                    int size = r.ReadInt32();
                    long next = r.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        int format = r.ReadInt16(); channels = r.ReadInt16(); frequency = r.ReadInt32();
                        r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16();
                        if (format != 1 || bits != 16) throw new InvalidDataException(path + ": only 16-bit PCM is read");
                    }
                    else if (id == "data") data = r.ReadBytes((int)Math.Min(size, r.BaseStream.Length - r.BaseStream.Position));
                    if (next > r.BaseStream.Length) break;
                    r.BaseStream.Position = next;
                }
                if (data == null || channels <= 0) throw new InvalidDataException(path + ": no fmt or data chunk");
                var x = new float[data.Length / (2 * channels)];
                for (int i = 0; i < x.Length; i++) x[i] = BitConverter.ToInt16(data, i * 2 * channels) / 32768f;
                return x;
            }
        }

        /// <summary>Writes samples (clamped to [-1, 1]) as a 16-bit PCM mono WAV.</summary>
        public static void Write(string path, float[] samples, int frequency)
        {
            using (var w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + samples.Length * 2);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(frequency); w.Write(frequency * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(samples.Length * 2);
                foreach (var s in samples) w.Write((short)Math.Round(Math.Clamp(s, -1f, 1f) * 32767f));
            }
        }

        /// <summary>Linear resampling of a looped signal (the last sample blends into the first).</summary>
        public static float[] Resample(float[] x, int from, int to)
        {
            if (from == to || x.Length == 0) return x;
            var y = new float[(int)Math.Round((double)x.Length * to / from)];
            for (int i = 0; i < y.Length; i++)
            {
                double p = (double)i * from / to;
                int j = (int)p;
                float a = x[j % x.Length], b = x[(j + 1) % x.Length];
                y[i] = a + (b - a) * (float)(p - j);
            }
            return y;
        }

        static string Tag(BinaryReader r) => Encoding.ASCII.GetString(r.ReadBytes(4));
    }
}
