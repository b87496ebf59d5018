using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Display text by key, from the strings table Resources/Text/Strings (one "KEY=Text" a line),
/// loaded on first use. A key not in the table comes back as the key itself, never null.
/// </summary>
public class TextManager
{
	private static Dictionary<string, string> m_Strings;

	public static string GetText(string Key)
	{
		if (m_Strings == null)
		{
			Load();
		}
		string Text;
		if (m_Strings.TryGetValue(Key, out Text))
		{
			return Text;
		}
		return Key;
	}

	private static void Load()
	{
		m_Strings = new Dictionary<string, string>();
		TextAsset Table = Resources.Load("Text/Strings", typeof(TextAsset)) as TextAsset;
		string[] Lines = Table.text.Split('\n');
		for (int i = 0; i < Lines.Length; i++)
		{
			string Line = Lines[i].TrimEnd('\r');
			int Split = Line.IndexOf('=');
			if (Split > 0)
			{
				m_Strings[Line.Substring(0, Split)] = Line.Substring(Split + 1);
			}
		}
	}
}
