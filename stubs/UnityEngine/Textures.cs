// Stand-in for the game engine: textures, sprites, text assets and the Resources folder.
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; internal set; }

        public int height { get; internal set; }

        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Holds the encoded image it was loaded from; pixels are never decoded.</summary>
    public class Texture2D : Texture
    {
        internal byte[] encoded;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Keeps the PNG or JPEG bytes and takes the size from the image header; false (texture
        /// unchanged) for anything else.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (!ReadSize(data, out var width, out var height))
                return false;
            tex.encoded = data;
            tex.width = width;
            tex.height = height;
            return true;
        }

        /// <summary>The bytes the texture was loaded from (not re-encoded).</summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            return tex.encoded;
        }

        /// <summary>The bytes the texture was loaded from (not re-encoded).</summary>
        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return tex.encoded;
        }

        private static bool ReadSize(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null)
                return false;

            // PNG: 8-byte signature, then the IHDR chunk with big-endian width and height.
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                width = BigEndian(data, 16, 4);
                height = BigEndian(data, 20, 4);
                return true;
            }

            // JPEG: walk the segments up to a start-of-frame marker, which holds height then width.
            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    var marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = BigEndian(data, i + 5, 2);
                        width = BigEndian(data, i + 7, 2);
                        return true;
                    }
                    i += 2 + BigEndian(data, i + 2, 2);
                }
            }
            return false;
        }

        private static int BigEndian(byte[] data, int offset, int count)
        {
            var value = 0;
            for (var i = 0; i < count; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            return new Sprite { texture = texture };
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// The folder Load reads from (the stand-in's own); the default is "Resources" beside the
        /// running program.
        /// </summary>
        public static string Folder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// A TextAsset from path + ".json", ".txt" or ".bytes", or a Texture2D from path + ".png",
        /// ".jpg" or ".jpeg", in Folder; null when there is no such file.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            if (typeof(T) == typeof(TextAsset))
            {
                var file = Find(path, ".json", ".txt", ".bytes");
                return file == null ? null : new TextAsset { text = File.ReadAllText(file) } as T;
            }
            if (typeof(T) == typeof(Texture2D))
            {
                var file = Find(path, ".png", ".jpg", ".jpeg");
                if (file == null)
                    return null;
                var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                return texture.LoadImage(File.ReadAllBytes(file)) ? texture as T : null;
            }
            return null;
        }

        /// <summary>The stand-in keeps nothing loaded, so there is nothing to free.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        private static string Find(string path, params string[] extensions)
        {
            foreach (var extension in extensions)
            {
                var file = Path.Combine(Folder, path + extension);
                if (File.Exists(file))
                    return file;
            }
            return null;
        }
    }
}
