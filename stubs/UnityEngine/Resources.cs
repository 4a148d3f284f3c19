// Stand-in for the Unity engine: Resources, loading the host's prefabs and the files under the Resources folders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        internal static void ClearCache() { lock (cache) cache.Clear(); }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            path = path.Replace('\\', '/').Trim('/');
            if (Host.prefabs.TryGetValue(path, out var prefab) && !prefab.destroyed)
                return systemTypeInstance.IsInstanceOfType(prefab) ? prefab : null;
            foreach (var file in Files(path))
            {
                var asset = LoadFile(file);
                if (asset != null && systemTypeInstance.IsInstanceOfType(asset)) return asset;
            }
            return null;
        }

        /// <summary>
        /// Unloads nothing, and the cache of loaded files is left as it is.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        static IEnumerable<string> Files(string path)
        {
            foreach (var folder in Host.ResourceFolders.ToList())
            {
                var dir = Path.Combine(folder, Path.GetDirectoryName(path) ?? "");
                if (!Directory.Exists(dir)) continue;
                var stem = Path.GetFileName(path);
                foreach (var file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
                    if (Path.GetFileNameWithoutExtension(file) == stem && !file.EndsWith(".meta")) yield return file;
            }
        }

        static Object LoadFile(string file)
        {
            lock (cache)
            {
                if (cache.TryGetValue(file, out var cached) && !cached.destroyed) return cached;
                Object asset = null;
                string name = Path.GetFileNameWithoutExtension(file);
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".bytes":
                    case ".txt":
                    case ".json":
                        var bytes = File.ReadAllBytes(file);
                        asset = new TextAsset { name = name, bytes = bytes, text = System.Text.Encoding.UTF8.GetString(bytes) };
                        break;
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                        // The texture gets only the size read from the file header, and its pixels
                        // stay empty, while Unity loads the picture itself.
                        if (ImageSize(File.ReadAllBytes(file), out int w, out int h)) asset = new Texture2D(w, h) { name = name };
                        break;
                    case ".mat":
                        // The .mat file's contents are never read, so every material gets the
                        // Standard shader and white colour, while Unity loads the saved material.
                        asset = new Material(Shader.Find("Standard")) { name = name };
                        break;
                }
                if (asset != null) cache[file] = asset;
                return asset;
            }
        }

        static bool ImageSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return true;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF) { i++; continue; }
                    byte marker = d[i + 1];
                    if (marker == 0xFF) { i++; continue; }
                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                    int length = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return true;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }
}
