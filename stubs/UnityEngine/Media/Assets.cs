// Stand-in for Unity's assets: TextAsset, AssetBundle (a bundle is a folder, each file an asset named by its
// file name without extension; .mat files are blank materials, .prefab files list their objects' components),
// Resources (files under Application.dataPath/Resources) and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(string name, byte[] data) { this.name = name; this.data = data; }
        public byte[] bytes { get { return (byte[])data.Clone(); } }
        public string text { get { return Assets.Decode(data); } }
        public override string ToString() { return text; }
    }

    public class AssetBundleManifest : Object { }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; doneValue = true; }
        public Object asset { get; private set; }
    }

    public class AssetBundle : Object
    {
        readonly string folder;
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        AssetBundle(string folder) { this.folder = folder; name = Path.GetFileName(folder); }

        /// <summary>The bundle kept in this folder, or null when there is no such folder.</summary>
        internal static AssetBundle FromFolder(string folder)
        {
            return Directory.Exists(folder) ? new AssetBundle(folder) : null;
        }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
        /// <summary>Asset names are case-insensitive; the same name and type give the same object. A GameObject
        /// (prefab) is the one the host gave for the name (Host.Prefabs), else one built from a .prefab file, else a
        /// blank placeholder prefab with the asked name.</summary>
        public Object LoadAsset(string name, Type type)
        {
            string key = name.ToLowerInvariant() + "|" + type.FullName;
            if (loaded.TryGetValue(key, out var known)) return known;
            Object asset = Assets.Load(folder, name, type);
            if (asset == null && type == typeof(GameObject)) asset = Host.Prefabs.TryGetValue(name, out var prefab) ? prefab : GameObject.CreateAsset(name);
            if (asset != null) loaded[key] = asset;
            return asset;
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(LoadAsset(name, type)); }
        public void Unload(bool unloadAllLoadedObjects) { loaded.Clear(); }
    }

    public static class Resources
    {
        /// <summary>Path under Application.dataPath/Resources without extension; a missing asset is null, as in Unity.</summary>
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type systemTypeInstance)
        {
            string rel = path.Replace('\\', '/').Trim('/');
            string dir = Assets.FindDir(Path.Combine(Application.dataPath, "Resources"), Path.GetDirectoryName(rel));
            return dir == null ? null : Assets.Load(dir, Path.GetFileName(rel), systemTypeInstance);
        }
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { doneValue = true }; }
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class Caching
    {
        /// <summary>Bundles are read from their folders each time, so there is no cache to clean.</summary>
        public static bool CleanCache() { return true; }
    }

    /// <summary>Turns files into assets by extension and the asked type.</summary>
    static class Assets
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg" };

        internal static string Decode(byte[] data)
        {
            using (var r = new StreamReader(new MemoryStream(data), Encoding.UTF8, true)) return r.ReadToEnd();
        }

        /// <summary>Walks down relative folder names case-insensitively (Unity's asset paths are).</summary>
        internal static string FindDir(string root, string rel)
        {
            string dir = root;
            foreach (var part in (rel ?? "").Replace('\\', '/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Directory.Exists(dir)) return null;
                dir = Directory.GetDirectories(dir).FirstOrDefault(d => string.Equals(Path.GetFileName(d), part, StringComparison.OrdinalIgnoreCase));
                if (dir == null) return null;
            }
            return Directory.Exists(dir) ? dir : null;
        }

        /// <summary>The first file in dir named name (any extension) that makes an asset of the type, else null.</summary>
        internal static Object Load(string dir, string name, Type type)
        {
            if (!Directory.Exists(dir)) return null;
            foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string stem = Path.GetFileNameWithoutExtension(file);
                if (!string.Equals(stem, name, StringComparison.OrdinalIgnoreCase)) continue;
                var asset = Make(file, stem, type);
                if (asset != null) return asset;
            }
            return null;
        }

        static Object Make(string file, string name, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            byte[] data = File.ReadAllBytes(file);
            if (images.Contains(ext))
            {
                if (type == typeof(Sprite))
                {
                    var t = Image(name, data);
                    var sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                    sprite.name = name;
                    return sprite;
                }
                // A bundle's material stands as the image it shows.
                if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name, mainTexture = Image(name, data) };
                return type.IsAssignableFrom(typeof(Texture2D)) ? Image(name, data) : null;
            }
            if (ext == ".wav") return type.IsAssignableFrom(typeof(AudioClip)) ? AudioClip.FromWav(name, data) : null;
            if (ext == ".mat") return type.IsAssignableFrom(typeof(Material)) ? new Material(Shader.Find("Standard")) { name = name } : null;
            if (ext == ".prefab") return type.IsAssignableFrom(typeof(GameObject)) ? Prefab(name, Decode(data)) : null;
            return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(name, data) : null;
        }

        /// <summary>A prefab file (the stand-in's plain form) names its objects' components, one object a line:
        /// "path: Component, Component", the path starting with the prefab's name ("btn: Button", "btn/Label: Text").</summary>
        static GameObject Prefab(string name, string text)
        {
            var root = GameObject.CreateAsset(name);
            foreach (var line in text.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                var go = root;
                foreach (var part in line.Substring(0, colon).Trim().Split('/').Skip(1))
                {
                    var child = go.transform.Find(part);
                    if (child == null) { child = GameObject.CreateAsset(part).transform; child.SetParent(go.transform, false); }
                    go = child.gameObject;
                }
                foreach (var comp in line.Substring(colon + 1).Split(',').Select(c => c.Trim()).Where(c => c.Length > 0))
                    go.AddComponent(typeof(Object).Assembly.GetTypes().First(t => t.Name == comp && typeof(Component).IsAssignableFrom(t)));
            }
            return root;
        }

        static Texture2D Image(string name, byte[] data)
        {
            var t = new Texture2D(2, 2);
            t.LoadImage(data);
            t.name = name;
            return t;
        }
    }
}
