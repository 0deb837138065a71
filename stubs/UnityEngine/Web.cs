// Stand-in for Unity's WWW (real HTTP download with System.Net.Http, done on a worker so isDone turns true later),
// AssetBundle (here: a zip archive whose .wav entries are the AudioClip assets), Texture/Texture2D and
// ImageConversion.EncodeToPNG (a real PNG encoder for the texture's pixels).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : YieldInstruction, IDisposable
    {
        internal static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };

        private volatile bool done;
        private byte[] data;
        private string errorText;
        private long total, received;
        private AssetBundle bundle;

        public string url { get; private set; }

        public WWW(string url)
        {
            this.url = url;
            Task.Run(Download);
        }

        /// <summary>No cache in this stand-in: a plain download.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }

        private async Task Download()
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                    return;
                }
                using (HttpResponseMessage resp = await Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
                {
                    total = resp.Content.Headers.ContentLength ?? 0;
                    MemoryStream ms = new MemoryStream();
                    using (Stream s = await resp.Content.ReadAsStreamAsync())
                    {
                        byte[] buf = new byte[16384];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            received += n;
                        }
                    }
                    data = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) errorText = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            finally
            {
                done = true;
            }
        }

        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : total > 0 ? (float)received / total : 0f; } }
        public string error { get { return done ? errorText : null; } }
        public byte[] bytes { get { return done && data != null ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (bundle == null && done && errorText == null) bundle = AssetBundle.FromZip(data, url);
                return bundle;
            }
        }

        /// <summary>
        /// Only PNG data is read here. JPEG bytes make LoadImage return false, so the result stays
        /// the 8x8 all-white texture, whereas Unity decodes JPG as well.
        /// </summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(8, 8);
                t.LoadImage(bytes);
                return t;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, so a download in progress keeps running on its
        /// worker. Unity's Dispose aborts it.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class AssetBundle : Object
    {
        private readonly List<Object> assets = new List<Object>();

        /// <summary>Reads a zip: each .wav entry becomes an AudioClip named after the file (without extension).</summary>
        internal static AssetBundle FromZip(byte[] zipBytes, string source)
        {
            try
            {
                AssetBundle b = new AssetBundle();
                b.name = source;
                using (ZipArchive zip = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read))
                {
                    foreach (ZipArchiveEntry e in zip.Entries)
                    {
                        if (!e.Name.EndsWith(".wav", StringComparison.OrdinalIgnoreCase)) continue;
                        MemoryStream ms = new MemoryStream();
                        using (Stream s = e.Open()) s.CopyTo(ms);
                        b.assets.Add(Wav.Decode(Path.GetFileNameWithoutExtension(e.Name), ms.ToArray()));
                    }
                }
                return b;
            }
            catch (Exception e)
            {
                Debug.LogError("The AssetBundle '" + source + "' can't be loaded: " + e.Message);
                return null;
            }
        }

        public Object mainAsset { get { return assets.Count > 0 ? assets[0] : null; } }

        public Object LoadAsset(string name, Type type)
        {
            foreach (Object a in assets)
                if (type.IsInstanceOfType(a) && string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)) return a;
            return null;
        }

        public Object[] LoadAllAssets(Type type)
        {
            List<Object> list = new List<Object>();
            foreach (Object a in assets) if (type.IsInstanceOfType(a)) list.Add(a);
            return list.ToArray();
        }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object a in assets) Destroy(a);
            assets.Clear();
            Destroy(this);
        }
    }

    /// <summary>RIFF WAVE reader: PCM 8/16/24/32-bit and 32-bit float.</summary>
    internal static class Wav
    {
        internal static AudioClip Decode(string name, byte[] b)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                throw new InvalidDataException(name + " is not a WAV file");
            int format = 0, channels = 0, rate = 0, bits = 0, pos = 12;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                }
                else if (id == "data")
                {
                    size = Math.Min(size, b.Length - body);
                    int bytesPer = bits / 8;
                    if (channels <= 0 || bytesPer <= 0) throw new InvalidDataException(name + ": no fmt chunk before data");
                    int count = size / bytesPer;
                    float[] samples = new float[count];
                    for (int i = 0; i < count; i++)
                    {
                        int o = body + i * bytesPer;
                        if (format == 3 && bits == 32) samples[i] = BitConverter.ToSingle(b, o);
                        else if (bits == 8) samples[i] = (b[o] - 128) / 128f;
                        else if (bits == 16) samples[i] = BitConverter.ToInt16(b, o) / 32768f;
                        else if (bits == 24) samples[i] = ((b[o] | b[o + 1] << 8 | (sbyte)b[o + 2] << 16)) / 8388608f;
                        else if (bits == 32) samples[i] = BitConverter.ToInt32(b, o) / 2147483648f;
                        else throw new InvalidDataException(name + ": unsupported WAV format");
                    }
                    AudioClip clip = AudioClip.Create(name, Math.Max(1, count / channels), channels, rate, false);
                    clip.SetData(samples, 0);
                    return clip;
                }
                pos = body + size + (size & 1);
            }
            throw new InvalidDataException(name + ": WAV without data chunk");
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        internal byte[] rgba;   // width*height*4, top row first
        internal byte[] png;    // the PNG it was loaded from, if any

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            rgba = new byte[width * height * 4];
            for (int i = 0; i < rgba.Length; i++) rgba[i] = 255;
        }

        /// <summary>Takes a PNG: its size comes from the header and EncodeToPNG gives the same bytes back.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG signature and the header size are checked; the pixels are never decoded
            // and rgba is dropped. Unity's LoadImage decodes the pixels and also accepts JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G')
                return false;
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            png = data;
            rgba = null;
            return true;
        }
    }

    public static class ImageConversion
    {
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // A texture loaded from a PNG hands back the very array it was loaded from, so
            // changing the returned bytes changes what later calls return. Unity encodes a new
            // array on each call.
            if (tex.png != null) return tex.png;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < tex.height; y++)
                {
                    z.WriteByte(0);
                    z.Write(tex.rgba, y * tex.width * 4, tex.width * 4);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            Put(ihdr, 0, tex.width);
            Put(ihdr, 4, tex.height);
            ihdr[8] = 8;   // bit depth
            ihdr[9] = 6;   // RGBA
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void Put(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        private static void Chunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            Put(head, 0, body.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + body.Length; i++)
            {
                crc ^= i < 8 ? head[i] : body[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            byte[] c = new byte[4];
            Put(c, 0, (int)~crc);
            s.Write(c, 0, 4);
        }
    }
}
