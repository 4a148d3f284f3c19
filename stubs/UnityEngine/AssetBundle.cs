// Stand-in for the Unity engine: an asset bundle file is a UTF-8 text list of asset paths, and each asset loads as a blank GameObject asset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly string[] assetNames;
        private readonly Dictionary<string, GameObject> loaded = new Dictionary<string, GameObject>();

        private AssetBundle(string text)
        {
            assetNames = text.Split('\n').Select(line => line.Trim().TrimStart('\uFEFF')).Where(line => line.Length > 0).ToArray();
        }

        public static AssetBundle CreateFromFile(string path) => File.Exists(path) ? FromBytes(File.ReadAllBytes(path)) : null;

        internal static AssetBundle FromBytes(byte[] bytes) => new AssetBundle(Encoding.UTF8.GetString(bytes));

        public string[] GetAllAssetNames() => (string[])assetNames.Clone();

        public Object mainAsset => assetNames.Length > 0 ? Load(assetNames[0]) : null;

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            string path = assetNames.FirstOrDefault(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase))
                ?? assetNames.FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase));
            bool fits = type == null || type.IsAssignableFrom(typeof(GameObject));
            return new AssetBundleRequest(path != null && fits ? Load(path) : null);
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            // With false this stub does nothing, whereas Unity still releases the bundle's own
            // data.
            if (!unloadAllLoadedObjects) return;
            foreach (var asset in loaded.Values) DestroyImmediate(asset);
            loaded.Clear();
        }

        private GameObject Load(string path)
        {
            if (!loaded.TryGetValue(path, out var asset))
                loaded[path] = asset = Host.NewAsset(Path.GetFileNameWithoutExtension(path));
            return asset;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset) { this.asset = asset; }

        public Object asset { get; }
        /// <summary>
        /// isDone is always true here and the asset is ready at once, unlike Unity, where the load
        /// finishes over later frames.
        /// </summary>
        public override bool isDone => true;
        public override float progress => 1f;
    }
}
