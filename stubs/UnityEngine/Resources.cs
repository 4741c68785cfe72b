// Stand-in for the Unity engine: Resources and the assets it hands out. Text assets come from
// Resources/<path>.json or .txt, prefabs from view files (Views.cs); art (sprites, textures, sounds,
// animator controllers, materials) is a blank placeholder named after its path, with no file.
// Paths match without regard to case, with '\' read as '/'.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        private static string _root;
        private static Dictionary<string, string> _files;
        private static readonly Dictionary<string, Object> _cache = new Dictionary<string, Object>();

        /// <summary>The Resources folder; by default the one copied beside the program.</summary>
        public static string Root
        {
            get { return _root ?? Path.Combine(AppContext.BaseDirectory, "Resources"); }
            set
            {
                _root = value;
                _files = null;
                _cache.Clear();
            }
        }

        public static T Load<T>(string path) where T : Object
        {
            return load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return load(path, systemTypeInstance);
        }

        public static void UnloadAsset(Object asset)
        {
            foreach (var key in _cache.Where(p => p.Value == asset).Select(p => p.Key).ToList())
            {
                _cache.Remove(key);
            }
        }

        internal static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim('/').ToLowerInvariant();
        }

        /// <summary>The file at a Resources path with one of the extensions, or null.</summary>
        internal static string FindFile(string path, params string[] extensions)
        {
            if (_files == null)
            {
                _files = new Dictionary<string, string>();
                if (Directory.Exists(Root))
                {
                    foreach (var file in Directory.EnumerateFiles(Root, "*", SearchOption.AllDirectories))
                    {
                        _files[Normalize(Path.GetRelativePath(Root, file))] = file;
                    }
                }
            }
            string found = null;
            foreach (var extension in extensions)
            {
                if (_files.TryGetValue(Normalize(path) + extension, out found))
                {
                    return found;
                }
            }
            return null;
        }

        private static Object load(string path, Type type)
        {
            var key = type.Name + ":" + Normalize(path);
            Object asset;
            if (_cache.TryGetValue(key, out asset))
            {
                return asset;
            }

            if (type == typeof(GameObject) || type == typeof(Object))
            {
                asset = Views.Load(path);
            }
            if (asset == null && (type == typeof(TextAsset) || type == typeof(Object)))
            {
                var file = FindFile(path, ".json", ".txt");
                if (file != null)
                {
                    asset = new TextAsset(File.ReadAllText(file));
                }
            }
            if (asset == null && type != typeof(Object) && type != typeof(GameObject) && type != typeof(TextAsset))
            {
                // Where a sprite, texture, sound, animator controller or material has no file,
                // Unity's Resources.Load gives null, but this stub still hands out a blank asset
                // of the asked type.
                asset = placeholder(type);
            }
            if (asset == null)
            {
                return null;
            }

            asset.name = asset.name ?? Path.GetFileName(path.Replace('\\', '/'));
            _cache[key] = asset;
            return asset;
        }

        private static Object placeholder(Type type)
        {
            if (type == typeof(Sprite))
            {
                return Sprite.Create(new Texture2D(Sprite.BlankWidth, Sprite.BlankHeight), new Rect(0, 0, Sprite.BlankWidth, Sprite.BlankHeight), Vector2.zero);
            }
            if (type == typeof(Texture2D))
            {
                return new Texture2D(Sprite.BlankWidth, Sprite.BlankHeight);
            }
            return typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                ? (Object)Activator.CreateInstance(type, true)
                : null;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }

        public override string ToString()
        {
            return text;
        }
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Keeps its pixels (transparent at first), as AvatarMaker reads and writes them.</summary>
    public class Texture2D : Texture
    {
        private readonly Color[] _pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            _pixels = new Color[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || x + blockWidth > width || y + blockHeight > height)
            {
                throw new ArgumentException("Texture rectangle is out of bounds");
            }
            var result = new Color[blockWidth * blockHeight];
            for (var row = 0; row < blockHeight; row++)
            {
                Array.Copy(_pixels, (y + row) * width + x, result, row * blockWidth, blockWidth);
            }
            return result;
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length));
        }

        /// <summary>
        /// Apply does nothing in this stub, whereas Unity uploads the changed pixels to the
        /// graphics card; reads through GetPixels see SetPixel and SetPixels changes at once either
        /// way.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        // A blank sprite is big enough for AvatarMaker's crop.
        internal const int BlankWidth = 32;
        internal const int BlankHeight = 48;

        public Rect rect { get; private set; }
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is dropped here, whereas Unity keeps it as the sprite's pivot.
            return new Sprite { texture = texture, rect = rect, name = texture.name };
        }
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// A blank clip lasts five seconds: longer than the three seconds of fade the game's music
        /// starts before a track ends.
        /// </summary>
        public float length
        {
            get { return 5f; }
        }
    }

    public class RuntimeAnimatorController : Object
    {
    }

    public class Material : Object
    {
    }
}
