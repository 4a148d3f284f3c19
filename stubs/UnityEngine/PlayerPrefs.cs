// Stand-in for the Unity engine: PlayerPrefs kept in persistentDataPath/playerprefs.txt (one escaped key=value a line), read on every call.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.txt");

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) => Read().TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// Every call reads the whole file and writes it straight back, while Unity keeps
        /// preferences in memory and writes them only on PlayerPrefs.Save or when the application
        /// quits.
        /// </summary>
        public static void SetString(string key, string value) => Change(prefs => prefs[key] = value ?? "");

        private static Dictionary<string, string> Read()
        {
            var prefs = new Dictionary<string, string>();
            lock (gate)
            {
                if (!File.Exists(FilePath)) return prefs;
                foreach (var line in File.ReadAllLines(FilePath, Encoding.UTF8))
                {
                    var key = new StringBuilder();
                    var value = new StringBuilder();
                    var part = key;
                    bool split = false;
                    for (int i = 0; i < line.Length; i++)
                    {
                        char c = line[i];
                        if (c == '\\' && i + 1 < line.Length)
                        {
                            c = line[++i];
                            part.Append(c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                        }
                        else if (c == '=' && !split) { split = true; part = value; }
                        else part.Append(c);
                    }
                    if (split) prefs[key.ToString()] = value.ToString();
                }
            }
            return prefs;
        }

        private static void Change(System.Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var prefs = Read();
                change(prefs);
                var lines = new List<string>();
                foreach (var pair in prefs) lines.Add(Escape(pair.Key) + "=" + Escape(pair.Value));
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllLines(FilePath, lines, new UTF8Encoding(false));
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("=", "\\=");
    }
}
