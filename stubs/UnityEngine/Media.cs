// Stand-in for the Unity engine's media and device parts: textures (real PNG encode and decode),
// sprites, Resources, audio (silent), text and sprite renderers, materials, the animator, particle
// systems, and the Android Java bridge, which prints the call it would make.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine {
    public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }

    public class Texture2D : Object {
        public int width, height;
        public TextureFormat format;
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The mipmap argument is ignored, and every texture keeps a single level of Color pixels
        /// whatever the format; Unity builds mipmaps when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
            this.format = format;
            Resize(width, height);
        }
        void Resize(int w, int h) {
            width = w;
            height = h;
            pixels = Enumerable.Repeat(Color.black, w * h).ToArray();
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped here, while Unity clamps or repeats them
        /// according to the texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) {
            return pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        }
        public void SetPixel(int x, int y, Color c) {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c;
        }
        public Color[] GetPixels(int miplevel = 0) { return (Color[])pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
        public void SetPixels(Color[] colors, int miplevel = 0) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color GetPixelBilinear(float u, float v) {
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x = (int)Math.Floor(fx), y = (int)Math.Floor(fy);
            float tx = fx - x, ty = fy - y;
            Color bottom = Color.Lerp(GetPixel(x, y), GetPixel(x + 1, y), tx);
            Color top = Color.Lerp(GetPixel(x, y + 1), GetPixel(x + 1, y + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }
        /// <summary>The screen is never drawn here, so what is read is a blank black screen.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) {
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++) SetPixel(destX + i, destY + j, Color.black);
        }
        /// <summary>
        /// Empty here, because nothing is ever uploaded to a GPU; in Unity, pixel changes are not
        /// used for rendering until Apply is called.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG() {
            byte[] raw = new byte[height * (width * 4 + 1)];
            int k = 0;
            for (int y = height - 1; y >= 0; y--) {
                raw[k++] = 0;
                for (int x = 0; x < width; x++) {
                    Color c = pixels[y * width + x];
                    foreach (float f in new[] { c.r, c.g, c.b, c.a }) raw[k++] = (byte)Math.Round(Mathf.Clamp01(f) * 255);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            Chunk(png, "IHDR", header);
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true)) z.Write(raw);
            Chunk(png, "IDAT", packed.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>
        /// Only PNG data is accepted here; Unity's LoadImage also decodes JPG data.
        /// </summary>
        public bool LoadImage(byte[] data) {
            if (data == null || data.Length < 8 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int pos = 8, colorType = 6;
            MemoryStream idat = new MemoryStream();
            while (pos + 8 <= data.Length) {
                int length = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IHDR") {
                    Resize(ReadInt(data, pos + 8), ReadInt(data, pos + 12));
                    if (data[pos + 16] != 8) return false;
                    colorType = data[pos + 17];
                } else if (type == "IDAT") {
                    idat.Write(data, pos + 8, length);
                }
                pos += length + 12;
            }
            int channels = colorType == 6 ? 4 : colorType == 2 ? 3 : colorType == 4 ? 2 : 1;
            MemoryStream raw = new MemoryStream();
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            byte[] bytes = raw.ToArray();
            int stride = width * channels;
            byte[] previous = new byte[stride], line = new byte[stride];
            for (int row = 0; row < height; row++) {
                int filter = bytes[row * (stride + 1)];
                for (int i = 0; i < stride; i++) {
                    int a = i >= channels ? line[i - channels] : 0, b = previous[i], c = i >= channels ? previous[i - channels] : 0;
                    int v = bytes[row * (stride + 1) + 1 + i];
                    int predictor = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? Paeth(a, b, c) : 0;
                    line[i] = (byte)(v + predictor);
                }
                for (int x = 0; x < width; x++) {
                    int o = x * channels;
                    float r = line[o] / 255f, g = channels >= 3 ? line[o + 1] / 255f : r, bl = channels >= 3 ? line[o + 2] / 255f : r;
                    float al = channels == 4 ? line[o + 3] / 255f : channels == 2 ? line[o + 1] / 255f : 1f;
                    pixels[(height - 1 - row) * width + x] = new Color(r, g, bl, al);
                }
                byte[] swap = previous; previous = line; line = swap;
            }
            return true;
        }

        static int Paeth(int a, int b, int c) {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static int ReadInt(byte[] d, int o) { return d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]; }
        static void WriteInt(byte[] d, int o, int v) { d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] body) {
            byte[] head = new byte[4];
            WriteInt(head, 0, body.Length);
            s.Write(head);
            byte[] typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(body).ToArray();
            s.Write(typed);
            uint crc = 0xffffffff;
            foreach (byte b in typed) {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            WriteInt(head, 0, (int)~crc);
            s.Write(head);
        }
    }

    public class Sprite : Object {
        public Texture2D texture;
        public Rect rect;
        /// <summary>
        /// The pivot and pixelsPerUnit arguments are ignored; Unity uses them for the sprite's
        /// origin and its size in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class TextAsset : Object {
        public byte[] bytes;
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    public static class Resources {
        /// <summary>
        /// Only .bytes and .txt files in a Resources folder beside the program are found, and they
        /// always come back as a TextAsset; Unity loads any asset type from Resources, so a texture
        /// or audio path gives null here.
        /// </summary>
        public static Object Load(string path) {
            foreach (string ending in new[] { ".bytes", ".txt" }) {
                string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ending);
                if (File.Exists(file)) return new TextAsset { name = path, bytes = File.ReadAllBytes(file) };
            }
            return null;
        }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool isPlaying;
        public static AudioClip lastPlayedClip;
        /// <summary>
        /// Play only sets the flag, which stays true until Stop is called; in Unity, isPlaying
        /// turns false again once a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// This only records the clip; Unity creates a temporary object with an audio source at the
        /// position and plays the clip there.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { lastPlayedClip = clip; }
    }

    public static class AudioListener {
        internal static float current = 1f;
        /// <summary>Prints the volume the game sets, as the device would play it.</summary>
        public static float volume {
            get { return current; }
            set {
                current = value;
                Console.WriteLine("Audio: volume " + value);
            }
        }
    }

    public class Animator : Behaviour {
        public float speed = 1f;
    }

    public class Shader : Object {
        /// <summary>
        /// This always returns a new shader; Unity returns null for a name it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object {
        public Color color = Color.white;
        public Shader shader;
    }

    public class Renderer : Component {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public Material sharedMaterial = new Material();
    }

    public class SpriteRenderer : Renderer {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystem : Component { }

    public class TextMesh : Component {
        public string text = "";
    }

    public class GUIText : Behaviour {
        public string text = "";
    }

    public class AndroidJavaObject {
        protected string className;
        public AndroidJavaObject(string className, params object[] args) {
            this.className = className;
            if (!(this is AndroidJavaClass)) Console.WriteLine("Java: new " + className + "(" + Join(args) + ")");
        }
        protected static string Join(object[] args) { return string.Join(", ", args.Select(a => a?.ToString() ?? "null")); }
        public void Call(string methodName, params object[] args) {
            Console.WriteLine("Java: " + className + "." + methodName + "(" + Join(args) + ")");
        }
        public override string ToString() { return className; }
    }

    public class AndroidJavaClass : AndroidJavaObject {
        public AndroidJavaClass(string className) : base(className) { }
        /// <summary>
        /// This returns an object named by the class and field, and Call on it only prints; Unity
        /// reads the Java static field itself.
        /// </summary>
        public T GetStatic<T>(string fieldName) where T : AndroidJavaObject {
            return (T)(object)new AndroidJavaClass(className + "." + fieldName);
        }
    }
}
