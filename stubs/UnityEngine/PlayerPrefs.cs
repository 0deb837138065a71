// Stand-in for Unity's PlayerPrefs: kept in <Application.persistentDataPath>/PlayerPrefs.txt, one entry a line
// "key<TAB>type<TAB>value" (type i, f or s; tab, newline and backslash escaped), written on each change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static readonly object sync = new object();

        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        internal static void Reload() { lock (sync) values = null; }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                string path = FilePath;
                if (!File.Exists(path)) return values;
                foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    string key = Unescape(parts[0]), value = Unescape(parts[2]);
                    if (parts[1] == "i") values[key] = int.Parse(value, CultureInfo.InvariantCulture);
                    else if (parts[1] == "f") values[key] = float.Parse(value, CultureInfo.InvariantCulture);
                    else values[key] = value;
                }
                return values;
            }
        }

        private static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
        private static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (sync) return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }

        /// <summary>
        /// Each change rewrites the whole file at once through Save. Unity keeps changes in memory
        /// and writes them to disk only on Save or when the application quits.
        /// </summary>
        private static void Set(string key, object value)
        {
            lock (sync)
            {
                Values[key] = value;
                Save();
            }
        }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static bool HasKey(string key) { lock (sync) return Values.ContainsKey(key); }

        public static void DeleteKey(string key)
        {
            lock (sync)
            {
                if (Values.Remove(key)) Save();
            }
        }

        public static void Save()
        {
            lock (sync)
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, object> kv in Values)
                {
                    string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                    string text = kv.Value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : (string)kv.Value;
                    sb.Append(Escape(kv.Key)).Append('\t').Append(type).Append('\t').Append(Escape(text)).Append('\n');
                }
                File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }
    }
}
