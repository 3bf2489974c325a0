// Stand-in for the game engine's UnityEngine API: assets by path, from an in-memory registry the host fills,
// or text/binary files under Application.dataPath/Resources.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
    public static class Resources {
        private static readonly Dictionary<string, Object> _registry = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Unity's Resources has no Register; here Load finds only assets the host adds this way,
        /// plus text files on disk.
        /// </summary>
        public static void Register(string path, Object asset) {
            _registry[Normalize(path)] = asset;
        }

        private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance) {
            string key = Normalize(path);
            if (_registry.TryGetValue(key, out Object asset) && asset && systemTypeInstance.IsInstanceOfType(asset)) {
                return asset;
            }
            // A component type loads that component of a prefab.
            if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(systemTypeInstance)) {
                return prefab.GetComponent(systemTypeInstance);
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) {
                string file = FindFile(key);
                if (file != null) {
                    // A new TextAsset is built on every call, whereas Unity returns the same
                    // loaded object for repeated loads of one path.
                    var text = new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) };
                    return text;
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance) {
            string prefix = Normalize(path);
            var result = new List<Object>();
            foreach (KeyValuePair<string, Object> pair in _registry) {
                bool inFolder = prefix.Length == 0 || pair.Key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || pair.Key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase);
                if (inFolder && pair.Value && systemTypeInstance.IsInstanceOfType(pair.Value)) {
                    result.Add(pair.Value);
                }
            }
            return result.ToArray();
        }

        private static string FindFile(string key) {
            string root = Path.Combine(Application.dataPath, "Resources");
            string dir = Path.GetDirectoryName(Path.Combine(root, key));
            if (dir == null || !Directory.Exists(dir)) {
                return null;
            }
            string name = Path.GetFileName(key);
            foreach (string file in Directory.GetFiles(dir)) {
                if (string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)) {
                    return file;
                }
            }
            return null;
        }
    }
}
