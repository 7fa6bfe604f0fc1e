// Plain stand-in for the Unity engine, not Unity's code: clips, sources and resources. There is
// no speaker: a source that plays writes "sound <clip name>" on standard output.
using System;
using System.IO;
using System.Text;

namespace UnityEngine {
    public class AudioClip : Object {
        public float length { get; private set; }

        /// <summary>A silent clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }

        /// <summary>Reads the length from a WAV file's header.</summary>
        internal static AudioClip Read(string file) {
            byte[] data = File.ReadAllBytes(file);
            int byteRate = 1;
            var clip = new AudioClip { name = Path.GetFileNameWithoutExtension(file) };
            for (int chunk = 12; chunk + 8 <= data.Length; chunk += 8 + BitConverter.ToInt32(data, chunk + 4)) {
                string id = Encoding.ASCII.GetString(data, chunk, 4);
                if (id == "fmt ") {
                    byteRate = BitConverter.ToInt32(data, chunk + 16);
                }
                else if (id == "data") {
                    clip.length = (float)BitConverter.ToInt32(data, chunk + 4) / byteRate;
                }
            }
            return clip;
        }
    }

    public static class Resources {
        /// <summary>Resources/&lt;path&gt;.wav beside the program, or null.</summary>
        public static Object Load(string path) {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            return File.Exists(file) ? AudioClip.Read(file) : null;
        }
    }

    /// <summary>Plays until its clip's length has passed or it is stopped; a looping source plays on.</summary>
    public class AudioSource : Behaviour {
        private bool m_playing;
        private float m_startTime;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public int priority { get; set; } = 128;

        public bool isPlaying {
            get { return m_playing && clip != null && (loop || Time.time - m_startTime < clip.length); }
        }

        public void Play() {
            m_playing = true;
            m_startTime = Time.time;
            if (clip != null) {
                Console.WriteLine("sound " + clip.name);
            }
        }

        public void Stop() { m_playing = false; }
    }
}
