// Stand-in for the Unity engine: Resources (registered assets, then text and .wav files under Resources/), TextAsset, attributes
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly byte[] data;

        internal TextAsset(byte[] bytes)
        {
            data = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(data); } }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset)
        {
            assets[path] = asset;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path, Type type)
        {
            Object found;
            if (!assets.TryGetValue(path, out found) || found == null)
            {
                found = FromFile(Path.Combine(AppContext.BaseDirectory, "Resources", path), type);
                if (found == null)
                {
                    return null;
                }
                found.name = Path.GetFileName(path);
                assets[path] = found;
            }
            return type.IsInstanceOfType(found) ? found : null;
        }

        /// <summary>
        /// Does nothing and returns nothing in this stub, unlike Unity, which unloads assets that
        /// nothing references and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets()
        {
        }

        internal static void Reset()
        {
            assets.Clear();
        }

        /// <summary>
        /// Only .wav audio and .json, .txt or .bytes text are found here, and a .wav is taken first
        /// unless a TextAsset is asked for; Unity also loads other imported formats, such as .ogg
        /// or .mp3 audio and .xml or .csv text.
        /// </summary>
        private static Object FromFile(string basePath, Type type)
        {
            if (type != typeof(TextAsset) && File.Exists(basePath + ".wav"))
            {
                return ReadWav(File.ReadAllBytes(basePath + ".wav"), Path.GetFileName(basePath));
            }
            foreach (string ext in new[] { ".json", ".txt", ".bytes" })
            {
                if (File.Exists(basePath + ext))
                {
                    return new TextAsset(File.ReadAllBytes(basePath + ext));
                }
            }
            return null;
        }

        // PCM WAV (8, 16, 24 or 32-bit integers, or 32-bit floats) read into an AudioClip with its samples.
        private static AudioClip ReadWav(byte[] b, string name)
        {
            int channels = 1, rate = 44100, bits = 16, format = 1, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                if (id == "fmt ")
                {
                    format = BitConverter.ToInt16(b, pos + 8);
                    channels = BitConverter.ToInt16(b, pos + 10);
                    rate = BitConverter.ToInt32(b, pos + 12);
                    bits = BitConverter.ToInt16(b, pos + 22);
                }
                else if (id == "data")
                {
                    int step = bits / 8, count = Math.Min(size, b.Length - pos - 8) / step;
                    float[] samples = new float[count];
                    for (int i = 0, o = pos + 8; i < count; i++, o += step)
                    {
                        samples[i] = format == 3 ? BitConverter.ToSingle(b, o)
                            : bits == 8 ? (b[o] - 128) / 128f
                            : bits == 16 ? BitConverter.ToInt16(b, o) / 32768f
                            : bits == 24 ? ((b[o] << 8 | b[o + 1] << 16 | b[o + 2] << 24) >> 8) / 8388608f
                            : BitConverter.ToInt32(b, o) / 2147483648f;
                    }
                    AudioClip clip = AudioClip.Create(name, count / channels, channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos += 8 + size + (size & 1);
            }
            return null;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here; Unity keeps it in the attribute's header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }
    }
}
