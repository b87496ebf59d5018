// Stand-in for UnityEngine.PlayerPrefs: typed keys kept in <data folder>/PlayerPrefs.txt, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		private static Dictionary<string, object> s_values;

		private static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
				{
					Load();
				}
				return s_values;
			}
		}

		private static string FilePath
		{
			get { return Path.Combine(EngineHost.DataFolder, "PlayerPrefs.txt"); }
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		public static float GetFloat(string key)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is float ? (float)value : 0f;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, value);
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, value);
		}

		public static void SetString(string key, string value)
		{
			Set(key, value);
		}

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		private static void Set(string key, object value)
		{
			Values[key] = value;
			// The whole file is rewritten on each set, where Unity writes on Save or at quit.
			Save();
		}

		// One line a key: type letter (i, f, s), escaped key, tab, escaped value.
		internal static void Load()
		{
			s_values = new Dictionary<string, object>();
			if (!File.Exists(FilePath))
			{
				return;
			}
			foreach (string line in File.ReadAllLines(FilePath))
			{
				int iTab = line.IndexOf('\t');
				if (line.Length < 2 || iTab < 0)
				{
					continue;
				}
				// Escape turns tabs into backslash-t, so the first raw tab always ends the key: a
				// key x<tab>y holding int 3 is saved as ix\ty, a tab, then 3, and is read back
				// whole.
				string key = Unescape(line.Substring(1, iTab - 1));
				string text = Unescape(line.Substring(iTab + 1));
				switch (line[0])
				{
					case 'i': s_values[key] = int.Parse(text, CultureInfo.InvariantCulture); break;
					case 'f': s_values[key] = float.Parse(text, CultureInfo.InvariantCulture); break;
					// Any type letter other than i or f, s included, is read back as a string.
					default: s_values[key] = text; break;
				}
			}
		}

		private static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in s_values)
			{
				char type = pair.Value is int ? 'i' : pair.Value is float ? 'f' : 's';
				string text = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : pair.Value.ToString();
				sb.Append(type).Append(Escape(pair.Key)).Append('\t').Append(Escape(text)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString());
		}

		private static string Escape(string text)
		{
			return text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string text)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (c == '\\' && i + 1 < text.Length)
				{
					c = text[++i];
					c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c;
				}
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
